using UnityEngine;

public class InputHintEnabler : MonoBehaviour
{
    public enum ValidInput : int
    {
        Up = 0,
        Down,
        Left,
        Right,
    }

    // Animator we use to enable hint enabler panel
    [SerializeField]
    private Animator m_target;

    // Valid input to see hint
    [SerializeField]
    private ValidInput m_validInput;

    // Panel is visible
    private bool m_visible;

    // Hide hint when disabled
    private void OnDisable()
    {
        if (m_target != null)
        {
            // Hide is played only if the panel was shown, so disabling the object does not replay
            // it.
            if (m_visible)
            {
                m_visible = false;
                m_target.Play("Hide");
            }
        }
    }

    // Handle input
    private void Update()
    {
        // If any key pressed
        if (Input.anyKeyDown)
        {
            // Get direction of key pressed
            PlayerController.Direction direction = KeyboardController.GetMoveDirection();

            // If correct direction pressed no hint is needed
            if (((m_validInput == ValidInput.Up) && (direction == PlayerController.Direction.Up)) ||
                ((m_validInput == ValidInput.Down) && (direction == PlayerController.Direction.Down)) ||
                ((m_validInput == ValidInput.Left) && (direction == PlayerController.Direction.Left)) ||
                ((m_validInput == ValidInput.Right) && (direction == PlayerController.Direction.Right)))
            {
                return;
            }

            // Show panel
            m_target.Play("Show");
            m_visible = true;
        }
    }
}
