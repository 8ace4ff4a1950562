/*
 * Runs the pause screen. It blurs the scene and shows this menu when LevelController reports a
 * pause, and it removes the blur and closes the menus when the pause ends. Init subscribes to the
 * Pause and LoadLevel events, finds the PostFx on the main camera and wires the restart,
 * level-select and resume buttons, each of which toggles the pause first. On level load the exit
 * label is localised for the menu the game will return to. Blur is a coroutine that ramps the blur
 * over m_blurTime and puts the Sequencer on the Default layer, restoring the Sequencer layer when
 * unpausing.
 */
using UnityEngine;
using UnityEngine.UI;

public class PauseMenu : MenuScreen
{
    [SerializeField]
    private Button m_restartButton;

    [SerializeField]
    private Button m_levelSelectButton;

    [SerializeField]
    private Button m_returnToGameButton;

    [SerializeField]
    private Text m_exitText;

    [SerializeField]
    private float m_blurTime = 0.25f;

    private PostFx m_postFx;

    /// <summary>
    /// Exposes the blur ramp duration, which is the length of the pause transition.
    /// </summary>
    public float PauseTime { get { return m_blurTime; } }

    public override void Init(Canvas parentCanvas)
    {
        base.Init(parentCanvas);

        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager)
        {
            eventManager.RegisterEventCallback(EventManager.Event.Pause, OnPause);
            eventManager.RegisterEventCallback(EventManager.Event.LoadLevel, OnLoadLevel);
        }

        // Requires a PostFx component on the camera tagged as main.
        m_postFx = Camera.main.GetComponent<PostFx>();
        Debug.Assert(m_postFx != null);

        m_restartButton.onClick.AddListener(OnRestart);
        m_levelSelectButton.onClick.AddListener(OnLevelSelect);
        m_returnToGameButton.onClick.AddListener(OnBack);
    }

    private void OnRestart()
    {
        LevelController levelController = LevelController.Instance;
        levelController.TogglePause();
        levelController.ResetLevel();
    }

    private void OnBack()
    {
        LevelController levelController = LevelController.Instance;
        levelController.TogglePause();
    }

    private void OnLevelSelect()
    {
        LevelController levelController = LevelController.Instance;
        levelController.TogglePause();

        // Leaves the level as it is on the way out rather than resetting it.
        bool resetLevel = false;
        levelController.ReturnToMainMenu(resetLevel);

        // Only when returning to the level editor: the score text fades out after the full menu
        // animation time.
        if (Singleton<GameStateManager>.Instance.ReturnMenu == "LevelEditor")
        {
            bool fadeIn = false;
            float delay = MenuManager.Instance.TotalAnimationTime;
            Singleton<ProgressController>.Instance.FadeScoreText(fadeIn, delay);
        }
    }

    private void OnPause(object userdata)
    {
        bool paused = LevelController.Instance.Paused;
        // The HUD is interactable only while the game is not paused.
        Singleton<HudManager>.Instance.SetHudInteractable(!paused);

        if (paused)
        {
            MenuManager.Instance.ChangeMenu<PauseMenu>();
            Singleton<CoroutineManager>.Instance.StartCoroutine(Blur(paused: true));
        }
        else
        {
            Singleton<CoroutineManager>.Instance.StartCoroutine(Blur(paused: false));
        }
    }

    private void OnLoadLevel(object userdata)
    {
        // A return menu matching no case leaves the previous label text unchanged.
        switch (Singleton<GameStateManager>.Instance.ReturnMenu)
        {
            case "Levels":
                {
                    m_exitText.text = I2.Loc.LocalizationManager.GetTermTranslation("PauseMenu/LevelSelect");
                    break;
                }
            case "LevelEditor":
                {
                    m_exitText.text = I2.Loc.LocalizationManager.GetTermTranslation("PauseMenu/LevelEditor");
                    break;
                }
            case "Workshop":
                {
                    m_exitText.text = I2.Loc.LocalizationManager.GetTermTranslation("MainMenu/Workshop");
                    break;
                }
        }
    }

    private System.Collections.IEnumerator Blur(bool paused)
    {
        Coroutine changeMenuCoroutine = null;
        if (!paused)
        {
            // When unpausing, the menus start closing first and the blur waits out the intro/outro
            // time; this coroutine is awaited at the end.
            changeMenuCoroutine = MenuManager.Instance.ChangeMenu("", null);
            yield return new WaitForSeconds(MenuManager.Instance.IntroOutroTime);
        }

        int layer = LayerMask.NameToLayer("Default");
        Singleton<Sequencer>.Instance.SetLayer(layer);

        m_postFx.SetBlurEnabled(true);

        float timer = 0.0f;

        while (timer < m_blurTime)
        {
            timer += Time.deltaTime;

            // With m_blurTime 0.25, after 0.1 s alpha is 0.4, giving a blur of 0.4 when pausing
            // and 0.6 when unpausing.
            float alpha = timer / m_blurTime;
            float t = paused ? alpha : (1.0f - alpha);

            m_postFx.SetBlurAmount(t);

            yield return null;
        }

        // The last loop step can overshoot, so the end value is set exactly.
        m_postFx.SetBlurAmount(paused ? 1.0f : 0.0f);

        if (!paused)
        {
            m_postFx.SetBlurEnabled(false);

            layer = LayerMask.NameToLayer("Sequencer");
            Singleton<Sequencer>.Instance.SetLayer(layer);


            // Menus are re-enabled only after the menu change has finished.
            yield return changeMenuCoroutine;
            MenuManager.Instance.SetMenusEnabled(true);
        }
    }
}
