/*
 * Bridges one EventManager event to a UnityEvent set in the Inspector: once Boot reports
 * initialisation it registers OnReceivedEvent, which invokes the handlers and ignores the event's
 * userdata, and OnDisable deregisters it while the EventManager still exists.
 */
using UnityEngine;
using UnityEngine.Events;

public class EventResponder : MonoBehaviour
{
    [SerializeField]
    private EventManager.Event          m_event;
    [SerializeField]
    private UnityEvent                  m_handlers;

    private void        OnEnable()
    {
        Boot.Instance.AddSystemInitialisedCallback(Init);
    }

    private void        Init()
    {
        // Registers on each enable once Boot is done; disabling removes it again.
        Singleton<EventManager>.Instance.RegisterEventCallback(m_event, OnReceivedEvent);
    }

    private void        OnDisable( )
    {
        if (Singleton<EventManager>.Instance != null)
        {
            Singleton<EventManager>.Instance.DeregisterEventCallback(m_event, OnReceivedEvent);
        }
    }

    private void        OnReceivedEvent(object userdata)
    {
        m_handlers.Invoke();
    }
}
