using System.IO;
using UnityEngine;

/// <summary>
/// A pack the player unlocks with stars: a level pack or a colour theme. The designed values come
/// from the pack's data; the player's progress (the Unlocked flag and, for level packs, the level
/// records) is written to and read from the save data by Serialise/Deserialise.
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

    /// <summary>
    /// Version written at the head of every pack record.
    /// </summary>
    private const int SaveVersion = 1;

    [SerializeField] private string m_name;
    [SerializeField] private string m_unityProductId;
    [SerializeField] private int m_starCost;
    [SerializeField] private State m_initialState = State.Locked;

    private Flags m_flags;

    /// <summary>
    /// Display name and lookup key; a name starting with "Pack/" is a localisation term.
    /// </summary>
    public string Name { get { return m_name; } }

    /// <summary>
    /// Key of the pack's record in the save data, and the store product id.
    /// </summary>
    public string UnityProductId { get { return m_unityProductId; } }

    public int StarCost { get { return m_starCost; } }

    public State InitialState { get { return m_initialState; } }

    /// <summary>
    /// True until the pack's saved record has been read; readers load it first.
    /// </summary>
    public bool SaveDataNeedsLoad { get; set; }

    public bool IsFlagSet(Flags flag)
    {
        return (m_flags & flag) != 0;
    }

    /// <summary>
    /// Marks the pack unlocked and saves its record.
    /// </summary>
    public void Unlock()
    {
        SaveController saveController = Singleton<SaveController>.Instance;

        // The saved record is read first so saving does not overwrite progress not yet loaded.
        if (SaveDataNeedsLoad)
        {
            saveController.LoadPackData(this);
        }

        m_flags |= Flags.Unlocked;

        saveController.SavePackData(this);
    }

    /// <summary>
    /// Packs are bought with stars only in this build.
    /// </summary>
    public bool GetHasMoneyCost()
    {
        return false;
    }

    /// <summary>
    /// Back to the designed state: no flags set.
    /// </summary>
    public virtual void ResetToDefault()
    {
        m_flags = Flags.None;
    }

    /// <summary>
    /// Writes the pack's progress straight to the writer.
    /// </summary>
    public virtual void Serialise(BinaryWriter writer)
    {
        writer.Write(SaveVersion);
        writer.Write((int)m_flags);
    }

    /// <summary>
    /// Reads the progress written by Serialise back into this pack.
    /// </summary>
    public virtual void Deserialise(BinaryReader reader)
    {
        int version = reader.ReadInt32();
        Debug.Assert(version == SaveVersion);

        m_flags = (Flags)reader.ReadInt32();
    }
}
