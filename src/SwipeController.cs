using UnityEngine;

public class SwipeController : MonoBehaviour, IInputController
{
    /**
      * Public Members
      */

    // Last received swipe direction
    public PlayerController.Direction LastSwipe
    {
        get;
        set;
    }

    // Reset input controller
    public void Reset()
    {
        LastSwipe = PlayerController.Direction.None;
    }

    public void SetSwipeArea(SwipeArea swipeArea)
    {
        // While an area is set, touches that begin outside it are ignored.
        m_swipeArea = swipeArea;
    }

    public void ClearSwipeArea(SwipeArea swipeArea)
    {
        // The area is cleared only by its own owner, so a newer area set by someone else stays in
        // place.
        if (m_swipeArea == swipeArea)
        {
            m_swipeArea = null;
        }
    }

    /**
      * Private Members
      */

    // The finger must be released below this time to be considered a swipe.
    [SerializeField]
    [Tooltip("The finger must be released below this time to be considered a swipe.")]
    private float m_timeThreshold = 0.5f;

    // If angle between swipe and a cardinal axis is less than this amount,
    // the swipe is in the that axis' direction
    [SerializeField]
    [Tooltip("If angle between swipe and a cardinal axis is less than this amount, the swipe is in the axis direction")]
    private float m_angleThreshold = 30.0f;

    // Number of pixels the player should have moved for a swipe
    // to be detected
    [SerializeField]
    [Tooltip("Number of pixels the player should have moved for a swipe to be detected")]
    private float m_moveThreshold = 10.0f;

    // Number of pixels the player has to move for the swipe and hold to
    // be cancelled
    [SerializeField]
    [Tooltip("Number of pixels the player has to move for the swipe and hold to be cancelled")]
    private float m_moveHoldCancelThreshold = 10.0f;

    // Touch start position
    private Vector2 m_touchStartPosition;

    // Touch start time
    private float m_touchStartTime;

    // Got input
    private bool m_gotInput = false;

    private SwipeArea m_swipeArea;

    /**
      * Private Methods
      */

    // Initialise
    private void Start()
    {
        Reset();
    }

    // Replicated gameplay update for non-gameplay
    // that has exclusive on update
    public void ManualUpdateCurrentlyDown()
    {
    }

    public void ManualUpdate()
    {
        // No touches
        if (Input.touchCount == 0)
        {
            return;
        }

        // Update touch
        Touch touch = Input.touches[0];
        switch (touch.phase)
        {
            case TouchPhase.Began:
                {
                    OnTouchBegin(touch.position);
                }
                break;

            case TouchPhase.Ended:
            case TouchPhase.Canceled:
                {
                    OnTouchEnd(touch.position);
                }
                break;

            case TouchPhase.Moved:
                {
                    OnTouchUpdate(touch.position);
                }
                break;
        }
    }

    // Called when a touch begins
    private void OnTouchBegin(Vector2 position)
    {
        // A touch that begins outside the area keeps the old start data, so a later move can still
        // be measured from it.
        if ((m_swipeArea) && (!m_swipeArea.IsPointerInside))
        {
            return;
        }

        m_touchStartPosition = position;
        m_touchStartTime = Time.time;
        m_gotInput = false;
    }

    // Called when a touch ends
    private void OnTouchEnd(Vector2 position)
    {
        // Lifting the finger clears LastSwipe, so a swipe-and-hold only repeats while the finger
        // stays down.
        Reset();
    }

    // Called when the touch has moved this frame
    private void OnTouchUpdate(Vector2 position)
    {
        Vector2 delta = position - m_touchStartPosition;

        // Not first 
        if (m_gotInput)
        {
            // After the first swipe, the delta is measured frame to frame instead of from the
            // touch start.
            m_touchStartPosition = position;

            // If current frame swipe is in different direction cancel
            PlayerController.Direction swipe = GetSwipeDirection(delta);
            // A fast move in another direction ends the hold, so the finger has to lift before a
            // new swipe counts.
            if ((delta.magnitude > m_moveHoldCancelThreshold) && (swipe != LastSwipe) && (swipe != PlayerController.Direction.None))
            {
                Reset();
            }
        }

        // First
        else
        {
            // A first swipe must pass the move threshold within the time threshold, or it never
            // registers.
            if ((Time.time - m_touchStartTime > m_timeThreshold) || (delta.magnitude < m_moveThreshold))
            {
                return;
            }

            LastSwipe = GetSwipeDirection(delta);
            if (LastSwipe != PlayerController.Direction.None)
            {
                m_gotInput = true;
            }
        }
    }

    // Get the direction the swipe was heading
    private PlayerController.Direction GetSwipeDirection(Vector3 delta)
    {
        // Vector2.Angle is already between 0 and 180, so Abs does not change it.
        float up = Mathf.Abs(Vector2.Angle(delta, Vector2.up));
        float down = Mathf.Abs(Vector2.Angle(delta, Vector2.down));
        float left = Mathf.Abs(Vector2.Angle(delta, Vector2.left));
        float right = Mathf.Abs(Vector2.Angle(delta, Vector2.right));

        // With the threshold at or below 45 degrees at most one axis can match; above that, up is
        // checked first.
        if (up < m_angleThreshold)
        {
            return PlayerController.Direction.Up;
        }
        if (down < m_angleThreshold)
        {
            return PlayerController.Direction.Down;
        }
        if (left < m_angleThreshold)
        {
            return PlayerController.Direction.Left;
        }
        if (right < m_angleThreshold)
        {
            return PlayerController.Direction.Right;
        }

        return PlayerController.Direction.None;
    }
}
