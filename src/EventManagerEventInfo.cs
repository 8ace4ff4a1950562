public partial class EventManager
{
    /// <summary>
    /// The base of the extra data some events carry.
    /// </summary>
    public abstract class EventInfo { }
}

public class LevelCompleteEventInfo : EventManager.EventInfo
{
    /// <summary>
    /// This single shared instance is overwritten on each broadcast that uses it, so a listener
    /// that keeps the reference sees later values.
    /// </summary>
    public static LevelCompleteEventInfo Instance = new LevelCompleteEventInfo();
    public bool NewCompleted;
    public bool NewUnderParMoves;
    public bool NewUnderParLoops;
}

public class PlayerPerformedSwipeHoldEventInfo : EventManager.EventInfo
{
    public static PlayerPerformedSwipeHoldEventInfo Instance = new PlayerPerformedSwipeHoldEventInfo();
}

public class StarsUpdatedEventInfo : EventManager.EventInfo
{
    public static StarsUpdatedEventInfo Instance = new StarsUpdatedEventInfo();
    public bool Animate;
    public bool BoughtPack;
    public int NumStarsAdded;
}

public class UIClickEventInfo : EventManager.EventInfo
{
    /// <summary>
    /// Unlike the other info classes, this one has no shared instance, so each sender creates its
    /// own.
    /// </summary>
    public enum AudioType
    {
        Tap,
        Rattle
    }

    public AudioType Type;
}
