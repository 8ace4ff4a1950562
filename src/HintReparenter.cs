/*
 * Once Boot reports the systems initialised, moves this object under the root of the progress bar
 * chosen by m_par, keeping its world placement. The object destroys itself when the game returns
 * to the main menu.
 */
using UnityEngine;

public class HintReparenter : MonoBehaviour
{
    [SerializeField]
    private ProgressBar.ProgressTypeEnum m_par = ProgressBar.ProgressTypeEnum.Moves;

    private ProgressBar m_progressBar = null;
    private Transform m_oldParent = null;

    private void Start()
    {
        // The bar lookup is deferred to Boot's initialised callback rather than done here.
        Boot.Instance.AddSystemInitialisedCallback(OnSystemInitialised);
    }

    private void OnSystemInitialised()
    {
        // Get component.
        m_progressBar = Singleton<ProgressController>.Instance.GetBar(m_par);
        Debug.Assert(m_progressBar != null);

        // Get and save current parent.
        m_oldParent = transform.parent;
        // Passing true keeps the world position, rotation and scale while the parent changes.
        transform.SetParent(m_progressBar.Root.transform, true);

        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
    }

    private void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;

        // Skips deregistering when the EventManager singleton no longer exists.
        if (eventManager == null)
        {
            return;
        }

        eventManager.DeregisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
    }

    private void OnReturnToMainMenu(object userdata)
    {
        Destroy(gameObject);
    }
}
