using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pack of levels laid out on the Levels screen grid.
/// </summary>
public class LevelPack : Pack
{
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

        private Flags m_flags;

        public LevelData LevelData { get; private set; }
        public int CompleteCount { get; set; }
        public int NumMoves { get; set; }
        public int NumLoops { get; set; }
        public int LoadCount { get; set; }
        public bool IsFlagSet(Flags flag) { return (m_flags & flag) != 0; }
        public void SetFlag(Flags flag) { m_flags |= flag; }
        public void ClearFlag(Flags flag) { m_flags &= ~flag; }
    }

    [SerializeField] private List<Level> m_levels = new List<Level>();

    public List<Level> Levels { get { return m_levels; } }
    public int TotalStarsCompletion { get; set; }
    public int TotalStarsMoves { get; set; }
    public int TotalStarsLoops { get; set; }

    public Level FindLevel(Guid guid) { return null; }
    public Level FindLevel(Vector2I position) { return null; }
}
