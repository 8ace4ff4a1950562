using UnityEngine.EventSystems;

/// <summary>
/// Standalone input module that can hide the mouse cursor while the keyboard is in use.
/// </summary>
public class StandaloneInputModuleEx : StandaloneInputModule
{
    public bool HideMouseCursorOnKeyboardInput
    {
        get;
        set;
    }
}
