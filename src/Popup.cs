/*
 * Shows a modal yes/no message over a blurred scene and reports which choice closed it through
 * CloseHandler. Show fades the blocker in and starts a blur. Close fades the blocker out, starts
 * the reverse unblur and raises CloseHandler at once. Both coroutines run on the CoroutineManager
 * singleton and share m_blur, so each new one stops the one before. The static Visible flag is set
 * by Show and cleared only when an unblur runs to its end.
 */
using I2.Loc;
using Prime31.ZestKit;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Popup : MonoBehaviour
{
    public enum Result
    {
        Yes,
        No
    }

    [SerializeField]
    float m_animationTime = 0.5f;
    public bool IsActive
    {
        get { return gameObject.activeSelf; }
    }
    public static bool Visible { get; private set; }
    public bool IsAnimating { get { return m_isAnimating; } }
    /// <summary>
    /// Receives Yes from the yes button or the parameterless Close, and No from the no button or
    /// the Cancel input.
    /// </summary>
    public event Action<Result> CloseHandler;
    [SerializeField]
    Button m_yesButton;
    [SerializeField]
    Button m_noButton;
    [SerializeField]
    CanvasGroup m_blocker;
    [SerializeField]
    Text m_text;
    [SerializeField]
    GameObject m_spinner;
    PostFx m_postFx;
    bool m_isAnimating;
    Coroutine m_blur;
    public bool ShowSpinner
    {
        set { m_spinner.SetActive(value); }
    }
    public bool ShowOk
    {
        set { m_yesButton.gameObject.SetActive(value); }
    }
    public bool ShowCancel
    {
        set { m_noButton.gameObject.SetActive(value); }
    }
    /// <summary>
    /// Focus is always set on the no button, even when showCancel then hides it.
    /// </summary>
    public void Show(string locTerm, bool showOk = true, bool showCancel = true)
    {
        Visible = true;
        m_text.text = LocalizationManager.GetTermTranslation(locTerm);
        gameObject.SetActive(true);

        if (m_blocker)
        {
            m_blocker.ZKalphaTo(1f, m_animationTime)
                .setFrom(0f)
                .start();
        }

        EventSystem.current.SetSelectedGameObjectNoAudio(m_noButton.gameObject);
        // Runs on the CoroutineManager singleton because Close deactivates this object, which
        // would stop a coroutine started on it. An unblur still running from a close is stopped,
        // so it cannot end this blur.
        if (m_blur != null)
            Singleton<CoroutineManager>.Instance.StopCoroutine(m_blur);
        m_blur = Singleton<CoroutineManager>.Instance.StartCoroutine(Blur(true));

        m_yesButton.gameObject.SetActive(showOk);
        m_noButton.gameObject.SetActive(showCancel);
        ShowSpinner = false;
    }
    public void Close()
    {
        Close(Result.Yes);
    }
    public void SetText(string text)
    {
        m_text.text = text;
    }
    /// <summary>
    /// Deactivates at once with no fade, no unblur and no CloseHandler call, so Visible and the
    /// blur keep their state.
    /// </summary>
    public void Hide()
    {
        gameObject.SetActive(false);
    }
    void Awake()
    {
        m_yesButton.onClick.AddListener(() => { Close(Result.Yes); });
        m_noButton.onClick.AddListener(() => { Close(Result.No); });

        m_postFx = Camera.main.GetComponent<PostFx>();
        Debug.Assert(m_postFx != null);
    }
    void Close(Result result)
    {
        // The completion lambda reads this variable, not its value at capture, so it sees the
        // coroutine assigned below.
        Coroutine unblur = null;
        if (m_blocker)
        {
            // Closing fades in half the opening time, e.g. 0.25s for 0.5s, and deactivates the
            // object only when the fade ends, unless a Show has started another blur meanwhile.
            m_blocker.ZKalphaTo(0f, m_animationTime * 0.5f)
                .setFrom(1f)
                .setCompletionHandler((x) =>
                {
                    if (m_blur == unblur)
                        gameObject.SetActive(false);
                })
                .start();
        }
        else
            gameObject.SetActive(false);

        if (m_blur != null)
            Singleton<CoroutineManager>.Instance.StopCoroutine(m_blur);
        m_blur = unblur = Singleton<CoroutineManager>.Instance.StartCoroutine(Blur(false));

        // The handler runs at once, while the fade and unblur are still playing.
        if (CloseHandler != null)
            CloseHandler(result);
    }
    IEnumerator Blur(bool blur)
    {
        // The Sequencer stays on the Default layer through the animation and goes back to the
        // Sequencer layer only after an unblur.
        int layer = LayerMask.NameToLayer("Default");
        Singleton<Sequencer>.Instance.SetLayer(layer);
        m_isAnimating = true;
        m_postFx.SetBlurEnabled(true);
        float timer = 0f;
        // Progress can pass 1 on the last frame, e.g. timer 0.52 of 0.5 gives 1.04, so the exact
        // end amount is set after the loop.
        while (timer < m_animationTime)
        {
            timer += Time.deltaTime;
            float progress = timer / m_animationTime;
            float amount = blur ? progress : 1f - progress;
            m_postFx.SetBlurAmount(amount);
            yield return null;
        }
        m_postFx.SetBlurAmount(blur ? 1f : 0f);
        m_isAnimating = false;
        if (!blur)
        {
            m_postFx.SetBlurEnabled(false);
            layer = LayerMask.NameToLayer("Sequencer");
            Singleton<Sequencer>.Instance.SetLayer(layer);
        }
        if (!blur)
            Visible = false;
    }
    void Update()
    {
        // Cancel acts as a click on the no button, but only while it is shown and no blur or
        // unblur is running.
        if (!m_isAnimating && Input.GetButtonUp("Cancel") && m_noButton.gameObject.activeSelf)
        {
            EventSystem.current.SubmitGameObject(m_noButton.gameObject);
        }
    }
}
