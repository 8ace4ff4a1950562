using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

/// <summary>
/// Handles disabling / enabling input for a CanvasGroup.
/// </summary>
public class CanvasGroupInputEnabler : MonoBehaviour {

    [SerializeField]
    CanvasGroup m_canvas;

    /// <summary>
    /// Enables input for the CanvasGroup.
    /// </summary>
    /// <param name="enabled">int due how Animation callbacks function, this has to be 0 to turn off and 1 to turn on since there is no parameter for "bool" types.</param>
    public void EnableInput(int enabled) {

        // Calls arriving while the level select screen refreshes its buttons are dropped, not
        // deferred.
        var screen = LevelSelectController.Instance;
        if(screen && screen.RefreshingLevelButtons) {
            return;
        }

        // Any value other than 1 turns off both interaction and raycast blocking.
        m_canvas.interactable = (enabled == 1 ? true : false);
        m_canvas.blocksRaycasts = (enabled == 1 ? true : false);
    }
}
