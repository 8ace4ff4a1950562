using System;

/// <summary>
/// Relays camera animation events to listeners, since animation events can only call methods on the
/// animated object.
/// </summary>
public class CameraAnimHook : Singleton<CameraAnimHook>
{
    /**
      * Public Members
      */

    // Camera animation has started/ended
    public event Action CameraAnimStartHandler = null;
    public event Action CameraAnimEndHandler = null;

    /**
      * Public Methods
      */

    // Called from camera animation event at start of animation (intro or outro)
    public void OnCameraAnimStart()
    {
        // Either event may have no subscribers, so it is checked for null before it is raised.
        if (CameraAnimStartHandler != null)
        {
            CameraAnimStartHandler();
        }
    }

    // Called from camera animation event at end of animation (intro or outro)
    public void OnCameraAnimEnd()
    {
        if (CameraAnimEndHandler != null)
        {
            CameraAnimEndHandler();
        }
    }
}
