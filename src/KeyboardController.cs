using UnityEngine;

/// <summary>
/// Turns axis input into single move directions, with a new direction reported only when an axis
/// crosses zero.
/// </summary>
public class KeyboardController : IInputController
{
	/**
	 * Public Members
	 */

	// Last swipe direction
	public PlayerController.Direction LastSwipe
    {
        get;
        set;
    }

    /**
	 * Private Members
	 */

	// Keyboard input thresholds
	private const float DeadZone = 0.6f;

	// Horizontal and vertical axis of previous frame
	private float m_horizontalAxis;
	private float m_verticalAxis;

	/**
	 * Public Methods
	 */

	// Reset input controller
	public void Reset()
	{
		LastSwipe = PlayerController.Direction.None;
	}

	// Replicated gameplay update for non-gameplay
    // that has exclusive on update
    public void ManualUpdateCurrentlyDown()
    {
        if (IsDirectionKey(PlayerController.Direction.Left))
        {
            LastSwipe = PlayerController.Direction.Left;
        }
        else if (IsDirectionKey(PlayerController.Direction.Right))
        {
            LastSwipe = PlayerController.Direction.Right;
        }
        else if (IsDirectionKey(PlayerController.Direction.Up))
        {
            LastSwipe = PlayerController.Direction.Up;
        }
        else if (IsDirectionKey(PlayerController.Direction.Down))
        {
            LastSwipe = PlayerController.Direction.Down;
        }
    }

	// Get the direction everything is moving
	public static PlayerController.Direction GetMoveDirection()
    {
        return GetMoveDirection(GetMoveVector());
    }
    public void ManualUpdate()
	{
		// Get inputs
		Vector2 move = GetMoveVector();

		// Ignore small values caused by inaccurate controller inputs
		if (move.sqrMagnitude < (DeadZone * DeadZone))
		{
            move = Vector2.zero;
		}

		// A direction fires only on the frame the axis moves off zero or the other side, so
		// holding the key does not repeat it.
		bool left = (m_horizontalAxis >= 0.0f) && (move.x < 0.0f);
		bool right = (m_horizontalAxis <= 0.0f) && (move.x > 0.0f);
		bool up = (m_verticalAxis <= 0.0f) && (move.y > 0.0f);
		bool down = (m_verticalAxis >= 0.0f) && (move.y < 0.0f);

		// Set new states of buttons
		m_horizontalAxis = move.x;
        m_verticalAxis = move.y;

		// Horizontal is checked before vertical, so a diagonal input reports left or right.
		if (left)
		{
			LastSwipe = PlayerController.Direction.Left;
		}
		else if (right)
		{
			LastSwipe = PlayerController.Direction.Right;
		}
		else if (up)
		{
			LastSwipe = PlayerController.Direction.Up;
		}
		else if (down)
		{
			LastSwipe = PlayerController.Direction.Down;
		}

        UpdateUndoKeys();
    }

	public void UpdateUndoKeys()
	{
		// Undo activated
		if (Input.GetButtonDown("Undo"))
		{
			UndoController.Instance.OnPointerDown();
		}
		else if (Input.GetButtonUp("Undo"))
		{
			UndoController.Instance.OnPointerUp();
		}
	}

	// Check if a direction key is pressed
	public bool IsDirectionKey(PlayerController.Direction direction)
	{
		// This reads live input, so it is true on every frame the key is held.
		return GetMoveDirection() == direction;
	}

	/**
	 * Private Methods
	 */

	// Get last playing direction given movement vector
	private static PlayerController.Direction GetMoveDirection(Vector2 dir)
	{
		if (dir.sqrMagnitude < (DeadZone * DeadZone))
		{
			return PlayerController.Direction.None;
		}

		// On an exact tie between the axes, vertical wins.
		if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
		{
			return dir.x > 0 ? PlayerController.Direction.Right : PlayerController.Direction.Left;
		}

		return dir.y > 0 ? PlayerController.Direction.Up : PlayerController.Direction.Down;
	}

	// Get the (x, y) vector movement everything is going
	private static Vector2 GetMoveVector()
	{
		Vector2 vector;
		vector.x = Input.GetAxis("Horizontal");
		vector.y = Input.GetAxis("Vertical");

		// Constantly bang till we're free of the deadzone.
		if (Input.GetButton("Horizontal"))
		{
			if (vector.x < 0)
			{
				vector.x = -1;
			}

			if (vector.x > 0)
			{
				vector.x = 1;
			}
		}

		if (Input.GetButton("Vertical"))
        {
            if (vector.y < 0)
            {
                vector.y = -1;
            }

            if (vector.y > 0)
            {
                vector.y = 1;
            }
        }

		// Apply Dead Zone.
		if (Mathf.Abs(vector.x) < DeadZone) 
		{
			vector.x = 0;
		}

		if (Mathf.Abs(vector.y) < DeadZone) 
		{
			vector.y = 0;
		}

		return vector;
	}
}
