/*
 * Settings screen for the visual effects level, the theme choice and a progress reset, plus debug
 * actions that unlock packs or add stars. Start loads the saved theme and effects level into the
 * controls and only then subscribes to their changes, so anything those setters raise reaches no
 * handler. A reset asks for confirmation in a popup, then closes the menus, broadcasts
 * ResetSaveData, waits half a second, wipes the saves and loads the splash screen.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class SettingsMenuScreen : MenuScreen
{
    [SerializeField]
    private AudioClip m_resetClip;

    [SerializeField]
    private ButtonBar m_vfx;

    [SerializeField]
    private ButtonExWithToggles m_theme;

    [SerializeField]
    private Button m_reset;

    [SerializeField]
    private GameObject m_debugButtons;

    [SerializeField]
    private Popup m_popup;

    [SerializeField]
    private float m_themeSelectLerpTime = 0.8f;

    public void UnlockAll()
    {
        Singleton<PackManager>.Instance.UnlockAll();
    }

    /// <summary>
    /// Changes the saved star total without saving it or updating the main menu; a negative count
    /// subtracts stars.
    /// </summary>
    public void AddStars(int numStars)
    {
        SaveController sc = Singleton<SaveController>.Instance;

        int stars = sc.GetInt(SaveController.Keys.TotalStars);
        stars += numStars;

        bool updateMainMenu = false;
        bool save = false;
        sc.SetStars(stars, updateMainMenu, save);
    }

    protected override void Start()
    {
        base.Start();
        m_debugButtons.SetActive(false);

        // Init state
        string currentThemePack = Singleton<SaveController>.Instance.GetString(SaveController.Keys.CurrentThemePack);
        m_theme.SetSelected(currentThemePack);

        // The saved effects level is 1-based and the bar is 0-based: a saved 2 shows as 1, and
        // OnVfxChanged adds the 1 back.
        m_vfx.Value = Singleton<SaveController>.Instance.CurrentFxLevel - 1;

        m_vfx.ValueChanged += OnVfxChanged;
        m_theme.ValueChanged += OnThemeChanged;
        m_reset.onClick.AddListener(OnReset);
    }

    private void OnThemeChanged(Toggle toggle)
    {
        PackManager packManager = Singleton<PackManager>.Instance;
        packManager.SelectPack(toggle.name, false, LevelSelectController.LoadLevelSource.ThemePackSelect);
        // The lerp time is sent as a float because responders such as MeshRendererColourResponder
        // cast the payload to float.
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.AnimateColours, m_themeSelectLerpTime);
    }

    private void OnVfxChanged(int value)
    {
        Singleton<SaveController>.Instance.CurrentFxLevel = value + 1;
    }

    private void OnReset()
    {
        // Added on each reset press and removed in OnPopupClosed, so repeated presses do not stack
        // handlers.
        m_popup.CloseHandler += OnPopupClosed;

        const bool showOk = true;
        const bool showCancel = true;
        m_popup.Show("Settings/ResetProgress", showOk, showCancel);
    }

    private void OnPopupClosed(Popup.Result result)
    {
        m_popup.CloseHandler -= OnPopupClosed;

        if (result == Popup.Result.Yes)
        {
            Singleton<SoundPlayer>.Instance.PlayUIAudio(m_resetClip);
            Singleton<CoroutineManager>.Instance.StartCoroutine(ResetSaveDataImp());
        }
        else
        {
            // On cancel, focus returns to the reset button.
            EventSystem.current.SetSelectedGameObjectNoAudio(m_reset.gameObject);
        }
    }

    private System.Collections.IEnumerator ResetSaveDataImp()
    {
        yield return MenuManager.Instance.ChangeMenu("", null);

        // THIS is where we reset the save data and reload
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.ResetSaveData, 0.5f);
        // Uses the same 0.5 s as the broadcast and the wait below, so the fade to the default
        // theme finishes before the save data is wiped.
        Singleton<PackManager>.Instance.SetOverrideWithDefaultTheme(true, 0.5f);
        yield return new WaitForSeconds(0.5f);
        Singleton<SaveController>.Instance.ResetSaveData();

        Singleton<GameStateManager>.Instance.LoadSplash();
    }
}
