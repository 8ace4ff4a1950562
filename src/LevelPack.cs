using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// A pack of levels laid out on the Levels screen grid. Each entry names its level data, its grid
/// cell and its designed flags, and holds the player's record for that level.
/// </summary>
public class LevelPack : Pack
{
    /// <summary>
    /// One level of the pack and the player's record for it.
    /// </summary>
    [Serializable]
    public class Level
    {
        [System.Flags]
        public enum Flags
        {
            None = 0,
            Unlocked = 1,
            NewUnlock = 2,
        }

        private const string LevelsPath = "Levels/";

        /// <summary>
        /// Name of the level data under Resources/Levels.
        /// </summary>
        [SerializeField] private string m_level;

        /// <summary>
        /// Cell on the Levels screen grid, 1-based with (1,1) at the bottom left.
        /// </summary>
        [SerializeField] private Vector2I m_position;

        [SerializeField] private Flags m_initialFlags;

        private Flags m_flags;
        private LevelData m_levelData;

        /// <summary>
        /// Loaded on first use; Resources hands back the same object on every load.
        /// </summary>
        public LevelData LevelData
        {
            get
            {
                if (m_levelData == null)
                {
                    m_levelData = Resources.Load<LevelData>(LevelsPath + m_level);
                }
                return m_levelData;
            }
        }

        public Vector2I Position { get { return m_position; } }

        public int CompleteCount { get; set; }

        /// <summary>
        /// Best moves saved when the moves par star was earned; 0 means none recorded.
        /// </summary>
        public int NumMoves { get; set; }

        /// <summary>
        /// Best loops saved when the loops par star was earned; 0 means none recorded.
        /// </summary>
        public int NumLoops { get; set; }

        public int LoadCount { get; set; }

        public bool IsFlagSet(Flags flag)
        {
            return (m_flags & flag) != 0;
        }

        public void SetFlag(Flags flag)
        {
            m_flags |= flag;
        }

        public void ClearFlag(Flags flag)
        {
            m_flags &= ~flag;
        }

        /// <summary>
        /// Back to the designed flags with an empty record.
        /// </summary>
        public void ResetToDefault()
        {
            m_flags = m_initialFlags;
            CompleteCount = 0;
            NumMoves = 0;
            NumLoops = 0;
            LoadCount = 0;
        }

        public void Serialise(BinaryWriter writer)
        {
            writer.Write(LevelData.GuidBytes);
            writer.Write((int)m_flags);
            writer.Write(CompleteCount);
            writer.Write(LoadCount);
            writer.Write(NumMoves);
            writer.Write(NumLoops);
        }

        public void Deserialise(BinaryReader reader)
        {
            m_flags = (Flags)reader.ReadInt32();
            CompleteCount = reader.ReadInt32();
            LoadCount = reader.ReadInt32();
            NumMoves = reader.ReadInt32();
            NumLoops = reader.ReadInt32();
        }
    }

    private const int GuidSize = 16;

    [SerializeField] private List<Level> m_levels = new List<Level>();

    public List<Level> Levels { get { return m_levels; } }

    public int TotalStarsCompletion { get; set; }

    public int TotalStarsMoves { get; set; }

    public int TotalStarsLoops { get; set; }

    /// <summary>
    /// The entry whose level data has this Guid, or null.
    /// </summary>
    public Level FindLevel(Guid guid)
    {
        for (int i = 0; i < m_levels.Count; ++i)
        {
            Level level = m_levels[i];
            if (level.LevelData.Guid == guid)
            {
                return level;
            }
        }

        return null;
    }

    /// <summary>
    /// The entry at this cell of the Levels screen grid, or null for an empty cell.
    /// </summary>
    public Level FindLevel(Vector2I position)
    {
        for (int i = 0; i < m_levels.Count; ++i)
        {
            Level level = m_levels[i];
            if (level.Position.Equals(position))
            {
                return level;
            }
        }

        return null;
    }

    public override void ResetToDefault()
    {
        base.ResetToDefault();

        TotalStarsCompletion = 0;
        TotalStarsMoves = 0;
        TotalStarsLoops = 0;

        for (int i = 0; i < m_levels.Count; ++i)
        {
            m_levels[i].ResetToDefault();
        }
    }

    public override void Serialise(BinaryWriter writer)
    {
        base.Serialise(writer);

        writer.Write(TotalStarsCompletion);
        writer.Write(TotalStarsMoves);
        writer.Write(TotalStarsLoops);

        writer.Write(m_levels.Count);
        for (int i = 0; i < m_levels.Count; ++i)
        {
            m_levels[i].Serialise(writer);
        }
    }

    /// <summary>
    /// Records are matched to the existing entries by Guid and read into them in place, because
    /// callers hold on to the entries; records of levels no longer in the pack are skipped.
    /// </summary>
    public override void Deserialise(BinaryReader reader)
    {
        base.Deserialise(reader);

        TotalStarsCompletion = reader.ReadInt32();
        TotalStarsMoves = reader.ReadInt32();
        TotalStarsLoops = reader.ReadInt32();

        int count = reader.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            Guid guid = new Guid(reader.ReadBytes(GuidSize));
            Level level = FindLevel(guid);

            if (level != null)
            {
                level.Deserialise(reader);
            }
            else
            {
                // Read into a blank entry so the stream stays in step.
                new Level().Deserialise(reader);
            }
        }
    }
}
