/*
 * Runs the in-game HUD: progress bars, countdown, the undo, reset and exit buttons, and the
 * game-over message. Awake caches components, hides the canvas, hides the button strip after
 * recording its resting position, and subscribes to events. Undo pointer events pass to
 * UndoController only while the canvas group is interactable. ShowHideButtons slides the strip
 * with a ZestKit tween between its resting position and a point past the left edge. The whole HUD
 * fades in on MainMenuLoaded, snaps visible on GameReset and fades out on ResetSaveData or Quit.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class HudManager : Singleton<HudManager>
{
    [SerializeField] private ProgressBar m_moves;
    [SerializeField] private ProgressBar m_loops;
    [SerializeField] private ProgressBar m_completion;
    [SerializeField] private Text m_countdown;
    [SerializeField] private Button m_resetButton;
    [SerializeField] private Button m_undoButton;
    [SerializeField] private Button m_exitButton;
    [SerializeField] private RectTransform m_buttons;
    [SerializeField] private Animator m_gameOver;
    [SerializeField] private Transform m_root;
    
    private CanvasGroup m_canvasGroup;
    private UIFader m_uiFader;
    private ButtonAnimator m_undoButtonAnimator;
    private ButtonAnimator m_resetButtonAnimator;
    private Text m_undoButtonText;
    private Canvas m_canvas;
    /// <summary>
    /// Resting on-screen position of the button strip, used as the tween's visible end.
    /// </summary>
    private Vector2 m_buttonsPosition;

    public Transform Root { get { return m_root; } }
    
    protected override void Awake()
    {
        base.Awake();

        m_undoButtonAnimator = m_undoButton.GetComponent<ButtonAnimator>();
        Debug.Assert(m_undoButtonAnimator);

        m_resetButtonAnimator = m_resetButton.GetComponent<ButtonAnimator>();

        m_undoButtonText = m_undoButton.GetComponent<Text>();
        Debug.Assert(m_undoButtonText);

        m_canvasGroup = GetComponent<CanvasGroup>();
        // Starts fully transparent until a MainMenuLoaded fade-in or a GameReset shows it.
        m_canvasGroup.alpha = 0;
        
        m_uiFader = GetComponentInChildren<UIFader>();
        
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.MainMenuLoaded, OnMainMenuLoaded);
        eventManager.RegisterEventCallback(EventManager.Event.ResetSaveData, OnFadeOut);
        eventManager.RegisterEventCallback(EventManager.Event.Quit, OnFadeOut);
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);

        m_buttonsPosition = m_buttons.anchoredPosition;
        m_buttons.gameObject.SetActive(false);

        m_canvas = GetComponent<Canvas>();
        
        // Undo input is switched off by making its Text ignore raycasts.
        SetUndoButtonEnabled(false);
    }

    public void Pause()
    {
        LevelController.Instance.TogglePause();
    }
    
    public void OnUndoButtonDown()
    {
        // SetHudInteractable changes blocksRaycasts, not interactable, so it does not affect this
        // check.
        if (!m_canvasGroup.interactable)
        {
            return;
        }

        Singleton<UndoController>.Instance.OnPointerDown();
    }

    public void OnUndoButtonUp()
    {
        if (!m_canvasGroup.interactable)
        {
            return;
        }

        Singleton<UndoController>.Instance.OnPointerUp();
    }

    public void OnUndoButtonExit()
    {
        if (!m_canvasGroup.interactable)
        {
            return;
        }

        Singleton<UndoController>.Instance.OnPointerExit();
    }
    
    public void SetMovesProgress(float progress, bool ping, bool hide)
    {
        Debug.Assert(m_moves);
        m_moves.SetProgress(progress, ping, hide);
    }

    public void SetMovesProgressComplete()
    {
        m_moves.SetComplete();
    }
    
    public void SetLoopsProgress(float progress, bool ping, bool hide)
    {
        Debug.Assert(m_loops);
        m_loops.SetProgress(progress, ping, hide);
    }

    public void SetLoopsProgressComplete()
    {
        m_loops.SetComplete();
    }
    
    public void SetCompletionProgress(float progress, bool ping = false, bool hide = false)
    {
        Debug.Assert(m_completion);
        m_completion.SetProgress(progress, ping, hide);
    }

    public void SetCompletionProgressComplete()
    {
        m_completion.SetComplete();
    }

    public void SetCountdownText(string text)
    {
        m_countdown.text = text;
    }

    public void SetCountdownEnabled(bool enabled)
    {
        m_countdown.gameObject.SetActive(enabled);
    }

    public void SetHudInteractable(bool interactable)
    {
        m_canvasGroup.blocksRaycasts = interactable;
    }
    
    public void PlayUndoAnim()
    {
        m_undoButtonAnimator.Play();
    }

    public void StopUndoAnim()
    {
        Debug.Assert(m_undoButtonAnimator.enabled);
        m_undoButtonAnimator.Stop();
    }

    public void PlayResetAnim()
    {
        m_resetButtonAnimator.Play();
    }

    public void StopResetAnim()
    {
        m_resetButtonAnimator.Stop();
    }

    public void SetGameOverEnabled(bool enabled)
    {
        m_gameOver.gameObject.SetActive(enabled);
    }

    public void PlayGameOverAnim()
    {
        GameObject go = m_gameOver.gameObject;
        
        // A no-op while the object is active, so SetGameOverEnabled(false) must come first for the
        // animation to replay.
        if (go.activeSelf)
            return;
        
        go.SetActive(true);
        m_gameOver.Play("ShowMessage");
    }

    public void SetUndoButtonEnabled(bool enabled)
    {
        m_undoButtonText.raycastTarget = enabled;
    }
    
    public void ShowButtons()
    {
        ShowHideButtons(true);
    }
    
    public void HideButtons()
    {
        ShowHideButtons(false);
    }
    
    void ShowHideButtons(bool show)
    {
        MenuManager menuManager = MenuManager.Instance;

        RectTransform canvas = m_canvas.transform as RectTransform;
        RectTransform root = m_root.transform as RectTransform;

        // Root scale 0.5 against canvas scale 1 gives a ratio of 0.5. A canvas 1000 wide and a
        // root 1600 wide then give (1000 - 800) * 0.5 / 0.5 = 200, so the off-screen x is -200
        // minus the strip width.
        float ratio = root.lossyScale.x / canvas.lossyScale.x;
        float offsetScreenWorld = (canvas.rect.width - root.rect.width * ratio) * 0.5f / ratio;

        Vector2 move0 = new Vector2(
            -offsetScreenWorld - m_buttons.sizeDelta.x,
            m_buttonsPosition.y);

        Vector2 move1 = m_buttonsPosition;
        EaseType ease = show ? menuManager.MenuItemIntroEasing : menuManager.MenuItemOutroEasing;

        // Swapping the ends makes hiding tween from the resting position to off-screen.
        if (!show)
        {
            Vector2 fromTemp = move0;
            move0 = move1;
            move1 = fromTemp;
        }
        // The strip stays active after hiding; it simply sits off-screen.
        m_buttons.gameObject.SetActive(true);
        m_buttons
            .ZKanchoredPositionTo(move1, MenuManager.Instance.IntroOutroTime)
            .setFrom(move0)
            .setEaseType(ease)
            .start();
    }

    void OnMainMenuLoaded(object userdata)
    {
        m_buttons.gameObject.SetActive(false);
        
        // Fade in if we are fading from being totally hidden, otherwise expect the fader to do the fade
        if (m_canvasGroup.alpha <= 0.0f){
            m_canvasGroup.ZKalphaTo(1, 0.3f).setFrom(0).start();
        }
        
        m_uiFader.CanvasGroup.alpha = 0.0f;
        m_uiFader.CanvasGroup.blocksRaycasts = false;
    }

    void OnFadeOut(object userdata){
        // userdata must be a boxed float giving the duration, e.g. 0.5f for a half-second fade;
        // the fade always starts from alpha 1.
        m_canvasGroup.ZKalphaTo(0, (float)userdata).setFrom(1).start ();
    }
    
    void OnGameReset(object userdata){
        // Snaps the HUD fully visible without a fade.
        m_canvasGroup.alpha = 1;
    }
}
