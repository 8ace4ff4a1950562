/*
 * Holds one level as a 16 by 16 grid of cells, each a list of level objects, along with chords
 * that group object ids, per-cell game object activation entries, level settings and a GUID. Unity
 * asset serialization packs each non-empty cell into an LDO record of per-object JSON and type
 * ids, and unpacks those records again after loading. Save and Load instead write and read a JSON
 * file under the save path through Newtonsoft with LevelDataJsonConverter, flattening the grid
 * into one list and rebuilding cells from each object's Position. Progress queries and unlock
 * changes go through the assigned LevelPack, loading its save data first when needed. Removal
 * methods notify every remaining object, then raise GroundRemovedHandler and
 * ObjectsRemovedHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
[Serializable]
public class LevelData : ScriptableObject, ISerializationCallbackReceiver
{
    /// <summary>
    /// Grid storage indexed as x + y * X_SIZE, so cell (3, 2) is slot 35. Neither Unity nor the
    /// OptIn JSON writes this field: Unity goes through m_ldo and the file goes through
    /// m_packedLevelObjects.
    /// </summary>
    private List<LevelObjectData>[] m_levelObjects;

    [JsonProperty("LevelObjects")]
    private List<LevelObjectData> m_packedLevelObjects;

    [JsonProperty("Chords")]
    [SerializeField, HideInInspector]
    private List<Chord> m_chords = new List<Chord>();

    [JsonObject(MemberSerialization.OptIn)]
    [Serializable]
    public class Chord
    {
        [JsonProperty("Ids")]
        public List<string> Ids = new List<string>();

    }

    [SerializeField, HideInInspector]
    [JsonProperty("Name")]
    private string m_name;

    [SerializeField, HideInInspector]
    [JsonProperty("Guid")]
    private byte[] m_guidBytes = Guid.NewGuid().ToByteArray();

    [SerializeField, HideInInspector]
    private LDO[] m_ldo;

    [Serializable]
    protected class LDO
    {
        public List<string> m_jsons;
        public List<int> m_types;
        /// <summary>
        /// A value of -1 makes OnAfterDeserialize use the record's position in the m_ldo array as
        /// the slot.
        /// </summary>
        public int m_index = -1;
    }

    [SerializeField, HideInInspector]
    private List<GameObjectControl> m_gameObjectControl;

    [Serializable]
    public class GameObjectControl
    {
        public int m_x;
        public int m_y;

        public List<Activator> m_gameObjects;

        public GameObjectControl()
        {
            m_gameObjects = new List<Activator>();
        }

        [Serializable]
        public class Activator
        {
            public string m_gameObjectName;
            public bool m_activate;
        }
    }

    /// <summary>
    /// Grid dimensions; all index math uses x + y * X_SIZE, which gives 256 slots.
    /// </summary>
    public const int X_SIZE = 16;
    public const int Y_SIZE = 16;

    /// <summary>
    /// Built fresh from m_guidBytes on each access, so RegenerateGuid changes both Guid and
    /// Filename at once.
    /// </summary>
    public Guid Guid => new Guid(m_guidBytes);

    public byte[] GuidBytes => m_guidBytes;

    public string Name { get { return m_name; } set { m_name = value; } }

    public const string FileExtension = ".level";
    /// <summary>
    /// The GUID string with the .level extension; Save combines it with the save path.
    /// </summary>
    public string Filename => Path.ChangeExtension(Guid.ToString(), FileExtension);
    public bool IsDirty { get; set; }

    [SerializeField]
    private string m_scene = "MainScene";
    /// <summary>
    /// User levels always get MainScene; for other levels a non-empty m_scenePC takes precedence
    /// over m_scene.
    /// </summary>
    public string Scene
    {
        get
        {
            if (IsUserLevel)
            {
                return "MainScene";
            }
            else if (!string.IsNullOrEmpty(m_scenePC))
            {
                return m_scenePC;
            }
            return m_scene;
        }
    }

    [SerializeField]
    private float m_bpm = 80.0f;
    public float Bpm => m_bpm;

    [SerializeField]
    private bool m_hasCountdown = true;
    public bool HasCountdown => m_hasCountdown;

    [SerializeField]
    [FormerlySerializedAs("m_saveProgress")]
    private bool m_saveLevel = true;

    [SerializeField]
    private string m_scenePC;
    public List<LevelObjectData>[] LevelObjects => m_levelObjects;

    [SerializeField]
    private bool m_duetLinked;

    [SerializeField]
    private bool m_onboardingLevel;

    [SerializeField]
    private bool m_splashLevel;

    [SerializeField]
    [JsonProperty("ParMoves")]
    private int m_parMoves;
    public int ParMoves
    {
        get { return m_parMoves; }
        set { m_parMoves = value; }
    }

    [SerializeField]
    [JsonProperty("ParLoops")]
    private int m_parSequencerLoops;
    public int ParSequencerLoops
    {
        get { return m_parSequencerLoops; }
        set { m_parSequencerLoops = value; }
    }

    /// <summary>
    /// Set to true only by Load, so levels read from JSON files count as user levels and have the
    /// designer-only flags below forced off.
    /// </summary>
    public bool IsUserLevel { get; private set; }

    /// <summary>
    /// Always false for user levels, whatever m_saveLevel holds.
    /// </summary>
    public bool SaveLevel => !IsUserLevel && m_saveLevel;

    [Header("Next levels")]
    [SerializeField]
    private string m_nextLevel;
    public string NextLevel
    {
        get
        {
            if (IsUserLevel)
            {
                return "";
            }
            return m_nextLevel;
        }
    }

    [SerializeField]
    private string[] m_nextUnlockLevels;
    public bool HasNextUnlockLevels => !IsUserLevel && m_nextUnlockLevels != null && m_nextUnlockLevels.Length > 0;
    public string[] NextUnlockLevels => m_nextUnlockLevels;
    /// <summary>
    /// Linear search by string equality; unlike HasNextUnlockLevels it does not consult
    /// IsUserLevel.
    /// </summary>
    public bool IsNextUnlockLevel(string level)
    {
        for (int x = 0; x < m_nextUnlockLevels.Length; ++x)
        {
            if(m_nextUnlockLevels[x] == level)
            {
                return true;
            }
        }
        return false;
    }

    [Header("Fx")]
    [SerializeField]
    private bool m_playLoopFx = true;
    public bool PlayLoopFx => m_playLoopFx;

    [SerializeField]
    private bool m_playCameraFx = true;
    public bool PlayCameraFx => m_playCameraFx;

    [Header("HUD")]
    [SerializeField]
    private bool m_showCompletionProgress = true;
    /// <summary>
    /// Like the other designer flags, these are always false for user levels.
    /// </summary>
    public bool IsOnboardingLevel => !IsUserLevel && m_onboardingLevel;
    public bool IsSplash => !IsUserLevel && m_splashLevel;
    public bool IsDuetLinked => !IsUserLevel && m_duetLinked;

    public bool ShowCompletionProgress => m_showCompletionProgress;

    [SerializeField]
    private bool m_showLoopsProgress = true;
    public bool ShowLoopsProgress => m_showLoopsProgress;

    [SerializeField]
    private bool m_showMovesProgress = true;
    public bool ShowMovesProgress => m_showMovesProgress;

    [SerializeField]
    private bool m_showStars = true;
    public bool ShowStars => m_showStars;

    [SerializeField]
    private bool m_showUndo = true;
    public bool ShowUndo => m_showUndo;

    [SerializeField]
    private bool m_showRestart = true;
    public bool ShowRestart => m_showRestart;

    [SerializeField]
    private bool m_showMainMenu = true;

    [SerializeField]
    [JsonProperty("WorkshopId")]
    private ulong m_workshopId;

    private bool m_packIsSet;
    private LevelPack m_pack;
    /// <summary>
    /// m_packIsSet tells a pack that was never assigned apart from one that was; the getter yields
    /// null until the setter has run.
    /// </summary>
    public LevelPack Pack { get { if (!m_packIsSet) { return null; } return m_pack; } set { m_pack = value; m_packIsSet = true; } }
    public bool ShowMainMenu => m_showMainMenu;

    /// <summary>
    /// Linear search for the control entry at cell (x, y); user levels always get null.
    /// </summary>
    public GameObjectControl GetGoc(int x, int y)
    {
        if (IsUserLevel)
        {
            return null;
        }
        for (var g = 0; g < m_gameObjectControl.Count; g++)
        {
            var goc = m_gameObjectControl[g];
            if (goc.m_x == x && goc.m_y == y)
            {
                return goc;
            }
        }
        return null;
    }

    /// <summary>
    /// Scans chords in order and returns the first whose Ids contain the object's Id; null for a
    /// null object or when nothing matches.
    /// </summary>
    public Chord GetChord(LevelObjectData levelObject)
    {
        if (levelObject == null)
        {
            return null;
        }

        for (int c = 0; c < m_chords.Count; ++c)
        {
            Chord chord = m_chords[c];

            if (chord.Ids.Contains(levelObject.Id))
            {
                return chord;
            }
        }

        return null;
    }

    /// <summary>
    /// Builds the empty 256-cell grid only when none exists yet, so a grid already filled by
    /// OnAfterDeserialize is not replaced.
    /// </summary>
    public void OnEnable()
    {
        if (m_levelObjects == null || m_levelObjects.Length == 0)
        {
            m_levelObjects = new List<LevelObjectData>[X_SIZE * Y_SIZE];
            for (int y = 0; y < Y_SIZE; ++y)
            {
                for (int x = 0; x < X_SIZE; ++x)
                {
                    m_levelObjects[x + y * X_SIZE] = new List<LevelObjectData>();
                }
            }
        }
        if (m_gameObjectControl == null)
        {
            m_gameObjectControl = new List<GameObjectControl>();
        }
    }

    /// <summary>
    /// Packs each non-empty cell into an LDO holding its slot index, serializing each object with
    /// JsonUtility and recording its ObjectType id so OnAfterDeserialize can choose the concrete
    /// type. Empty cells produce no record, so objects only in slots 0 and 35 give two records.
    /// </summary>
    public void OnBeforeSerialize()
    {
        int listCount = m_levelObjects.Length;
        // The grid is expected to have X_SIZE * Y_SIZE = 256 slots; any other size is logged but
        // still packed.
        if (listCount != 256)
        {
            Debug.Assert(listCount == 256);
            Debug.LogError($"{listCount} {name}");
        }
        var packedList = new List<LDO>(listCount);
        for (int c = 0; c < listCount; ++c)
        {
            List<LevelObjectData> list = m_levelObjects[c];
            if(list != null && list.Count > 0)
            {
                var ldo = new LDO() { m_index = c };
                packedList.Add(ldo);
                ldo.m_jsons = new List<string>();
                ldo.m_types = new List<int>();
                for (int l = 0; l < list.Count; ++l)
                {
                    LevelObjectData lo = list[l];
                    ldo.m_jsons.Add(JsonUtility.ToJson(lo));
                    ldo.m_types.Add((int)lo.ObjectType);
                }
            }
        }
        m_ldo = packedList.ToArray();
    }

    /// <summary>
    /// Rebuilds all 256 empty cells, then puts each record's objects into slot m_index, or into the
    /// record's array position when m_index is -1.
    /// </summary>
    public void OnAfterDeserialize()
    {
        Debug.Assert(m_ldo != null);
        int listCount = m_ldo.Length;
        Debug.Assert(listCount <= 256);

        // Initialise m_levelObjects
        m_levelObjects = new List<LevelObjectData>[X_SIZE * Y_SIZE];
        for (int c = 0; c < m_levelObjects.Length; ++c)
        {
            m_levelObjects[c] = new List<LevelObjectData>();
        }
        for (int n=0;n<listCount;++n)
        {
            LDO ldo = m_ldo[n];

            // calculate index
            int i = ldo.m_index;
            if(i == -1)
            {
                i = n;
            }
            List<int> types = ldo.m_types;
            List<string> jsons = ldo.m_jsons;
            Debug.Assert(types.Count == jsons.Count);
            for (int m = 0; m < types.Count; ++m)
            {
                // CreateLevelObjectData returns null for the Empty type id, so those entries are
                // dropped.
                var loj = CreateLevelObjectData(types[m], jsons[m]);
                if(loj != null)
                {
                    m_levelObjects[i].Add(loj);
                }
            }
        }
    }

    /// <summary>
    /// Finds this level's save record in the pack by Guid and loads pack save data first if needed;
    /// returns false when no pack is set.
    /// </summary>
    public bool IsUnderParMoves()
    {
        if (Pack == null)
        {
            return false;
        }
        LevelPack.Level level = Pack.FindLevel(Guid);
        Debug.Assert(level != null);
        if(Pack.SaveDataNeedsLoad)
        {
            Singleton<SaveController>.Instance.LoadPackData(Pack);
        }
        return IsUnderParMoves(level.NumMoves);
    }

    public bool IsUnderParMoves(int numMoves)
    {
        // Zero moves counts as no result, so it is never under par. With ParMoves 10, 8 moves
        // gives true and 0 moves gives false.
        return numMoves == 0 ? false : numMoves <= ParMoves;
    }

    public bool IsUnderParSequencerLoops()
    {
        if (Pack == null)
        {
            return false;
        }
        LevelPack.Level level = Pack.FindLevel(Guid);
        Debug.Assert(level != null);
        if (Pack.SaveDataNeedsLoad)
        {
            Singleton<SaveController>.Instance.LoadPackData(Pack);
        }
        return IsUnderParSequencerLoops(level.NumLoops);
    }

    public bool IsUnderParSequencerLoops(int numLoops)
    {
        // Same rule as the moves check: zero loops is never under par.
        return numLoops == 0 ? false : numLoops <= ParSequencerLoops;
    }

    /// <summary>
    /// True once the pack's record shows at least one completion.
    /// </summary>
    public bool IsComplete
    {
        get
        {
            if (Pack == null)
            {
                return false;
            }
            LevelPack.Level level = Pack.FindLevel(Guid);
            Debug.Assert(level != null);
            if (Pack.SaveDataNeedsLoad)
            {
                Singleton<SaveController>.Instance.LoadPackData(Pack);
            }
            return level.CompleteCount != 0;
        }
    }

    public bool IsNewUnlock
    {
        get
        {
            if (Pack == null)
            {
                return false;
            }
            LevelPack.Level level = Pack.FindLevel(Guid);
            Debug.Assert(level != null);
            if (Pack.SaveDataNeedsLoad)
            {
                Singleton<SaveController>.Instance.LoadPackData(Pack);
            }
            return level.IsFlagSet(LevelPack.Level.Flags.NewUnlock);
        }
    }

    public bool IsUnlocked
    {
        get
        {
            if (Pack == null)
            {
                return false;
            }
            LevelPack.Level level = Pack.FindLevel(Guid);
            Debug.Assert(level != null);
            if (Pack.SaveDataNeedsLoad)
            {
                Singleton<SaveController>.Instance.LoadPackData(Pack);
            }
            return level.IsFlagSet(LevelPack.Level.Flags.Unlocked);
        }
    }

    /// <summary>
    /// Unlike the other pack queries, a missing level record yields 0 instead of reaching the
    /// assert.
    /// </summary>
    public int CompleteCount
    {
        get
        {
            if (Pack == null)
            {
                return 0;
            }
            LevelPack.Level level = Pack.FindLevel(Guid);
            if (level == null)
            {
                return 0;
            }
            if (Pack.SaveDataNeedsLoad)
            {
                Singleton<SaveController>.Instance.LoadPackData(Pack);
            }
            return level.CompleteCount;
        }
    }

    /// <summary>
    /// Increments the record's load count and always writes the pack save data.
    /// </summary>
    public void IncLevelLoaded()
    {
        if (Pack == null)
        {
            return;
        }
        LevelPack.Level level = Pack.FindLevel(Guid);
        Debug.Assert(level != null);
        SaveController saveController = Singleton<SaveController>.Instance;
        if (Pack.SaveDataNeedsLoad)
        {
            saveController.LoadPackData(Pack);
        }
        level.LoadCount++;
        saveController.SavePackData(Pack);
    }

    /// <summary>
    /// Sets both NewUnlock and Unlocked; passing save as false leaves writing the pack data to the
    /// caller.
    /// </summary>
    public void Unlock(bool save = true)
    {
        if (Pack == null)
        {
            return;
        }
        LevelPack.Level level = Pack.FindLevel(Guid);
        Debug.Assert(level != null);
        SaveController saveController = Singleton<SaveController>.Instance;
        if (Pack.SaveDataNeedsLoad)
        {
            saveController.LoadPackData(Pack);
        }
        level.SetFlag(LevelPack.Level.Flags.NewUnlock | LevelPack.Level.Flags.Unlocked);
        if (save)
        {
            saveController.SavePackData(Pack);
        }
    }

    /// <summary>
    /// Clears only NewUnlock and leaves Unlocked set.
    /// </summary>
    public void ClearNewUnlock(bool save = true)
    {
        if (Pack == null)
        {
            return;
        }
        LevelPack.Level level = Pack.FindLevel(Guid);
        Debug.Assert(level != null);
        SaveController saveController = Singleton<SaveController>.Instance;
        if (Pack.SaveDataNeedsLoad)
        {
            saveController.LoadPackData(Pack);
        }
        level.ClearFlag(LevelPack.Level.Flags.NewUnlock);
        if (save)
        {
            saveController.SavePackData(Pack);
        }
    }

    /// <summary>
    /// Maps the stored id to a concrete LevelObjectData subclass so JsonUtility fills that type's
    /// fields; returns null for Empty.
    /// </summary>
    private LevelObjectData CreateLevelObjectData(int typeId, string json)
    {
        LevelObjectData.Type t = (LevelObjectData.Type)typeId;
        if (t == LevelObjectData.Type.Empty)
        {
            return null;
        }

        Type type = LevelObjectData.GetTypeFromId(t);

        return JsonUtility.FromJson(json, type) as LevelObjectData;
    }

    /// <summary>
    /// Returns the live cell list rather than a copy, so changes made by callers alter the grid.
    /// Returns null when there is no grid or the coordinates fall outside 0 to 15.
    /// </summary>
    public List<LevelObjectData> GetLevelObjects(int x, int y)
    {
        if (m_levelObjects == null || m_levelObjects.Length == 0)
        {
            return null;
        }

        if (x < 0 || x >= X_SIZE || y < 0 || y >= Y_SIZE)
        {
            return null;
        }

        return m_levelObjects[x + y * X_SIZE];
    }

    /// <summary>
    /// Both events are raised after a removal; ObjectsRemovedHandler gets the removed ids, and
    /// GroundRemovedHandler gets the cell when a Ground object was removed.
    /// </summary>
    public event Action<List<string>> ObjectsRemovedHandler;
    public event Action<Vector2I> GroundRemovedHandler;

    /// <summary>
    /// True when every one of the 256 cells is empty.
    /// </summary>
    public bool IsEmptyLevel
    {
        get
        {
            for (int x = 0; x < m_levelObjects.Length; ++x)
            {
                if (m_levelObjects[x].Count > 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Returns readable issue strings, and an empty array when there are none. It reports par
    /// values left at zero while their progress display is shown, and for duet-linked levels it
    /// checks that the first two players found share a column.
    /// </summary>
    public string[] ValidateLevel()
    {
        List<string> issueList = new List<string>();
        if(ShowMovesProgress && ParMoves == 0)
        {
            issueList.Add("No par moves set");
        }
        if (ShowLoopsProgress && ParSequencerLoops == 0)
        {
            issueList.Add("No par loops set");
        }
        if (IsDuetLinked)
        {
            LevelObjectData first = null;
            LevelObjectData second = null;
            int firstX = -1;
            // Scans columns in the outer loop and rows in the inner loop, so the first two players
            // found are compared; setting x to X_SIZE ends the outer loop after the break. Players
            // at (2,5) and (2,9) pass, while (2,5) and (3,1) add an issue.
            for (int x = 0; x < X_SIZE; ++x)
            {
                for (int y =0; y < Y_SIZE; ++y)
                {
                    LevelObjectData player = GetLevelObject(x, y, LevelObjectData.Type.Player);
                    if (first == null && player != null)
                    {
                        first = player;
                        firstX = x;
                    }
                    else if (first != null && player != null)
                    {
                        second = player;
                        Debug.Assert(firstX != -1);
                        if(firstX != x)
                        {
                            issueList.Add("Linked duet level doesn't have players in the same column");
                        }
                        x = X_SIZE;
                        break;
                    }
                }
            }
            // Fewer than two players were found, which also covers the case of no player at all.
            if(first == null || second == null)
            {
                issueList.Add("Linked duet level only has one player");
            }
        }
        return issueList.ToArray();
    }

    /// <summary>
    /// Removes the object with this id from whatever cell holds it, calls its OnPreRemoved and
    /// drops it from its chord. It then tells every remaining object about the id and raises the
    /// events, which fire even when no object matched.
    /// </summary>
    public void RemoveLevelObject(string id)
    {
        bool isGround = false;
        Vector2I pos = Vector2I.zero;
        for (int x=0; x<X_SIZE;++x)
        {
            for (int y=0; y < Y_SIZE;++y)
            {
                int i = x + y * X_SIZE;
                List<LevelObjectData> list = m_levelObjects[i];
                if (list == null)
                {
                    continue;
                }
                int n = list.Count;
                for (int c = 0; c < n; ++c)
                {
                    var lo = list[c];
                    if (lo.Id == id)
                    {
                        // The break only ends this cell's scan; the outer loops go on over the
                        // remaining cells.
                        list.RemoveAt(c);
                        lo.OnPreRemoved(this);
                        RemoveLevelObjectFromChord(lo);
                        isGround = lo.ObjectType == LevelObjectData.Type.Ground;
                        pos = new Vector2I(x, y);
                        break;
                    }
                }
            }
        }
        // Call OnLevelObjectDataRemoved on all level objects.
        List<string> removed = new List<string> { id };
        // Runs after removal, so the removed object itself is not notified.
        for (int x = 0; x < m_levelObjects.Length; ++x)
        {
            m_levelObjects[x].ForEach((o) => 
            {
                o.OnLevelObjectDataRemoved(removed);
            });
        }
        if (isGround && GroundRemovedHandler != null)
        {
            GroundRemovedHandler(pos);
        }
        if(ObjectsRemovedHandler != null)
        {
            ObjectsRemovedHandler(removed);
        }
    }

    /// <summary>
    /// Appends the activator to the cell's entry, creating and registering a new entry when GetGoc
    /// finds none.
    /// </summary>
    public void AddGoc(int x, int y, GameObjectControl.Activator activator)
    {
        var goc = GetGoc(x, y);
        if (goc == null)
        {
            goc = new GameObjectControl();
            goc.m_x = x;
            goc.m_y = y;
            m_gameObjectControl.Add(goc);
        }
        goc.m_gameObjects.Add(activator);
    }

    /// <summary>
    /// Removes the activator at index and drops the whole entry once its list is empty; a cell with
    /// no entry is ignored.
    /// </summary>
    public void RemoveGoc(int x, int y, int index)
    {
        var goc = GetGoc(x, y);
        if (goc == null)
        {
            return;
        }
        goc.m_gameObjects.RemoveAt(index);
        if(goc.m_gameObjects.Count == 0)
        {
            m_gameObjectControl.Remove(goc);
        }
    }

    // List<LevelObjectData> will be cleared
    public void ClearLevelObjects(int x, int y)
    {
        // Each object gets OnPreRemoved and leaves its chord before the ids are collected and the
        // list is emptied; objects in all cells are then notified with the full id list.
        bool isGround = false;
        var list = GetLevelObjects(x, y);
        list.ForEach((o) =>
        {
            // Any Ground object in the cell makes the ground event fire for this cell.
            isGround |= o.ObjectType == LevelObjectData.Type.Ground;
            o.OnPreRemoved(this);
            RemoveLevelObjectFromChord(o);
        });

        List<string> removedIds = list.Select(o => o.Id).ToList();
        list.Clear();
        // Call OnLevelObjectDataRemoved on all level objects.
        for (int i = 0; i < m_levelObjects.Length; ++i)
        {
            m_levelObjects[i].ForEach((o) => {
                o.OnLevelObjectDataRemoved(removedIds);
            });
        }
        if (isGround && GroundRemovedHandler != null)
        {
            GroundRemovedHandler(new Vector2I(x, y));
        }
        if(ObjectsRemovedHandler != null)
        {
            ObjectsRemovedHandler(removedIds);
        }
    }

    /// <summary>
    /// Removes only the first object of the given type in the cell, then notifies the same way as
    /// the other removals. If nothing matches, removedIds stays empty but the notifications and
    /// ObjectsRemovedHandler still run.
    /// </summary>
    public void RemoveLevelObject(int x, int y, LevelObjectData.Type type)
    {
        bool isGround = false;
        List<string> removedIds = new List<string>();
        List<LevelObjectData> list = GetLevelObjects(x, y);
        int j = list.Count;
        for (int i = 0; i < j; ++i)
        {
            var lo = list[i];
            if (lo.ObjectType == type)
            {
                lo.OnPreRemoved(this);
                removedIds.Add(lo.Id);
                list.RemoveAt(i);
                RemoveLevelObjectFromChord(lo);
                isGround = lo.ObjectType == LevelObjectData.Type.Ground;
                break;
            }
        }
        // Call OnLevelObjectDataRemoved on all level objects.
        for (int i = 0; i < m_levelObjects.Length; ++i)
        {
            m_levelObjects[i].ForEach((o) =>
            {
                o.OnLevelObjectDataRemoved(removedIds);
            });
        }
        if (isGround && GroundRemovedHandler != null)
        {
            GroundRemovedHandler(new Vector2I(x, y));
        }
        if (ObjectsRemovedHandler != null)
        {
            ObjectsRemovedHandler(removedIds);
        }
    }

    /// <summary>
    /// Stamps the object's Position with the cell, which is what Load uses to rebuild the grid from
    /// a saved file.
    /// </summary>
    public void AddLevelObject(int x, int y, LevelObjectData levelObjectData)
    {
        levelObjectData.Position = new Vector2I(x, y) ;
        m_levelObjects[x + y * X_SIZE].Add(levelObjectData);
    }

    public bool Contains(Vector2I position, LevelObjectData levelObjectData)
    {
        List<LevelObjectData> list = m_levelObjects[position.x + position.y * X_SIZE];
        return list != null && list.Contains(levelObjectData);
    }

    public bool HasAnyLevelObject(Vector2I position)
    {
        return m_levelObjects[position.x + position.y * X_SIZE].Count > 0;
    }

    /// <summary>
    /// Returns false for a missing grid, an out-of-range cell or an empty cell; otherwise returns
    /// true at the first object of the type.
    /// </summary>
    public bool HasLevelObject(int x, int y, LevelObjectData.Type type)
    {
        if (m_levelObjects == null || m_levelObjects.Length == 0)
        {
            return false;
        }

        if (x < 0 || x >= X_SIZE || y < 0 || y >= Y_SIZE)
        {
            return false;
        }

        List<LevelObjectData> list = m_levelObjects[x + y * X_SIZE];
        if(list == null || list.Count == 0)
        {
            return false;
        }

        for (int i = 0; i < list.Count;++i)
        {
            if(list[i].ObjectType == type)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the first object of the type in the cell, or null; range handling comes from
    /// GetLevelObjects.
    /// </summary>
    public LevelObjectData GetLevelObject(int x, int y, LevelObjectData.Type type)
    {
        List<LevelObjectData> list = GetLevelObjects(x, y);
        if(list == null)
        {
            return null;
        }
        for (int i = 0; i < list.Count; ++i)
        {
            LevelObjectData loj = list[i];
            if (loj.ObjectType == type)
            {
                return loj;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns the chord of the first object in the cell that belongs to one.
    /// </summary>
    public Chord GetChord(int x, int y)
    {
        List<LevelObjectData> list = GetLevelObjects(x, y);
        if (list == null || list.Count == 0)
        {
            return null;
        }
        for (int i =0; i < list.Count;++i)
        {
            Chord c = GetChord(list[i]);
            if(c != null)
            {
                return c;
            }
        }
        return null;
    }

    /// <summary>
    /// Adds one entry per object that is in a chord, so two objects of the same chord add it twice.
    /// Returns null, not an empty list, for an empty or invalid cell.
    /// </summary>
    public List<Chord> GetChords(int x, int y)
    {
        List<LevelObjectData> list = GetLevelObjects(x, y);
        if (list == null || list.Count == 0)
        {
            return null;
        }

        List<Chord> chords = new List<Chord>();
        for (int i = 0; i < list.Count; ++i)
        {
            Chord c = GetChord(list[i]);
            if (c != null)
            {
                chords.Add(c);
            }
        }
        return chords;
    }

    /// <summary>
    /// Takes the object out of its chord. A chord left with one or zero ids is deleted and its
    /// remaining id, or null, is returned. For chord {a,b}, removing a deletes the chord and
    /// returns b; for {a,b,c}, it returns null and keeps {b,c}.
    /// </summary>
    public string RemoveLevelObjectFromChord(LevelObjectData levelObject)
    {
        Debug.Assert(levelObject != null);
        Chord chord = GetChord(levelObject);
        if (chord == null)
        {
            return null;
        }

        chord.Ids.Remove(levelObject.Id);
        if (chord.Ids.Count <= 1)
        {
            // The last identifier that remains in the chord.
            string lastHangingId = chord.Ids.Count == 1 ? chord.Ids[0] : null;

            m_chords.Remove(chord);
            return lastHangingId;
        }

        return null;
    }

    /// <summary>
    /// Appends dest's id to the source's chord. If source has no chord, a new chord seeded with
    /// source's id is created first.
    /// </summary>
    public Chord MakeChord(LevelObjectData sourceLevelObject, LevelObjectData destLevelObject)
    {
        Chord chord = GetChord(sourceLevelObject);
        if (chord == null)
        {
            chord = new Chord();
            m_chords.Add(chord);
            chord.Ids.Add(sourceLevelObject.Id);
        }
        chord.Ids.Add(destLevelObject.Id);
        return chord;
    }

    /// <summary>
    /// Registers an empty chord for the caller to fill.
    /// </summary>
    public Chord MakeChord()
    {
        Chord chord = new Chord();
        m_chords.Add(chord);
        return chord;
    }

    public void RemoveChord(Chord chord)
    {
        m_chords.Remove(chord);
    }

    /// <summary>
    /// Checks every cell through HasLevelObject and stops at the first Player.
    /// </summary>
    public bool HasPlayer()
    {
        for (int x = 0; x < X_SIZE; ++x)
        {
            for (int y = 0; y < Y_SIZE; ++y)
            {
                if (HasLevelObject(x, y, LevelObjectData.Type.Player))
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Flattens all cells into m_packedLevelObjects, serializes the OptIn fields as indented JSON
    /// with LevelDataJsonConverter and writes the file, then clears the list and IsDirty. Any
    /// exception is logged and leaves IsDirty unchanged.
    /// </summary>
    public void Save()
    {
        string fullpath;
        try
        {
            fullpath = GetLevelFullPath(Filename);
            if (string.IsNullOrEmpty(fullpath))
            {
                Logger.Error("Failed to save level '{0}'", Name);
                return;
            }
            m_packedLevelObjects = new List<LevelObjectData>();
            for (int x = 0; x < m_levelObjects.Length; ++x)
            {
                List<LevelObjectData> list = m_levelObjects[x];
                if (list.Count > 0)
                {
                    m_packedLevelObjects.AddRange(list);
                }
            }
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new LevelDataJsonConverter());
            string serialized = JsonConvert.SerializeObject(this, Formatting.Indented, settings);
            File.WriteAllText(fullpath, serialized);
            // The flat list is only needed during serialization; after this the grid holds the
            // objects.
            m_packedLevelObjects = null;

            IsDirty = false;
        }
        catch (Exception e)
        {
            Logger.Error("Failed to save level '{0}'", Name);
            Logger.Error(e.Message);
        }
    }

    /// <summary>
    /// Loads the whole file just to read Name, then destroys the temporary instance; returns an
    /// empty string when anything throws.
    /// </summary>
    public static string GetLevelName(string fullPath)
    {
        string name = "";

        try
        {
            LevelData level = Load(fullPath, false);
            name = level.Name;
            UnityEngine.Object.Destroy(level);
        }
        catch (Exception e)
        {
            Logger.Error("Failed to get level name for level '{0}'", fullPath);
            Logger.Error(e.Message);
        }

        return name;
    }

    /// <summary>
    /// Creates a fresh instance, fills its JsonProperty fields from the file and marks it as a user
    /// level. Unless headerOnly is set, it rebuilds the grid by putting each packed object at slot
    /// Position.x + Position.y * X_SIZE. Errors are logged; the result is null if reading the file
    /// failed, or the partly filled instance otherwise.
    /// </summary>
    public static LevelData Load(string fullpath, bool headerOnly = false)
    {
        LevelData levelData = null;
        try
        {
            string json = File.ReadAllText(fullpath);
            levelData = ScriptableObject.CreateInstance<LevelData>();
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.Converters.Add(new LevelDataJsonConverter());
            // PopulateObject fills the ScriptableObject made by CreateInstance rather than
            // constructing a new one; the converter picks each object's subclass.
            JsonConvert.PopulateObject(json, levelData, settings);
            levelData.IsUserLevel = true;

            if (!headerOnly)
            {
                // Initialise m_levelObjects
                levelData.m_levelObjects = new List<LevelObjectData>[X_SIZE * Y_SIZE];
                for (int i = 0; i < levelData.m_levelObjects.Length; ++i)
                {
                    levelData.m_levelObjects[i] = new List<LevelObjectData>();
                }

                List<LevelObjectData> list = levelData.m_packedLevelObjects;
                for (int i = 0; i < list.Count; ++i)
                {
                    LevelObjectData lo = list[i];
                    int index = lo.Position.x + lo.Position.y * X_SIZE;
                    levelData.m_levelObjects[index].Add(lo);
                }
            }
        }
        catch (Exception e)
        {
            Logger.Error("Failed to load level '{0}'", fullpath);
            Logger.Error(e.Message);
            Logger.Error(e.StackTrace);
        }

        return levelData;
    }

    /// <summary>
    /// Combines the save path with filename; returns null when the save path is empty and an empty
    /// string if an exception is thrown.
    /// </summary>
    public static string GetLevelFullPath(string filename)
    {
        string fullpath = "";
        try
        {
            string savePath = SaveController.GetSavePath();
            if (string.IsNullOrEmpty(savePath))
            {
                Logger.Error("Can't load level because save path was empty");
                return null;
            }
            fullpath = Path.Combine(savePath, filename);
        }
        catch (Exception e)
        {
            Logger.Error("Failed to get full path for level '{0}'", filename);
            Logger.Error(e.Message);
        }
        return fullpath;
    }

    /// <summary>
    /// Changing the GUID also changes Filename and the key used for pack lookups.
    /// </summary>
    public void RegenerateGuid()
    {
        m_guidBytes = Guid.NewGuid().ToByteArray();
    }
}
