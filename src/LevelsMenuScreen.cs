using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Prime31.ZestKit;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Level-select grid for the selected pack. It animates newly unlocked levels in and awards bonus
/// stars on the first completion of a pack. Pack arrows swap the pack in place without leaving the
/// screen.
/// </summary>
public class LevelsMenuScreen : MenuScreen
{
    [Header("Misc")]
    [SerializeField] private float m_newUnlockDisplayDelayTime = 0.1f;

    [Header("Audio")]
    [SerializeField] private AudioClip m_newLevelUnlockedClip;
    [SerializeField] private AudioClip m_levelSelectedAudioClip;
    [SerializeField] private SelectedLevel m_selectedLevel;

    [Header("Effects")]
    [SerializeField] private ParticleSystem m_pingFx;
    [SerializeField] private int m_packCompleteBonusStars = 5;
    
    [Header("UI")]
    [SerializeField] private PackNavButton m_left;
    [SerializeField] private PackNavButton m_right;

    private Level[] m_levels;
    private ParticleSystem[] m_allPingFx;
    private GameObject m_lastSelection;
    private GameObject m_prevSelection;
    private bool m_isAnimating;

    public GameObject PrevSelection { get { return m_prevSelection; } }


    /// <summary>
    /// Set in Awake, so the navigation overrides on the back and pack buttons only work once this
    /// screen has woken.
    /// </summary>
    public static LevelsMenuScreen Instance { get; private set; }

    public override bool AnimateIn { get { return false; } }
    public PackNavButton LeftPackButton { get { return m_left; } }
    public PackNavButton RightPackButton { get { return m_right; } }

    //---------------------------------------------------------------------------------------------

    public override void Init(Canvas parentCanvas)
    {
        base.Init(parentCanvas);
        m_levels = GetComponentsInChildren<Level>(true);
        m_left.Init(this);
        m_right.Init(this);
    }

    //---------------------------------------------------------------------------------------------

    public override void OnStartAnimateOut()
    {
        base.OnStartAnimateOut();
        m_selectedLevel.Hide(fadeOut: true);
        HidePackSelectButtons();
    }

    //---------------------------------------------------------------------------------------------

    public override void OnStartAnimateIn()
    {
        base.OnStartAnimateIn();

        LevelPack levelPack = PackManager.Instance.SelectedLevelPack;

        m_right.gameObject.SetActive(false);
        m_left.gameObject.SetActive(false);

        LoadLevelPack(levelPack, true);
    }

    //---------------------------------------------------------------------------------------------

    public void Load(LevelData levelData)
    {
        Level level = FindLevel(levelData);
        m_selectedLevel.Set(level);
        m_selectedLevel.PlaySelectedFx();

        Singleton<CoroutineManager>.Instance.StartCoroutine(LoadLevel(levelData));
    }

    /// <summary> Finds level buttons containing the correct tile data for the position on the board
    public Level GetLevel(Vector2I position)
    {
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            if (level.Position.Equals(position) && level.LevelResource)
            {
                return level;
            }
        }

        return null;
    }

    //---------------------------------------------------------------------------------------------

    /// <summary> Update the selected level
    public void SelectLevel(Level level)
    {
        m_selectedLevel.Set(level);
    }

    //---------------------------------------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();
        Instance = this;
        
        // Create duplicates of the via effect for anything but the first item.
        // The "New Level Unlocked" effect should show on three Levels: the first, second and third new Level after finishing a pack.
        // Or, simply the first Level if the pack was already complete.
        m_allPingFx = new ParticleSystem[3];
        m_allPingFx[0] = m_pingFx;

        var clone = Instantiate(m_pingFx.gameObject);
        clone.MoveToSameScene(gameObject);
        m_allPingFx[1] = clone.GetComponent<ParticleSystem>();

        clone = Instantiate(m_pingFx.gameObject);
        clone.MoveToSameScene(gameObject);
        m_allPingFx[2] = clone.GetComponent<ParticleSystem>();

        m_left.onClick.AddListener(OnLeftClick);
        m_right.onClick.AddListener(OnRightClick);
    }

    //---------------------------------------------------------------------------------------------

    private IEnumerator LoadLevel(LevelData levelData)
    {
        /// Called before a level is loaded. (Before all of the game objects are created)
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.PreLoadLevel);

        HidePackSelectButtons();
        Sequencer.Instance.Pause();
        SoundPlayer.Instance.Pause();
        // Waits for the menu change to finish before loading, so the level scene replaces a
        // settled menu.
        yield return Singleton<CoroutineManager>.Instance.StartCoroutine(HideLevels(true));
        GameStateManager.Instance.LoadLevel(levelData, "Levels");
    }

    //---------------------------------------------------------------------------------------------

    private void LoadLevelPack(LevelPack levelPack, bool init = false)
    {
        Debug.Assert(levelPack != null);

        // Configure level buttons for the pack.
        for (int i = 0; i < m_levels.Length; i++)
        {
            Level level = m_levels[i];
            LevelPack.Level packLevel = levelPack.FindLevel(level.Position);
            level.LevelResource = packLevel != null ? packLevel.LevelData : null;
        }

        Singleton<CoroutineManager>.Instance.StartCoroutine(RefreshLevels(init));
    }

    //---------------------------------------------------------------------------------------------

    private IEnumerator RefreshLevels(bool init)
    {
        m_isAnimating = true;
        MenuManager.Instance.SetMenusEnabled(enabled:false); // Disable clicks while we're animating.

        AnimatePackSelectButtons(false);

        if (!init)
        {
            yield return Singleton<CoroutineManager>.Instance.StartCoroutine(HideLevels());
        }

        AnimatePackSelectButtons(true);

        // Hide all the Level buttons
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            level.Reset();
        }

        // The last completed level will be non-null if the player has just completed a level.
        SaveController saveController = Singleton<SaveController>.Instance;
        LevelData lastCompletedLevel = saveController.LastCompletedLevel;
        // Cleared as soon as it is read, so the pack-complete check fires on only one refresh
        // after a level is finished.
        saveController.LastCompletedLevel = null;

        List<Level> pendingUnlock = new List<Level>(3);
        Pack updatedPack = null;

        // NOTE: InitLevelButtons must show all *unlocked* levels, except levels flagged as "New Unlock".
        // We need to wait until the unlock anim is ready (delayed) to pop the level graphics in, but we still need to
        // see the base level graphics (like when an error is shown), hence the two-pass initialisation.
        int numUnlocked = InitLevelButtons();

        // Now flag up levels that need to animate in.
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];
            LevelData levelData = level.LevelResource;
            if (levelData != null && levelData.IsNewUnlock)
            {
                pendingUnlock.Add(level);
                // The new-unlock flag is cleared here so the animation plays only once. Because it
                // is cleared, the pack's save data must be written back below.
                levelData.ClearNewUnlock(false);
                updatedPack = levelData.Pack;
            }
        }

        // Update pack save data
        if (updatedPack != null)
        {
            saveController.SavePackData(updatedPack);
        }

        yield return MenuManager.Instance.ShowBgElements();

        LevelData selectedLevel = null;
        
        // Display the last level played if it's not the tutorial level
        if (numUnlocked > 1)
        {
            selectedLevel = GameStateManager.Instance.LastLevel;
        }

        // If no last level played, default to the first level
        if (selectedLevel == null || selectedLevel.Pack != PackManager.Instance.SelectedLevelPack)
        {
            Level level = GetLevel(new Vector2I(1, 1));
            Debug.Assert(level);
            selectedLevel = level.LevelResource;
        }

        // Save the last level played
        if (selectedLevel != null)
        {
            Pack pack = selectedLevel.Pack;
            string packName = pack == null ? "none" : pack.Name;
            string levelName = selectedLevel.name;
            string lastLevelPlayed = string.Format("{0}|{1}", packName, levelName);
            saveController.SetString(SaveController.Keys.LastLevelPlayed, lastLevelPlayed);
        }

        Level lastLevel = FindLevel(selectedLevel);
        // If the chosen level is missing or locked, the first grid child is used instead.
        if (lastLevel == null || !lastLevel.IsUnlocked)
        {
            lastLevel = m_levels[0];
        }

        // Show the selected level with its flashing arrows indicator and select it in the EventSystem (so keyboard navigation works)
        m_selectedLevel.Set(lastLevel, force: true);
        m_selectedLevel.PlaySelectedFx();
        var eventSystem = EventSystem.current;
        eventSystem.SetSelectedGameObject(lastLevel.gameObject);
        // Also set as the first selection so controller navigation starts on this level.
        eventSystem.firstSelectedGameObject = lastLevel.gameObject;

        // More responsive UI if there's a slight delay before new unlocked levels self-declare themselves.
        yield return new WaitForSeconds(m_newUnlockDisplayDelayTime);

        // Play the new level unlocked sound
        if (m_newLevelUnlockedClip && pendingUnlock.Count > 0)
        {
            SoundPlayer.Instance.PlayUIAudio(m_newLevelUnlockedClip);
        }

        // Animate the new level in
        for (int i = 0; i < pendingUnlock.Count; ++i)
        {
            lastLevel = pendingUnlock[i];
            lastLevel.Init();

            // Only the first three pending unlocks get an effect. Each effect is reparented under
            // its level and centred on it.
            if (i < m_allPingFx.Length)
            {
                // Wiggle Fx!!!
                ParticleSystem ps = m_allPingFx[i];
                ps.transform.parent = lastLevel.transform;
                ps.transform.localPosition = Vector3.zero;
                ps.Play();
            }
        }

        int lastLevelCompletes = lastCompletedLevel != null ? lastCompletedLevel.CompleteCount : 0;
        int numCompletes = 0;
        for (int i = 0; i < m_levels.Length; ++i)
        {
            // A cell with no level of this pack counts as complete.
            if (m_levels[i].IsComplete || !m_levels[i].LevelResource)
            {
                ++numCompletes;
            }
        }

        // Fires only when the level just finished was completed for the first time and every grid
        // cell is complete. Replaying a level cannot award the bonus again.
        if (lastCompletedLevel && lastLevelCompletes == 1 && numCompletes == m_levels.Length)
        {
            Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.PackComplete);

            // First completion of the last level means the pack has been completed.
            // Add bonus stars to give the player a reward.
            
            // Play a bunch of special VFX A go-go!
            int numStars = 0;
            ProgressController progressController = Singleton<ProgressController>.Instance;
            bool waiting = false;
            // Plays one star ping at a time, waiting for each callback before starting the next.
            // The test runs before each wait, so the last ping starts as the count reaches
            // m_packCompleteBonusStars - 1: the default of 5 gives 5 stars.
            while (numStars < m_packCompleteBonusStars - 1)
            {
                while (waiting)
                {
                    yield return null;
                }

                progressController.PlayPingStar(() =>
                    {
                        AddStars(numStars: 1, animate: true);
                        Singleton<ProgressController>.Instance.Ping(numStars);

                        // The first star plays no camera shake; later stars shake at low
                        // intensity.
                        if (numStars > 0)
                        {
                            CameraShakeController.Instance.Play(CameraShakeController.Intensity.Low);
                        }
                        ++numStars;
                        waiting = false;
                    });
                waiting = true;
            }

            if (lastCompletedLevel != null)
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    { "pack", lastCompletedLevel.Pack.Name }
                };

                Singleton<AnalyticsManager>.Instance.LogEvent("packComplete", parameters);
            }
        }

        m_isAnimating = false;
        MenuManager.Instance.SetMenusEnabled(enabled:true);
    }

    //---------------------------------------------------------------------------------------------

    /// <returns> the total number of unlocked levels</returns>
    private int InitLevelButtons()
    {
        int numUnlocked = 0;
        for (int i = 0; i < m_levels.Length; ++i)
        {
            Level level = m_levels[i];

            // Determine starting state of all the levels on the grid
            if (level.LevelResource != null && level.IsUnlocked && !level.LevelResource.IsNewUnlock)
            {
                ++numUnlocked;
                level.Init();
            }
        }
        return numUnlocked;
    }

    //---------------------------------------------------------------------------------------------

    private IEnumerator HideLevels(bool loadingLevel = false)
    {
        /// Hide the current highlighted level
        m_selectedLevel.Hide(fadeOut: true);

        MenuManager menuManager = MenuManager.Instance;
        
        if (loadingLevel)
        {
            // Replace the MenuBg
            menuManager.ChangeMenu("");
            while (menuManager.IsAnimating)
            {
                yield return null;
            }
        }
        else
        {
            yield return menuManager.HideBgElements();
        }
    }

    //---------------------------------------------------------------------------------------------

    private Level FindLevel(LevelData levelData)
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

    //---------------------------------------------------------------------------------------------

    private void AddStars(int numStars, bool animate)
    {
        SaveController sc = Singleton<SaveController>.Instance;
        int totalStars = sc.GetInt(SaveController.Keys.TotalStars);
        totalStars += numStars;
        sc.SetStars(totalStars, animate);
    }

    //---------------------------------------------------------------------------------------------

    protected override void Update()
    {
        if (!Boot.Instance.Initialised)
        {
            return;
        }

        base.Update();

        // Selection handling is skipped while anything is animating, so selection changes made by
        // code during a refresh are not treated as input.
        if (MenuManager.Instance.IsAnimating || m_isAnimating)
        {
            return;
        }

        var eventSystem = EventSystem.current;
        GameObject go = eventSystem.currentSelectedGameObject;

        if (go != m_lastSelection)
        {
            if (go)
            {
                Level level = go.GetComponent<Level>();
                if (level != null)
                {
                    // Selecting a locked level is refused by putting the previous selection back,
                    // so locked cells can't hold focus.
                    if (level.IsUnlocked)
                    {
                        if (m_levelSelectedAudioClip)
                        {
                            SoundPlayer.Instance.PlayUIAudio(m_levelSelectedAudioClip);
                        }
                        m_selectedLevel.Set(level);
                    }
                    else
                    {
                        // Leave selection unchanged
                        eventSystem.SetSelectedGameObject(m_lastSelection);
                        go = m_lastSelection;
                    }
                }
            }

            m_prevSelection = m_lastSelection;
            m_lastSelection = go;

            // Moving focus to a non-level object, such as a pack arrow, hides the level highlight.
            if (m_lastSelection != null && m_lastSelection.GetComponent<Level>() == null)
            {
                /// When a Level button is deselected, hide the spotlight
                m_selectedLevel.Hide(fadeOut: true);
            }
        }
    }

    //---------------------------------------------------------------------------------------------

    private void HidePackSelectButtons()
    {
        // Hides the previous level pack button (if active)
        if (m_left.gameObject.activeSelf)
        {
            m_left.Hide();
        }

        // Hides the next level pack (if active)
        if (m_right.gameObject.activeSelf)
        {
            m_right.Hide();
        }
    }

    //---------------------------------------------------------------------------------------------

    private void AnimatePackSelectButtons(bool show)
    {
        PackManager packManager = PackManager.Instance;
        bool completeTutorials = packManager.AreTutorialsComplete;

        // Pack arrows are offered only once the tutorials are complete.
        bool hasPrevLevelPack = packManager.HasPrevLevelPack() && completeTutorials;
        bool hasNextLevelPack = packManager.HasNextLevelPack() && completeTutorials;

        // Show only adds arrows and hide only removes arrows that have no target pack, so a pack
        // change keeps arrows that are still valid in place.
        if (show && hasPrevLevelPack && !m_left.gameObject.activeSelf)
        {
            m_left.Show();
        }
        else if (!show && !hasPrevLevelPack && m_left.gameObject.activeSelf)
        {
            m_left.Hide();
        }

        if (show && hasNextLevelPack && !m_right.gameObject.activeSelf)
        {
            m_right.Show();
        }
        else if (!show && !hasNextLevelPack && m_right.gameObject.activeSelf)
        {
            m_right.Hide();
        }
    }

    //---------------------------------------------------------------------------------------------

    private void OnLeftClick()
    {
        EventSystem.current.SetSelectedGameObject(null);
        PackManager packManager = PackManager.Instance;
        // false steps to the previous pack and true, in OnRightClick, to the next. Selection is
        // cleared first so no stale level stays focused while the grid reloads.
        var nextLevelPack = packManager.GetNextLevelPack(packManager.SelectedLevelPack, false);
        Debug.Assert(nextLevelPack != null);
        packManager.SelectPack(nextLevelPack, bPlayAudio:false);
        LoadLevelPack(nextLevelPack);
    }

    //---------------------------------------------------------------------------------------------

    private void OnRightClick()
    {
        EventSystem.current.SetSelectedGameObject(null);
        PackManager packManager = PackManager.Instance;
        var nextLevelPack = packManager.GetNextLevelPack(packManager.SelectedLevelPack, true);
        Debug.Assert(nextLevelPack != null);
        packManager.SelectPack(nextLevelPack, bPlayAudio: false);
        LoadLevelPack(nextLevelPack);
    }

    //---------------------------------------------------------------------------------------------

    protected override void CheckBackButton()
    {
        // Can't go back while we are animating
        if (m_isAnimating)
        {
            return;
        }

        base.CheckBackButton();
    }
}
