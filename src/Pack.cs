using System.IO;
using UnityEngine;

/// <summary>
/// A pack the player unlocks with stars: a level pack or a colour theme.
/// </summary>
public abstract class Pack : MonoBehaviour
{
    public enum State
    {
        Locked,
        Unlocked,
        ComingSoon,
    }

    [System.Flags]
    public enum Flags
    {
        None = 0,
        Unlocked = 1,
    }

    [SerializeField] private string m_name;
    [SerializeField] private string m_unityProductId;
    [SerializeField] private int m_starCost;
    [SerializeField] private State m_initialState = State.Locked;

    private Flags m_flags;

    public string Name { get { return m_name; } }
    public string UnityProductId { get { return m_unityProductId; } }
    public int StarCost { get { return m_starCost; } }
    public State InitialState { get { return m_initialState; } }
    public bool SaveDataNeedsLoad { get; set; }

    public bool IsFlagSet(Flags flag) { return (m_flags & flag) != 0; }
    public void Unlock() { m_flags |= Flags.Unlocked; }
    public bool GetHasMoneyCost() { return false; }
    public virtual void Serialise(BinaryWriter writer) { }
    public virtual void Deserialise(BinaryReader reader) { }
}
