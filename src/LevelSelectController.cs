/*
 * Runs the level-select grid. It collects every Level in the scene, gives each the LevelData of a
 * pack by grid position, and animates the grid in and out. LoadLevelPack starts the RefreshLevels
 * coroutine. RefreshLevels hides the old grid, resets and re-initialises the buttons, plays the
 * intro and selects a level. It then pings newly unlocked levels and, when a pack has just been
 * finished, awards bonus stars one at a time. The animation overrides reorder m_levels and rebuild
 * m_animators in the same order, so that index lists passed to PlayIndices address matching levels
 * and animators. Loading a level first hides the grid and then hands the level to
 * GameStateManager.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectController : IntroOutroAnimationBehaviour
{
    /// <summary>
    /// Tells RefreshLevels how it was reached. LevelPackSelect and ThemePackSelect wait half a
    /// second and click the matching back button. None skips the hide step and fades the canvas in
    /// itself. ForcePackComplete hides without the back click and forces the pack-complete reward
    /// whether or not the pack is complete.
    /// </summary>
    public enum LoadLevelSource
    {
        LevelPackSelect = 0,
        ThemePackSelect = 1,
        None = 2,
        ForcePackComplete = 3,
    }

    [SerializeField]
    private float m_introOutroTime = 0.3f;

    [SerializeField]
    private float m_unlockDisplayTime = 0.01f;

    [SerializeField]
    private float m_newUnlockDisplayDelayTime = 1.0f;

    /// <summary>
    /// Bounds the bonus-star loop in RefreshLevels; the comment on that loop gives how many stars a
    /// value yields.
    /// </summary>
    [SerializeField]
    private int m_packCompleteBonusStars = 5;

    [SerializeField]
    private int m_askReviewAfter = 10;

    [Header("Audio")]
    [SerializeField]
    private AudioClip m_newLevelUnlockedClip;

    [SerializeField]
    private AudioSource m_audio;

    [SerializeField]
    private AudioClip m_introAudioClip;

    [SerializeField]
    private AudioClip m_outroAudioClip;

    [Header("Effects")]
    [SerializeField]
    private ParticleSystem m_pingFx;

    [Header("Intro/outro")]
    [SerializeField]
    private AnimationType m_introAnimType;

    [SerializeField]
    private AnimationType m_outroAnimType;

    [Header("UI")]
    [SerializeField]
    private ButtonClick m_levelPacksBackButton;

    [SerializeField]
    private ButtonClick m_themePacksBackButton;

    [SerializeField]
    private RectTransform m_levelsRoot;

    [SerializeField]
    private RectTransform m_themesRoot;

    /// <summary>
    /// RefreshFxLevel indexes this array and the other three with 0 to 2, so each needs at least
    /// three entries; the X arrays replace these when IsIphoneX is true.
    /// </summary>
    [SerializeField]
    private Image[] m_fxLevelOn;

    [SerializeField]
    private Image[] m_fxLevelOff;

    [SerializeField]
    private Image[] m_fxLevelOnX;

    [SerializeField]
    private Image[] m_fxLevelOffX;

    [Header("Misc")]
    [SerializeField]
    private SelectedLevel m_selectedLevel;

    [SerializeField]
    private CanvasGroup m_canvasGroupRoot;

    [SerializeField]
    private GameObject m_debugButtons;

    /// <summary>
    /// Holds the serialized effect plus the two clones made in Awake. RefreshLevels reparents one
    /// onto each of the first three newly unlocked levels, so a fourth or later unlock gets no
    /// effect.
    /// </summary>
    ParticleSystem[] m_allPingFx;
    /// <summary>
    /// Sorted in place by SortLevels, so its order changes with each animation and must stay in
    /// step with m_animators.
    /// </summary>
    Level[] m_levels;
    /// <summary>
    /// Rebuilt by SortLevels so that entry i is the Animator of m_levels[i]; it stays null until
    /// the first sort.
    /// </summary>
    Animator[] m_animators;

    static LevelSelectController s_instance;

    /// <summary>
    /// Set by OnCloudDataUpdated and cleared by RefreshLevelButtons, so any number of cloud updates
    /// cause one re-initialisation per RefreshLevelButtons call that sees the flag.
    /// </summary>
    bool m_refreshLevelButtons;

    /// <summary>
    /// Awake sets the instance and OnDisable clears it, so after a disable the next access searches
    /// the scene again.
    /// </summary>
    public static LevelSelectController Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = FindObjectOfType<LevelSelectController>();
            }

            return s_instance;
        }
    }

    public RectTransform LevelsRoot
    {
        get
        {
            return m_levelsRoot;
        }
    }

    public RectTransform ThemesRoot
    {
        get
        {
            return m_themesRoot;
        }
    }

    /// <summary>
    /// True from the first line of RefreshLevels until its last line, including all the waits in
    /// between.
    /// </summary>
    public bool RefreshingLevelButtons { get; private set; }

    /// <summary>
    /// True only for exactly 1125 by 2436 pixels in this width/height order.
    /// </summary>
    public static bool IsIphoneX
    {
        get
        {
            return Screen.width == 1125 && Screen.height == 2436;
        }
    }

    /// <summary>
    /// Indicator i is lit when fxLevel &gt; i. For example, fxLevel 2 lights indicators 0 and 1 and
    /// leaves 2 off, 3 or more lights all three, and 0 or less lights none.
    /// </summary>
    public void RefreshFxLevel()
    {
        int fxLevel = Singleton<SaveController>.Instance.CurrentFxLevel;

        for (int i = 0; i < 3; ++i)
        {
            bool on = fxLevel > i;
            Image onImage = IsIphoneX ? m_fxLevelOnX[i] : m_fxLevelOn[i];
            Image offImage = IsIphoneX ? m_fxLevelOffX[i] : m_fxLevelOff[i];
            onImage.enabled = on;
            offImage.enabled = !on;
        }
    }

    public void ToggleEffectsPressed()
    {
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
        // No bound is applied here; RefreshFxLevel then shows whatever value the property returns.
        Singleton<SaveController>.Instance.CurrentFxLevel += 1;
        RefreshFxLevel();
    }

    /// <summary>
    /// Scene cells whose Position has no level in the pack get a null LevelResource and are treated
    /// as empty cells elsewhere. With fromEditor, data is assigned but no refresh animation starts.
    /// </summary>
    public void LoadLevelPack(LevelPack levelPack, LoadLevelSource source, bool fromEditor = false)
    {
        Debug.Assert(levelPack != null);

        // Refetches the cells when Awake has not filled the array yet or found none.
        if (m_levels == null || m_levels.Length == 0)
        {
            m_levels = FindObjectsOfType<Level>();
        }

        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            LevelPack.Level packLevel = levelPack.FindLevel(level.Position);
            level.LevelResource = packLevel != null ? packLevel.LevelData : null;
        }

        if (!fromEditor)
        {
            StartCoroutine(RefreshLevels(source));
        }
    }

    /// <summary>
    /// Marks the cell holding levelData as selected and plays its selection effect, then LoadLevel
    /// hides the grid before the level is loaded.
    /// </summary>
    public void Load(LevelData levelData)
    {
        Level level = FindLevel(levelData);
        m_selectedLevel.Set(level);
        m_selectedLevel.PlaySelectedFx();

        StartCoroutine(LoadLevel(levelData));
    }

    public void ResetSaveData()
    {
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
        StartCoroutine(ResetSaveDataImp());
    }

    public void UnlockAll()
    {
        StartCoroutine(UnlockAllImp());
    }

    public void AddStars(int numStars)
    {
        AddStars(numStars, false);
    }

    /// <summary>
    /// Reads the stored total, adds numStars and writes it back through SetStars; a negative count
    /// lowers the total.
    /// </summary>
    public void AddStars(int numStars, bool animate)
    {
        SaveController sc = Singleton<SaveController>.Instance;
        int stars = sc.GetInt(SaveController.Keys.TotalStars);
        stars += numStars;
        sc.SetStars(stars, animate);
    }

    /// <summary>
    /// The flag is cleared before InitLevelButtons, so one cloud update leads to only one
    /// re-initialisation.
    /// </summary>
    public void RefreshLevelButtons()
    {
        if(!m_refreshLevelButtons)
        {
            return;
        }

        m_refreshLevelButtons = false;
		InitLevelButtons();
    }

    public void OpenURL(string url)
    {
        Application.OpenURL(url);
    }

    /// <summary>
    /// Linear search by reference over the current m_levels order. A null argument matches the
    /// first cell with no level data, if there is one.
    /// </summary>
    public Level FindLevel(LevelData levelData)
    {
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            if (level.LevelResource == levelData)
            {
                return level;
            }
        }

        return null;
    }

    /// <summary>
    /// Blocks input and starts the reset broadcast and theme override, both with 0.5 seconds. It
    /// then fades the canvas to zero over the same 0.5 seconds and only resets the save data once
    /// the fade ends. After one more second it loads the splash screen.
    /// </summary>
    IEnumerator ResetSaveDataImp()
    {
        m_canvasGroupRoot.interactable = false;
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.ResetSaveData, 0.5f);
        Singleton<PackManager>.Instance.SetOverrideWithDefaultTheme(true, 0.5f);

        ITween<float> tween = m_canvasGroupRoot.ZKalphaTo(0, 0.5f).setEaseType(EaseType.Linear);
        tween.start();
        while(tween.isRunning())
        {
            yield return null;
        }

        Singleton<SaveController>.Instance.ResetSaveData();

        yield return new WaitForSeconds(1);

        Singleton<GameStateManager>.Instance.LoadSplash();
    }

    /// <summary>
    /// Unlocks and re-inits each cell that has data, one every m_unlockDisplayTime seconds, in
    /// whatever order the last SortLevels left m_levels.
    /// </summary>
    IEnumerator UnlockAllImp()
    {
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            if (level.LevelResource)
            {
                level.Unlock();
                level.Init();
                yield return new WaitForSeconds(m_unlockDisplayTime);
            }
        }
    }

    /// <summary>
    /// Cells start at zero scale and the canvas at zero alpha, so nothing shows until an intro
    /// runs; the rest of the setup waits for OnSystemInitialised.
    /// </summary>
    void Awake()
    {
        m_debugButtons.SetActive(true);
        s_instance = this;

        m_levels = FindObjectsOfType<Level>();

        for(int i = 0; i < m_levels.Length; ++i)
        {
            m_levels[i].transform.localScale = Vector3.zero;
        }

		m_allPingFx = new ParticleSystem[3];
		m_allPingFx[0] = m_pingFx;
        GameObject pingFxObject = Instantiate(m_pingFx.gameObject);
		m_allPingFx[1] = pingFxObject.GetComponent<ParticleSystem>();
		pingFxObject = Instantiate(m_pingFx.gameObject);
		m_allPingFx[2] = pingFxObject.GetComponent<ParticleSystem>();

        m_canvasGroupRoot.alpha = 0;

        // Registration for cloud updates and the first fx display are deferred until Boot reports
        // that the systems are ready.
        Boot.Instance.AddSystemInitialisedCallback(OnSystemInitialised);
    }

    /// <summary>
    /// The CloudDataUpdated callback registered here is removed in OnDisable. MainMenuLoaded is
    /// sent from a coroutine run by CoroutineManager rather than by this object.
    /// </summary>
    void OnSystemInitialised()
    {
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.CloudDataUpdated, OnCloudDataUpdated);

        RefreshFxLevel();
        Singleton<CoroutineManager>.Instance.StartCoroutine(BroadcastMainMenuLoaded());
    }
	
    /// <summary>
    /// Waits one frame, so MainMenuLoaded goes out on the frame after OnSystemInitialised.
    /// </summary>
    IEnumerator BroadcastMainMenuLoaded()
    {
        yield return null;
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.MainMenuLoaded, null);
    }

    void OnCloudDataUpdated(object userdata)
    {
        m_refreshLevelButtons = true;
    }

    /// <summary>
    /// The null check skips deregistration when no EventManager instance is returned.
    /// </summary>
    void OnDisable()
    {
        s_instance = null;

        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.CloudDataUpdated, OnCloudDataUpdated);
        }
    }

    /// <summary>
    /// Orders cells by the Length of their offset from (8,8), larger first. For example, (1,1) has
    /// offset (7,7) and sorts before (7,7), whose offset is (1,1).
    /// </summary>
    int LevelComparer(Level a, Level b)
    {
        Vector2I aToCenter = new Vector2I(8, 8) - a.Position;
        Vector2I bToCenter = new Vector2I(8, 8) - b.Position;

        return aToCenter.Length > bToCenter.Length ? -1 : 1;
    }

    IEnumerator RefreshLevels(LoadLevelSource source)
    {
        RefreshingLevelButtons = true;

        // For the two pack-select sources, waits 0.5 seconds and presses the matching back button
        // before the grid changes.
        if(source != LoadLevelSource.None && source != LoadLevelSource.ForcePackComplete)
        {
            yield return new WaitForSeconds(0.5f);

            if (source == LoadLevelSource.LevelPackSelect)
            {
                m_levelPacksBackButton.Click();
            }
            else
            {
                m_themePacksBackButton.Click();
            }
        }

        m_canvasGroupRoot.interactable = false;

        // Sorting here builds m_animators in the same order as m_levels before HideLevels and the
        // intro use them.
        SortLevels(LevelComparer);

        if (source != LoadLevelSource.None)
        {
            yield return StartCoroutine(HideLevels(source));
        }

        for(int levelIndex = 0; levelIndex < m_levels.Length; ++levelIndex)
        {
			m_levels[levelIndex].Reset();
        }

        // Without a hide step, the canvas fades from 0 to 1 over m_introOutroTime plus the Outro
        // clip length of the first animator.
        if (source == LoadLevelSource.None)
        {
            Animator a = m_animators[0];
            float introTime = m_introOutroTime + a.GetClipLength("Outro");
            m_canvasGroupRoot.ZKalphaTo(1, introTime).setFrom(0).start();
        }

        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.AnimateColours, m_introOutroTime);

        if (m_introAudioClip)
		    m_audio.PlayOneShot(m_introAudioClip);

		SaveController saveController = Singleton<SaveController>.Instance;

		// Read and cleared, so the pack-complete check below runs only once for a given
		// completion.
		LevelData lastCompletedLevel = saveController.LastCompletedLevel;
		saveController.LastCompletedLevel = null;

		List<Level> pendingUnlock = new List<Level>(3);
		Pack packToSave = null;

		// InitLevelButtons skips new unlocks, so those cells stay uninitialised until the ping
		// loop below shows them.
		int numUnlocked = InitLevelButtons();

        // Gathers the new unlocks and clears their flag. Only the pack of the last one found is
        // kept, so one SavePackData call covers them all.
        for (int levelIndex = 0; levelIndex < m_levels.Length; ++levelIndex)
        {
            Level level = m_levels[levelIndex];

            LevelData levelData = level.LevelResource;
            if (levelData == null)
            {
                continue;
            }

            if (!levelData.IsNewUnlock)
            {
                continue;
            }

            pendingUnlock.Add(level);

            levelData.ClearNewUnlock(false);
            packToSave = levelData.Pack;
        }

        if (packToSave != null)
        {
            saveController.SavePackData(packToSave);
        }

        Singleton<SaveController>.Instance.Synchronise();

        Debug.Assert(m_introAnimType != AnimationType.None);
        // The intro must finish before a level is selected and the pings start.
        yield return StartCoroutine(PlayAnims(m_introAnimType, "Intro", null, m_animators, null));

        LevelData lastLevelPlayed = null;

        // With one or no unlocked level, LastLevel is ignored and the (1,1) fallback below is
        // used.
        if(numUnlocked > 1)
        {
            lastLevelPlayed = Singleton<GameStateManager>.Instance.LastLevel;
        }

        // if there was no last level played, default to 1,1
        if (lastLevelPlayed == null)
        {
            Level level = GetLevel(new Vector2I(1, 1));
            Debug.Assert(level);
            lastLevelPlayed = level.LevelResource;
        }

        // Stores "PackName|levelName", or "none|levelName" when the level has no pack.
        if (lastLevelPlayed != null)
        {
            packToSave = lastLevelPlayed.Pack;
            string packLevelStr = packToSave == null ? "none": packToSave.Name;
            string levelStr = lastLevelPlayed.name;
            string totalStr = string.Format("{0}|{1}", packLevelStr, levelStr);
            saveController.SetString(SaveController.Keys.LastLevelPlayed, totalStr);
        }

        // When the last level played is not on this grid, such as one from another pack, selection
        // falls back to the (1,1) cell.
        Level lastPlayedLevel = FindLevel(lastLevelPlayed);
        if (lastPlayedLevel == null)
        {
            Level level = GetLevel(new Vector2I(1, 1));
            Debug.Assert(level);
            lastLevelPlayed = level.LevelResource;
            lastPlayedLevel = FindLevel(lastLevelPlayed);
        }

        m_selectedLevel.Set(lastPlayedLevel);

        yield return new WaitForSeconds(m_newUnlockDisplayDelayTime);

        if (m_newLevelUnlockedClip && pendingUnlock.Count > 0)
            m_audio.PlayOneShot(m_newLevelUnlockedClip);

        // Cells are initialised only now, so newly unlocked levels appear after the delay, each of
        // the first three with a ping.
        for (int levelIndex = 0; levelIndex < pendingUnlock.Count; ++levelIndex)
        {
            Level level = pendingUnlock[levelIndex];
            level.Init();

            if (levelIndex < m_allPingFx.Length)
            {
                ParticleSystem pingFx = m_allPingFx[levelIndex];
                pingFx.transform.parent = level.transform;
                pingFx.transform.localPosition = Vector3.zero;
                pingFx.Play();
            }
        }

        // A CompleteCount of 1 means the level just finished was completed for the first time.
        int levelsComplete = lastCompletedLevel != null ? lastCompletedLevel.CompleteCount : 0;

        int countComplete = 0;

        for (int levelIndex = 0; levelIndex < m_levels.Length; ++levelIndex)
        {
            Level level = m_levels[levelIndex];
            // A cell with no level of this pack counts as complete.
            if (level.IsComplete || !level.LevelResource)
            {
                ++countComplete;
            }
        }

        // The reward needs a first-time completion and every cell complete or empty, as counted
        // above; ForcePackComplete bypasses both tests.
        if ((lastCompletedLevel && levelsComplete == 1) || source == LoadLevelSource.ForcePackComplete)
        {
            if (countComplete == m_levels.Length || source == LoadLevelSource.ForcePackComplete)
            {
                Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.PackComplete, null);

                int numStars = 0;

                ProgressController progressController = Singleton<ProgressController>.Instance;
                bool waiting = false;

                // Stars are awarded one at a time. The callback clears 'waiting', and the inner
                // loop yields until it does, so no new ping starts before the previous one has
                // finished. The test runs before each wait, so the last ping starts as the count
                // reaches m_packCompleteBonusStars - 1; with the default of 5, five stars are added.
                while (numStars < m_packCompleteBonusStars - 1)
                {
                    while (waiting)
                    {
                        yield return null;
                    }

                    // numStars is shared with the callback, so each ping uses the count before its
                    // increment. The first callback calls Ping(0) without a camera shake, and
                    // later ones shake.
                    progressController.PlayPingStar(() =>
                    {
                        AddStars(1, true);
                        Singleton<ProgressController>.Instance.Ping(numStars);

                        if (numStars > 0)
                        {
                            CameraShakeController.Instance.Play(CameraShakeController.Intensity.Low);
                        }

                        ++numStars;
                        waiting = false;
                    });

                    waiting = true;
                }

				// Forced completion skips analytics; lastCompletedLevel may be null on that path.
				if(source != LoadLevelSource.ForcePackComplete)
				{
					Dictionary<string, object> parameters = new Dictionary<string, object>
					{
						{"pack", lastCompletedLevel.Pack.Name}
					};

					Singleton<AnalyticsManager>.Instance.LogEvent("packComplete", parameters);
            	}
            }
        }

        // Restores input only after the stars have been awarded and all the above waits have
        // ended.
        m_canvasGroupRoot.interactable = true;
        RefreshingLevelButtons = false;
    }

	/// <summary>
	/// Returns the first cell at the position that has level data. An empty cell yields null, which
	/// trips the asserts in RefreshLevels.
	/// </summary>
	Level GetLevel(Vector2I position)
	{
        for (int levelIndex = 0; levelIndex < m_levels.Length; ++levelIndex)
        {
            Level l = m_levels[levelIndex];
            if (l.Position.Equals(position) && l.LevelResource)
            {
                return l;
            }
        }

        return null;
	}

    /// <summary>
    /// Identity indices 0 to n-1, so DoPlay walks the cells in m_levels' current sorted order.
    /// </summary>
    List<int> MakeIndices()
    {
        List<int> indices = new List<int>(m_levels.Length);
        for (int i = 0; i < m_levels.Length; ++i)
        {
            indices.Add(i);
        }

        return indices;
    }

    /// <summary>
    /// Leaves m_levels and m_animators unsorted and shuffles only the index list, so the two arrays
    /// stay paired.
    /// </summary>
    protected override IEnumerator PlayRandom(string anim)
    {
        List<int> indices = MakeIndices();

        // Shuffles by ordering on a random key drawn once for each index.
        indices = indices.OrderBy(index => UnityEngine.Random.value).ToList();

		yield return StartCoroutine(DoPlay(indices, anim));
    }

    /// <summary>
    /// Sorts in place, then rebuilds m_animators so each index pairs a cell with its own Animator.
    /// </summary>
    void SortLevels(Comparison<Level> comparer)
    {
        Array.Sort(m_levels, comparer);

        m_animators = new Animator[m_levels.Length];
        for(int i = 0; i < m_levels.Length; ++i)
        {
            m_animators[i] = m_levels[i].GetComponent<Animator>();
        }
    }

    /// <summary>
    /// Larger 8 - x comes first, which gives ascending x; for example, x = 2 (offset 6) precedes x
    /// = 10 (offset -2).
    /// </summary>
    int LevelHorizontalComparer(Level a, Level b)
    {
        Vector2I aToCenter = new Vector2I(8, 8) - a.Position;
        Vector2I bToCenter = new Vector2I(8, 8) - b.Position;

        return aToCenter.x > bToCenter.x ? -1 : 1;
    }

    /// <summary>
    /// leftToRight keeps ascending x, and false negates the comparison for descending x.
    /// </summary>
    protected override IEnumerator PlaySweepHorizontal(bool leftToRight, string anim)
    {
        SortLevels((Level a, Level b) =>
        {
            int r = LevelHorizontalComparer(a, b);

            if(!leftToRight)
            {
                return -r;
            }
            else
            {
                return r;
            }

        });

        List<int> levels = MakeIndices();

		yield return StartCoroutine(DoPlay(levels, anim));
    }

    /// <summary>
    /// Larger 8 - y comes first, which gives ascending y.
    /// </summary>
    int LevelVerticalComparer(Level a, Level b)
    {
        Vector2I aToCenter = new Vector2I(8, 8) - a.Position;
        Vector2I bToCenter = new Vector2I(8, 8) - b.Position;

        return aToCenter.y > bToCenter.y ? -1 : 1;
    }

    /// <summary>
    /// Here the sign is reversed compared with the horizontal sweep: topToBottom gives descending
    /// y, and false gives ascending y.
    /// </summary>
    protected override IEnumerator PlaySweepVertical(bool topToBottom, string anim)
    {
        SortLevels((Level a, Level b) =>
        {
            int r = LevelVerticalComparer(a, b);

            if (!topToBottom)
            {
                return r;
            }
            else
            {
                return -r;
            }

        });

        List<int> levels = MakeIndices();

		yield return StartCoroutine(DoPlay(levels, anim));
    }

    /// <summary>
    /// Reuses the (8,8) distance order, with leftRight keeping farthest first and false reversing
    /// it.
    /// </summary>
    protected override IEnumerator PlaySweepDiagonal(bool leftRight, string anim)
    {
        SortLevels((Level a, Level b) =>
        {
            int r = LevelComparer(a, b);

            if (!leftRight)
            {
                return -r;
            }
            else
            {
                return r;
            }
        });

        List<int> levels = MakeIndices();

		yield return StartCoroutine(DoPlay(levels, anim));
    }

    /// <summary>
    /// Euclidean distance from (4.5,4.5), farthest first, so the sweep moves inward. For example,
    /// (0,0) at about 6.36 precedes (4,4) at about 0.71.
    /// </summary>
    int LevelRadialComparer(Level a, Level b)
    {
        Vector2 center = new Vector2(4.5f, 4.5f);

        Vector2 av = center - new Vector2(a.Position.x, a.Position.y);
        Vector2 bv = center - new Vector2(b.Position.x, b.Position.y);

        return av.magnitude > bv.magnitude ? -1 : 1;
    }

    protected override IEnumerator PlayRadial(string anim, List<Vector2I> positions = null)
    {
        SortLevels(LevelRadialComparer);

        List<int> levels = MakeIndices();

		yield return StartCoroutine(DoPlay(levels, anim));
    }
      
    /// <summary>
    /// Plays the same inward radial order as PlayRadial.
    /// </summary>
    protected override IEnumerator PlayPinWipe(string anim, List<Vector2I> positions = null)
    {
        yield return StartCoroutine(PlayRadial(anim));
    }

    /// <summary>
    /// Every index gets the same m_introOutroTime, and m_animators must already be in the order of
    /// m_levels.
    /// </summary>
    IEnumerator DoPlay(List<int> indices, string anim)
	{
        yield return StartCoroutine(PlayIndices(indices, anim, m_introOutroTime, null, null, null, m_animators, null));
	}

    /// <summary>
    /// With source None the canvas fades out over m_introOutroTime plus the Outro length and the
    /// selection is hidden with true. Otherwise the canvas stays visible and the selection is
    /// hidden with false. The outro is skipped when m_outroAnimType is None.
    /// </summary>
    IEnumerator HideLevels(LoadLevelSource source = LoadLevelSource.None)
    {
        m_canvasGroupRoot.interactable = false;
        
        if (source == LoadLevelSource.None)
        {
            Animator a = m_animators[0];
            float outroTime = m_introOutroTime + a.GetClipLength("Outro");
            m_canvasGroupRoot.ZKalphaTo(0, outroTime).start();
            m_selectedLevel.Hide(true);
        }
        else
        {
            m_selectedLevel.Hide(false);
        }

        if(m_outroAudioClip)
            m_audio.PlayOneShot(m_outroAudioClip);

        if (m_outroAnimType != AnimationType.None)
        {
            yield return StartCoroutine(PlayAnims(m_outroAnimType, "Outro", null, m_animators));
		}
    }

    /// <summary>
    /// The hide coroutine completes before GameStateManager loads the level.
    /// </summary>
    IEnumerator LoadLevel(LevelData levelData)
    {
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.PreLoadLevel, null);

        yield return StartCoroutine(HideLevels());
        Singleton<GameStateManager>.Instance.LoadLevel(levelData);
    }

    /// <summary>
    /// Counts and inits only cells that have data, are unlocked and are not new unlocks; new
    /// unlocks are left for the ping loop in RefreshLevels.
    /// </summary>
    int InitLevelButtons()
    {
        int numUnlocked = 0;
        
        for (int levelIndex = 0; levelIndex < m_levels.Length; ++levelIndex)
        {
            Level level = m_levels[levelIndex];

            if (level.LevelResource == null)
            {
                continue;
            }

            if (!level.IsUnlocked || level.LevelResource.IsNewUnlock)
            {
                continue;
            }

            level.Init();

            ++numUnlocked;
        }
        
        return numUnlocked;
    }
}
