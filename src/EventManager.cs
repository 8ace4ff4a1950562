/*
 * Routes game-wide events, keyed by the Event enum, to multicast delegates. Awake creates the
 * table and gives every enum value an empty placeholder delegate, so a broadcast finds a callable
 * delegate even after every subscriber has deregistered. Register appends a handler, Deregister
 * removes one, and Broadcast invokes the chain at once with optional userdata. Awake must run
 * before any other call, since m_handlers is null until then.
 */
using System.Collections.Generic;

public partial class EventManager : Singleton<EventManager>
{
    public delegate void ReceivedEventHandler(object userdata);

    public enum Event
    {
        StarsUpdated,
        AnimateColours,
        GameStarted,
        GameOver,
        GameReset,
        PreGameReset,
        UIClick,
        ReturnToMainMenu,
        MainMenuLoaded,
        SystemInitialised,
        LoadLevel,
        PreLoadLevel,
        CloudDataUpdated,
        ResetSaveData, 
        PlayerPerformedSwipeHold, 
        EnableInput, 
        PackComplete, 
        Pause,
        Quit,
        FxLevelChanged,
        LevelComplete,
        None,
    }
	/// <summary>
	/// Compares and hashes events by their underlying integer value.
	/// </summary>
	private struct EventEnumComparer : IEqualityComparer<Event>
	{
		public bool Equals(Event a, Event b) { return a == b; }
		public int GetHashCode(Event a) { return (int)a; }
	}

    private Dictionary<Event, ReceivedEventHandler> m_handlers;
    public void RegisterEventCallback(Event message, ReceivedEventHandler handler)
    {
        if (m_handlers.ContainsKey(message))
        {
            // Delegates combine, so registering the same handler twice makes it run twice per
            // broadcast.
            m_handlers[message] += handler;
        }
        else
        {
            m_handlers[message] = handler;
        }
    }

    public void DeregisterEventCallback(Event message, ReceivedEventHandler handler)
    {
        if (m_handlers.ContainsKey(message))
        {
            // Removing a handler that was never added leaves the chain unchanged.
            m_handlers[message] -= handler;
        }
    }

    public void BroadcastEvent(Event message, object userdata = null)
    {
        if (m_handlers.ContainsKey(message))
        {
            // Handlers run synchronously in registration order, with the placeholder first; an
            // exception in one handler skips the handlers after it.
            m_handlers[message](userdata);
        }
    }

    protected override void Awake()
    {
        base.Awake(); 
        m_handlers = new Dictionary<Event, ReceivedEventHandler>(new EventEnumComparer());

		// Pre-populate with the complete array of enums
		System.Array enums = System.Enum.GetValues(typeof(Event));
		for (int i = 0; i < enums.Length; ++i)
		{
			Event message = (Event)enums.GetValue(i);
			m_handlers.Add( message, delegate(object a) { } );
		}
    }
}
