using System.Collections;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Owns the level and theme packs: it builds them from the game data, gives every pack level its
/// pack, loads each pack's saved progress, keeps the selected level pack and theme (saved by name)
/// and the colour set in use, and unlocks the next levels when a level is completed.
/// </summary>
public class PackManager : Singleton<PackManager>
{
    private const string PacksPath = "Packs/";
    private const string ColourSetsPath = "ColourSets/";

    /// <summary>
    /// Level packs in the order the pack arrows step through them; the first is the default.
    /// Names of the pack data under Resources/Packs.
    /// </summary>
    [SerializeField] private string[] m_levelPackResources = new string[] { "Starter", "Advanced" };

    /// <summary>
    /// Theme packs; the first is the default theme. Each has its pack data under Resources/Packs
    /// and its colours under Resources/ColourSets, both under the same name.
    /// </summary>
    [SerializeField] private string[] m_themePackResources = new string[] { "Classic", "Neon" };

    [Header("Unlock")]
    [SerializeField] private float m_unlockTransitionTime = 0.5f;
    [SerializeField] private EaseType m_unlockEasing = EaseType.QuadOut;

    [Header("Audio")]
    [SerializeField] private AudioClip m_selectClip;

    [Header("Pack buttons")]
    [SerializeField] private GameObject m_levelPackButtonPrefab;
    [SerializeField] private GameObject m_themePackButtonPrefab;

    private List<LevelPack> m_levelPacks = new List<LevelPack>();
    private List<ThemePack> m_themePacks = new List<ThemePack>();
    private List<PackButton> m_packButtons = new List<PackButton>();
    private ThemePack m_selectedThemePack;

    /// <summary>
    /// The default theme's colours while the default theme is forced, else the selected theme's.
    /// </summary>
    public ColourSet CurrentColourSet
    {
        get
        {
            ThemePack themePack = IsOverrideWithDefaultTheme ? DefaultThemePack : m_selectedThemePack;
            return themePack.ColourSet;
        }
    }

    public LevelPack SelectedLevelPack { get; private set; }

    public bool IsOverrideWithDefaultTheme { get; private set; }

    public float UnlockTransitionTime { get { return m_unlockTransitionTime; } }

    public EaseType UnlockEasing { get { return m_unlockEasing; } }

    /// <summary>
    /// True once the onboarding levels have been completed.
    /// </summary>
    public bool AreTutorialsComplete
    {
        get { return Singleton<SaveController>.Instance.GetInt(SaveController.Keys.OnboardingComplete) == 1; }
    }

    private ThemePack DefaultThemePack { get { return m_themePacks[0]; } }

    public static ColourSet GetCurrentColourSet()
    {
        return Instance.CurrentColourSet;
    }

    /// <summary>
    /// Makes an unlocked pack the selected level pack or theme and saves its name. A locked or
    /// coming-soon pack is not selected.
    /// </summary>
    public void SelectPack(Pack pack, bool bPlayAudio = true, LevelSelectController.LoadLevelSource source = LevelSelectController.LoadLevelSource.None)
    {
        Debug.Assert(pack != null);

        if (GetState(pack) != Pack.State.Unlocked)
        {
            Logger.Warning("Pack '{0}' is not unlocked and cannot be selected", pack.Name);
            return;
        }

        SaveController saveController = Singleton<SaveController>.Instance;

        LevelPack levelPack = pack as LevelPack;
        if (levelPack != null)
        {
            SelectedLevelPack = levelPack;
            saveController.SetString(SaveController.Keys.CurrentLevelPack, pack.Name);
        }
        else
        {
            m_selectedThemePack = (ThemePack)pack;
            saveController.SetString(SaveController.Keys.CurrentThemePack, pack.Name);
        }

        RefreshPackButtonSelection(bPlayAudio);

        if (bPlayAudio)
        {
            Singleton<SoundPlayer>.Instance.PlayUIAudio(m_selectClip);
        }

        // The pack-select screens reload the level grid; the Levels menu screen reloads its own.
        if (source != LevelSelectController.LoadLevelSource.None)
        {
            LevelSelectController levelSelectController = LevelSelectController.Instance;
            if (levelSelectController != null)
            {
                GameObject selected = EventSystem.current.currentSelectedGameObject;
                levelSelectController.LoadLevelPack(SelectedLevelPack, source);
                StartCoroutine(KeepSelection(levelSelectController, selected));
            }
        }
    }

    /// <summary>
    /// The level grid's refresh ends by selecting one of its own levels, which are not shown on
    /// PC. The selection goes back to the control that had it or, when that was in the pack panel
    /// that has now closed, to the shown menu's default item.
    /// </summary>
    private IEnumerator KeepSelection(LevelSelectController levelSelectController, GameObject selected)
    {
        while (levelSelectController != null && levelSelectController.RefreshingLevelButtons)
        {
            yield return null;
        }

        EventSystem eventSystem = EventSystem.current;
        if (levelSelectController == null || eventSystem.currentSelectedGameObject == null
            || eventSystem.currentSelectedGameObject.GetComponentInParent<LevelSelectController>() != levelSelectController)
        {
            yield break;
        }

        if (selected == null || !selected.activeInHierarchy || selected.GetComponentInParent<ShowHidePackSelect>() != null)
        {
            MenuScreen menuScreen = FindObjectOfType<MenuScreen>();
            selected = menuScreen != null ? menuScreen.DefaultMenuItem : null;
        }

        eventSystem.SetSelectedGameObject(selected);
    }

    /// <summary>
    /// Selects the pack with this name (e.g. a theme from its settings toggle).
    /// </summary>
    public void SelectPack(string packName, bool bPlayAudio, LevelSelectController.LoadLevelSource source)
    {
        Pack pack = FindPack(packName);
        if (pack == null)
        {
            Logger.Warning("Unknown pack '{0}'", packName);
            return;
        }

        SelectPack(pack, bPlayAudio, source);
    }

    /// <summary>
    /// Forces the default theme (splash, onboarding, reset) or goes back to the selected theme,
    /// fading the colours over duration seconds.
    /// </summary>
    public void SetOverrideWithDefaultTheme(bool useDefault, float duration)
    {
        IsOverrideWithDefaultTheme = useDefault;

        // Responders unbox the duration as a float.
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.AnimateColours, duration);
    }

    /// <summary>
    /// The nearest unlocked level pack after (forward) or before the given one, or null.
    /// </summary>
    public LevelPack GetNextLevelPack(LevelPack current, bool forward)
    {
        int step = forward ? 1 : -1;
        for (int i = m_levelPacks.IndexOf(current) + step; i >= 0 && i < m_levelPacks.Count; i += step)
        {
            LevelPack levelPack = m_levelPacks[i];
            if (GetState(levelPack) == Pack.State.Unlocked)
            {
                return levelPack;
            }
        }

        return null;
    }

    public bool HasPrevLevelPack()
    {
        return GetNextLevelPack(SelectedLevelPack, false) != null;
    }

    public bool HasNextLevelPack()
    {
        return GetNextLevelPack(SelectedLevelPack, true) != null;
    }

    /// <summary>
    /// True if a locked level pack costs no more than the stars the player has.
    /// </summary>
    public bool CanPlayerBuyLevelPack()
    {
        for (int i = 0; i < m_levelPacks.Count; ++i)
        {
            if (CanPlayerBuy(m_levelPacks[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True if a locked theme costs no more than the stars the player has.
    /// </summary>
    public bool CanPlayerBuyThemePack()
    {
        for (int i = 0; i < m_themePacks.Count; ++i)
        {
            if (CanPlayerBuy(m_themePacks[i]))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Called after a pack button has unlocked its pack (which saves it) and taken the stars: the
    /// other buttons show what the player can still afford.
    /// </summary>
    public void OnPackPurchased()
    {
        m_packButtons.RemoveAll(button => button == null);

        for (int i = 0; i < m_packButtons.Count; ++i)
        {
            m_packButtons[i].Refresh(true);
        }

        Singleton<SaveController>.Instance.Synchronise();
    }

    /// <summary>
    /// The player tried to unlock a pack without enough stars.
    /// </summary>
    public void OnPackDenied()
    {
        Singleton<SoundPlayer>.Instance.PlayDenied();
    }

    /// <summary>
    /// Debug: unlocks every pack and every level and saves them.
    /// </summary>
    public void UnlockAll()
    {
        SaveController saveController = Singleton<SaveController>.Instance;

        for (int i = 0; i < m_levelPacks.Count; ++i)
        {
            LevelPack levelPack = m_levelPacks[i];
            levelPack.Unlock();

            List<LevelPack.Level> levels = levelPack.Levels;
            for (int l = 0; l < levels.Count; ++l)
            {
                LevelData levelData = levels[l].LevelData;
                if (!levelData.IsUnlocked)
                {
                    levelData.Unlock(false);
                }
            }

            saveController.SavePackData(levelPack);
        }

        for (int i = 0; i < m_themePacks.Count; ++i)
        {
            m_themePacks[i].Unlock();
        }

        ResetPackButtons();
    }

    /// <summary>
    /// After the save data is wiped: every pack back to its designed state with an empty record,
    /// and the default level pack and theme selected.
    /// </summary>
    public void ResetPacksToDefault()
    {
        for (int i = 0; i < m_levelPacks.Count; ++i)
        {
            ResetPack(m_levelPacks[i]);
        }

        for (int i = 0; i < m_themePacks.Count; ++i)
        {
            ResetPack(m_themePacks[i]);
        }

        SelectPack(m_levelPacks[0], false);
        SelectPack(DefaultThemePack, false);

        ResetPackButtons();
    }

    protected override void Awake()
    {
        base.Awake();

        SaveController saveController = Singleton<SaveController>.Instance;

        for (int i = 0; i < m_levelPackResources.Length; ++i)
        {
            LevelPack levelPack = CreatePack<LevelPack>(m_levelPackResources[i]);

            // Level data knows its pack only through this.
            List<LevelPack.Level> levels = levelPack.Levels;
            for (int l = 0; l < levels.Count; ++l)
            {
                LevelData levelData = levels[l].LevelData;
                Debug.Assert(levelData != null);
                levelData.Pack = levelPack;
            }

            m_levelPacks.Add(levelPack);
        }

        for (int i = 0; i < m_themePackResources.Length; ++i)
        {
            string resourceName = m_themePackResources[i];
            ThemePack themePack = CreatePack<ThemePack>(resourceName);

            TextAsset colours = Resources.Load<TextAsset>(ColourSetsPath + resourceName);
            Debug.Assert(colours != null);
            JsonUtility.FromJsonOverwrite(colours.text, themePack.ColourSet);

            m_themePacks.Add(themePack);
        }

        Debug.Assert(m_levelPacks.Count > 0);
        Debug.Assert(m_themePacks.Count > 0);

        // Every pack starts from its designed state, then takes the saved progress over it.
        for (int i = 0; i < m_levelPacks.Count; ++i)
        {
            m_levelPacks[i].ResetToDefault();
            saveController.LoadPackData(m_levelPacks[i]);
        }

        for (int i = 0; i < m_themePacks.Count; ++i)
        {
            m_themePacks[i].ResetToDefault();
            saveController.LoadPackData(m_themePacks[i]);
        }

        // The selection saved last time, else the defaults.
        SelectedLevelPack = FindPack(saveController.GetString(SaveController.Keys.CurrentLevelPack)) as LevelPack;
        if (SelectedLevelPack == null)
        {
            SelectedLevelPack = m_levelPacks[0];
        }

        m_selectedThemePack = FindPack(saveController.GetString(SaveController.Keys.CurrentThemePack)) as ThemePack;
        if (m_selectedThemePack == null)
        {
            m_selectedThemePack = DefaultThemePack;
        }

        Logger.Info("{0} level packs and {1} themes; selected '{2}' and '{3}'", m_levelPacks.Count, m_themePacks.Count, SelectedLevelPack.Name, m_selectedThemePack.Name);

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.LevelComplete, OnLevelComplete);
        eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.LevelComplete, OnLevelComplete);
            eventManager.DeregisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded);
        }
    }

    /// <summary>
    /// A pack object under this one, with its designed values read from its data.
    /// </summary>
    private T CreatePack<T>(string resourceName) where T : Pack
    {
        TextAsset data = Resources.Load<TextAsset>(PacksPath + resourceName);
        Debug.Assert(data != null);

        GameObject packObject = new GameObject(resourceName);
        packObject.transform.SetParent(transform, false);

        T pack = packObject.AddComponent<T>();
        JsonUtility.FromJsonOverwrite(data.text, pack);

        Debug.Assert(!string.IsNullOrEmpty(pack.UnityProductId));
        return pack;
    }

    private void ResetPack(Pack pack)
    {
        pack.ResetToDefault();
        // The wiped record must not be read back over the defaults.
        pack.SaveDataNeedsLoad = false;
    }

    private Pack FindPack(string packName)
    {
        for (int i = 0; i < m_levelPacks.Count; ++i)
        {
            if (m_levelPacks[i].Name == packName)
            {
                return m_levelPacks[i];
            }
        }

        for (int i = 0; i < m_themePacks.Count; ++i)
        {
            if (m_themePacks[i].Name == packName)
            {
                return m_themePacks[i];
            }
        }

        return null;
    }

    /// <summary>
    /// The pack's state by the same rule as its pack button: the designed state, unless the pack
    /// has been unlocked and is not coming soon.
    /// </summary>
    private static Pack.State GetState(Pack pack)
    {
        return (pack.InitialState != Pack.State.ComingSoon && pack.IsFlagSet(Pack.Flags.Unlocked))
            ? Pack.State.Unlocked
            : pack.InitialState;
    }

    private static bool CanPlayerBuy(Pack pack)
    {
        int totalStars = Singleton<SaveController>.Instance.GetInt(SaveController.Keys.TotalStars);
        return GetState(pack) == Pack.State.Locked && pack.StarCost <= totalStars;
    }

    /// <summary>
    /// The level data with this name, looked for in the given pack first, then in every pack.
    /// </summary>
    private LevelData FindLevelData(string levelName, LevelPack firstPack)
    {
        LevelData levelData = FindLevelData(levelName, firstPack.Levels);

        for (int i = 0; i < m_levelPacks.Count && levelData == null; ++i)
        {
            levelData = FindLevelData(levelName, m_levelPacks[i].Levels);
        }

        return levelData;
    }

    private static LevelData FindLevelData(string levelName, List<LevelPack.Level> levels)
    {
        for (int i = 0; i < levels.Count; ++i)
        {
            LevelData levelData = levels[i].LevelData;
            if (levelData.name == levelName)
            {
                return levelData;
            }
        }

        return null;
    }

    /// <summary>
    /// A pack level was completed (sent during game over, only for saved pack levels): its next
    /// levels are unlocked and flagged new. Levels already unlocked are left alone, so their
    /// unlock does not play again. The level's own pack is saved on the way back to the menus;
    /// a level in another pack is saved here.
    /// </summary>
    private void OnLevelComplete(object userdata)
    {
        LevelData levelData = LevelController.Instance.LevelData;
        if (!levelData.HasNextUnlockLevels)
        {
            return;
        }

        string[] nextUnlockLevels = levelData.NextUnlockLevels;
        for (int i = 0; i < nextUnlockLevels.Length; ++i)
        {
            LevelData nextLevel = FindLevelData(nextUnlockLevels[i], levelData.Pack);
            if (nextLevel == null)
            {
                Logger.Warning("Level '{0}' unlocks unknown level '{1}'", levelData.name, nextUnlockLevels[i]);
                continue;
            }

            if (!nextLevel.IsUnlocked)
            {
                Logger.Info("Unlocked level '{0}'", nextLevel.name);
                nextLevel.Unlock(nextLevel.Pack != levelData.Pack);
            }
        }
    }

    /// <summary>
    /// Menus with pack carousels (the level select controller's level and theme roots) get a
    /// button for every pack.
    /// </summary>
    private void OnMainMenuLoaded(object userdata)
    {
        LevelSelectController levelSelectController = LevelSelectController.Instance;
        if (levelSelectController == null)
        {
            return;
        }

        m_packButtons.RemoveAll(button => button == null);
        if (m_packButtons.Count > 0)
        {
            return;
        }

        CreatePackButtons(m_levelPacks, m_levelPackButtonPrefab, levelSelectController.LevelsRoot, SelectedLevelPack);
        CreatePackButtons(m_themePacks, m_themePackButtonPrefab, levelSelectController.ThemesRoot, m_selectedThemePack);
    }

    private void CreatePackButtons<T>(List<T> packs, GameObject prefab, RectTransform root, Pack selected) where T : Pack
    {
        ToggleGroup toggleGroup = root.GetComponent<ToggleGroup>();
        GartaVel.CarouselToggler carousel = root.GetComponentInParent<GartaVel.CarouselToggler>();

        for (int i = 0; i < packs.Count; ++i)
        {
            GameObject buttonObject = Instantiate(prefab, root);
            buttonObject.name = packs[i].Name;

            PackButton button = buttonObject.GetComponent<PackButton>();
            button.Init(packs[i], toggleGroup);
            button.RefreshCarousel(carousel, toggleGroup);
            button.SetSelected(packs[i] == selected, false);

            m_packButtons.Add(button);
        }
    }

    /// <summary>
    /// Pack buttons take their state again from their packs, after unlocks or a reset.
    /// </summary>
    private void ResetPackButtons()
    {
        m_packButtons.RemoveAll(button => button == null);

        for (int i = 0; i < m_packButtons.Count; ++i)
        {
            m_packButtons[i].Reset();
        }

        RefreshPackButtonSelection(false);
    }

    private void RefreshPackButtonSelection(bool playFx)
    {
        m_packButtons.RemoveAll(button => button == null);

        for (int i = 0; i < m_packButtons.Count; ++i)
        {
            PackButton button = m_packButtons[i];
            bool selected = button.Pack == SelectedLevelPack || button.Pack == m_selectedThemePack;
            button.SetSelected(selected, playFx && selected);
        }
    }
}
