using UnityEngine.EventSystems;

/// <summary>
/// The standalone input module with a switch for hiding the mouse cursor while the game is played
/// from the keyboard or a pad. The level editor turns it off while it is open, because it is used
/// with the mouse.
/// </summary>
public class StandaloneInputModuleEx : StandaloneInputModule
{
    private bool m_hideMouseCursorOnKeyboardInput = true;

    public bool HideMouseCursorOnKeyboardInput
    {
        get { return m_hideMouseCursorOnKeyboardInput; }
        set { m_hideMouseCursorOnKeyboardInput = value; }
    }
}
