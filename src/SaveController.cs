/*
 * Keeps persistent settings and progress in a Flags store loaded from Settings.json, inside a
 * per-product folder under the saved games path. Enum keys are turned into their names and used as
 * string keys, and changes to the star total are broadcast as StarsUpdated events. Each pack's
 * progress is serialised by the pack itself and stored as base64 under the pack's product id. On
 * GameOver it awards stars for a first completion and for newly beating the moves or loops target,
 * then records the new results.
 */
using System;
using System.IO;
using UnityEngine;

public class SaveController : Singleton<SaveController>
{
    public enum Keys
    {
        TotalStars,
        OnboardingComplete,

        CurrentLevelPack,
        CurrentThemePack,
        LastLevelPlayed,

        CurrentFxLevel,
        LastEditedLevel
    }

    /// <summary>
    /// Effects quality levels run from FxLevelMin to FxLevelMax inclusive; FxLevelRange is their
    /// difference, which is 2 with these values.
    /// </summary>
    public static int FxLevelMin = 1;
    public static int FxLevelMax = 3;
    public static int FxLevelRange = FxLevelMax - FxLevelMin;

    /// <summary>
    /// Names of the Keys values, indexed by their numeric value and filled in Awake.
    /// </summary>
    private string[] m_keyStrings;

    private const string SettingsFile = "Settings.json";

    private Flags m_flags;

    public LevelData LastCompletedLevel { get; set; }

    public float CurrentFxLevelPercent
    {
        // Maps the level onto 0 to 1: level 1 gives 0, level 2 gives 0.5 and level 3 gives 1.
        get { return (float)(CurrentFxLevel - FxLevelMin) / (float)FxLevelRange; }
    }

    public int CurrentFxLevel
    {
        get
        {
            // When no value is stored, the highest level is used.
            if (!HasKey(Keys.CurrentFxLevel))
                return FxLevelMax;

            return GetInt(Keys.CurrentFxLevel);
        }

        set
        {
            // Setting one past the maximum wraps to the minimum, so stepping up from 3 stores 1;
            // any other value is stored as given. Listeners are then notified through
            // FxLevelChanged.
            SetInt(Keys.CurrentFxLevel, value == FxLevelMax + 1 ? FxLevelMin : value);
            Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.FxLevelChanged, null);
        }
    }

    /// <summary>
    /// Returns an int associated with a given string.
    /// </summary>
    public int GetInt(string key)
    {
        // Missing keys read as 0.
        return m_flags.GetInt(key, 0);
    }

    public int GetInt(Keys key)
    {
        return GetInt(GetKeyString(key));
    }

    /// <summary>
    /// Associates a given int value to a string key.
    /// </summary>
    /// <param name="key">Key string.</param>
    /// <param name="value">Int value to save.</param>
    public void SetInt(string key, int value)
    {
        m_flags.Set(key, value);
    }

    /// <summary>
    /// Stores the new star total and broadcasts StarsUpdated with a shared event object whose
    /// fields are overwritten on every call. NumStarsAdded never goes negative: going from 5 to 8
    /// reports 3, and going from 5 to 3 reports 0.
    /// </summary>
    public void SetStars(int value, bool animate, bool boughtPack = false)
    {
        int currentValue = GetInt(Keys.TotalStars);

        // Written through the string overload; SetInt(Keys, int) asserts that the key is not 0,
        // which is the value of TotalStars.
        SetInt(GetKeyString(Keys.TotalStars), value);

        StarsUpdatedEventInfo eventInfo = StarsUpdatedEventInfo.Instance;
        eventInfo.Animate = animate;
        eventInfo.BoughtPack = boughtPack;
        eventInfo.NumStarsAdded = Mathf.Max(0, value - currentValue);

        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.StarsUpdated, eventInfo);
    }

    public bool HasKey(Keys key)
    {
        string keyString = GetKeyString(key);
        return m_flags.HasKey(keyString);
    }

    public string GetString(Keys key)
    {
        return GetString(GetKeyString(key));
    }

    /// <summary>
    /// Associates a given string value to a string key.
    /// </summary>
    /// <param name="key">Key string.</param>
    /// <param name="value">String value to save.</param>
    public void SetString(Keys key, string value)
    {
        string keyString = GetKeyString(key);
        m_flags.Set(keyString, value);
    }

    /// <summary>
    /// Resets all save data.
    /// </summary>
    public void ResetSaveData()
    {
        // Data is wiped before packs are reset, and stars are zeroed last so the broadcast reaches
        // listeners after everything else has been cleared.
        m_flags.DeleteAll();

        Singleton<PackManager>.Instance.ResetPacksToDefault();

        SetStars(0, false, false);
    }

    public void Synchronise()
    {
    }

    public void SetInt(Keys key, int value)
    {
        Debug.Assert(key != 0);

        SetInt(GetKeyString(key), value);
    }

    /// <summary>
    /// Writes a pack's progress under its product id and ignores null packs. Serialising and
    /// encoding are attempted separately, and each failure is logged with the key instead of being
    /// thrown.
    /// </summary>
    public void SavePackData(Pack pack)
    {
        if (pack == null)
            return;

        string key = pack.UnityProductId;
        Debug.Assert(!string.IsNullOrEmpty(key));
        
        byte[] data = null;
        try
        {
            MemoryStream stream = new MemoryStream(4096);
            BinaryWriter writer = new BinaryWriter(stream);

            pack.Serialise(writer);
            data = stream.ToArray();
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Failed to serialise level pack '{0}' to a byte array", key));
            Debug.LogError(e.Message);
        }

        try
        {
            string base64 = Convert.ToBase64String(data);
            m_flags.Set(key, base64);
        }
        catch (Exception e)
        {
            Debug.LogError(string.Format("Failed to convert pack '{0}' byte array to a base64 string", key));
            Debug.LogError(e.Message);
        }
    }

    public void LoadPackData(Pack pack)
    {
        // Cleared first, so a pack counts as loaded even when nothing is stored or the stored data
        // cannot be read.
        pack.SaveDataNeedsLoad = false;

        string key = pack.UnityProductId;
        Debug.Assert(!string.IsNullOrEmpty(key));

        string base64 = m_flags.GetString(key, null);

        // With no saved entry, the pack's in-memory data stays as it is.
        if (string.IsNullOrEmpty(base64))
            return;

        byte[] data = null;
        try
        {
            data = Convert.FromBase64String(base64);
        }
        catch (Exception e)
        {
            data = null;
            Debug.LogError(string.Format("Failed to convert pack '{0}' base64 string to a byte array", key));
            Debug.LogError(e.Message);
        }

        if (data == null || data.Length == 0)
            return;

        try
        {
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);

            pack.Deserialise(reader);
        }   
        catch (Exception e)
        {
            Debug.LogError(string.Format("Failed to deserialise pack '{0}'", key));
            Debug.LogError(e.Message);
        }
    }
    
    /// <summary>
    /// Returns the per-product folder under the saved games path, creating it if it does not exist
    /// yet.
    /// </summary>
    public static string GetSavePath()
    {
        string saveDir = Path.Combine(Win32Helper.GetSavedGamesPath(), Application.productName);
        Directory.CreateDirectory(saveDir);
        return saveDir;
    }

    protected override void Awake()
    {
        base.Awake();

        // Must be filled before any key lookup; the indices follow the enum's default numbering
        // from 0.
        m_keyStrings = Enum.GetNames(typeof(Keys));
        
        EventManager manager = Singleton<EventManager>.Instance;
        manager.RegisterEventCallback(EventManager.Event.GameOver, OnGameOver);

        // Attempt to load the settings file
        string saveDir = GetSavePath();
        Logger.Info("Save path is '{0}'..", saveDir);
        string savePath = Path.Combine(saveDir, SettingsFile);
        
        m_flags = Flags.Load(savePath);
    }

    /// <summary>
    /// Onboarding levels only mark onboarding complete. Other saved pack levels can earn up to
    /// three stars. One comes the first time the level is completed while completion progress is
    /// shown. One each comes for moves and loops when that target is first beaten while its
    /// progress is shown.
    /// </summary>
    private void OnGameOver(object userdata)
    {
        LevelController controller = LevelController.Instance;
        LevelData level = controller.LevelData;

        int numMoves = controller.NumMoves;
        int numLoops = controller.NumSequencerLoops;

        if (level.IsOnboardingLevel)
        {
            SetInt(Keys.OnboardingComplete, 1);
            return;
        }

        LevelPack pack = level.Pack;

        if (!level.SaveLevel || pack == null)
            return;

        // find the level pack entry for the level we just completed
        LevelPack.Level myLevelPackLevel = pack.FindLevel(level.Guid);

        if (myLevelPackLevel == null)
            return;

        if (pack.SaveDataNeedsLoad)
            LoadPackData(pack);

        // If we've got a new high score
        int highNumMoves = myLevelPackLevel.NumMoves;
        // A star is earned only when the stored best was not under par and this run is; a level
        // already under par earns nothing more.
        bool beatTargetMoves = !level.IsUnderParMoves(highNumMoves)
            && level.IsUnderParMoves(numMoves);

        int highNumLoops = myLevelPackLevel.NumLoops;
        bool beatTargetLoops = !level.IsUnderParSequencerLoops(highNumLoops)
            && level.IsUnderParSequencerLoops(numLoops);

        int numStarsEarned = 0;
        
        LevelCompleteEventInfo eventInfo = LevelCompleteEventInfo.Instance;
        eventInfo.NewCompleted = false;
        eventInfo.NewUnderParLoops = false;
        eventInfo.NewUnderParMoves = false;

        // Increment stars
        if (myLevelPackLevel.CompleteCount == 0
            && level.ShowCompletionProgress)
        {
            numStarsEarned++;
            pack.TotalStarsCompletion++;
            eventInfo.NewCompleted = true;
        }

        if (beatTargetMoves && level.ShowMovesProgress)
        {
            numStarsEarned++;
            pack.TotalStarsMoves++;
            eventInfo.NewUnderParMoves = true;
        }

        if (beatTargetLoops && level.ShowLoopsProgress)
        {
            numStarsEarned++;
            pack.TotalStarsLoops++;
            eventInfo.NewUnderParLoops = true;
        }

        // Listeners receive the event before the star total and the level's records are updated.
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.LevelComplete, eventInfo);

        // Save!
        int prevStars = GetInt(Keys.TotalStars);
        prevStars += numStarsEarned;

        SetStars(prevStars, false);

        LastCompletedLevel = level;
        myLevelPackLevel.CompleteCount++;

        // The stored best is replaced only on the run that first beats the target.
        if (beatTargetMoves)
            myLevelPackLevel.NumMoves = numMoves;

        if (beatTargetLoops)
            myLevelPackLevel.NumLoops = numLoops;
    }

    string GetString(string key)
    {
        return m_flags.GetString(key, "");
    }

    string GetKeyString(Keys key)
    {
        return m_keyStrings[(int)key];
    }
}
