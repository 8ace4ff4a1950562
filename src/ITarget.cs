/// <summary>
/// A level object that must be satisfied for the level to be complete.
/// </summary>
public interface ITarget
{
    /// <summary>
    /// True when the target is satisfied.
    /// </summary>
    bool IsComplete { get; }
}
