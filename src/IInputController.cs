/// <summary>
/// A source of player move directions (keyboard, touch swipes), sampled by the PlayerController.
/// </summary>
public interface IInputController
{
    // Last direction the input reported
    PlayerController.Direction LastSwipe { get; set; }

    // Forget the last direction
    void Reset();

    // Sample the input for this frame
    void ManualUpdate();

    // Report the direction that is currently held
    void ManualUpdateCurrentlyDown();
}
