/*
 * Draws a progress fill by moving the fill rect's left edge, flashes it when the value changes,
 * and plays a completion countdown that shrinks the fill to zero. Hiding is driven from outside:
 * Hide sets m_hiding, then UpdateHiding fades the root CanvasGroup until told it is done. While
 * hidden or hiding, new progress and completion are ignored and the countdown pauses. A GameReset
 * event restores the visible, empty bar.
 */
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBar : MonoBehaviour
{
    [SerializeField]
    float m_completeTime = 0.25f;
    public enum ProgressTypeEnum
    {
        Completion,
        Moves,
        Loops,
    }
    float m_progress;
    /// <summary>
    /// m_hiding is set while an outside fade runs and m_hidden once it ends or Hide skips the
    /// animation; only OnGameReset clears them.
    /// </summary>
    bool m_hidden;
    CanvasGroup m_canvasGroup;
    bool m_hiding;

    public bool Hidden { get { return m_hidden; } }

    float m_timer;
    bool m_completing;
    /// <summary>
    /// Progress when SetComplete was called; the countdown eases from this value down to zero.
    /// </summary>
    float m_initProgress;
    bool m_flashing;

    // Serialized
    [SerializeField]
    Image [] m_flashImages;
    [SerializeField]
    ProgressTypeEnum m_progressType;
    [SerializeField]
    RectTransform m_containerRect;
    [SerializeField]
    RectTransform m_rect;
    [SerializeField]
    GameObject m_completeObject;
    [SerializeField]
    Transform m_root;
    public ProgressTypeEnum ProgressType { get { return m_progressType; } }
    [SerializeField]
    Image m_incompleteImage;

    public Transform Root { get { return m_root; } }

    public void SetVisible(bool visible)
    {
        gameObject.SetActive(visible);
        m_root.gameObject.SetActive(visible);
    }

    /// <summary>
    /// The flash needs ping and a change in the clamped value, e.g. at 1, SetProgress(2) clamps to
    /// 1 again and does not flash. With hide, ping goes to ProgressController.Hide instead.
    /// </summary>
    public void SetProgress(float value, bool ping = true, bool hide = false)
    {
        if (m_hidden || m_hiding)
            return;

        float prevProgress = m_progress;
        UpdateProgress(value);
        if (hide)
        {
            var progressController = Singleton<ProgressController>.Instance;
            if (progressController != null)
            {
                progressController.Hide(this, ping);
            }
        }
        else if (ping && prevProgress != m_progress)
        {
            OnProgressUpdated();
        }
    }

    public void SetComplete()
    {
        if (m_completeObject == null
            || m_hiding
            || m_hidden)
        {
            return;
        }
        m_incompleteImage.CrossFadeAlpha(0f, 0.1f, false);
        m_completeObject.SetActive(true);
        // The fill stays shown while the countdown shrinks it, and with no progress is hidden at
        // once. The countdown runs only when there is some progress to shrink.
        m_rect.gameObject.SetActive(m_progress > 0f);
        m_completing = m_progress > 0f;
        m_initProgress = m_progress;
        m_timer = m_completeTime;
    }

    /// <summary>
    /// With animate false the bar is hidden at once by zeroing alpha; otherwise it only enters the
    /// hiding state and waits for UpdateHiding.
    /// </summary>
    public void Hide(float time, bool animate = true)
    {
        if (m_hidden || m_hiding)
            return;
        if (!animate)
        {
            m_hidden = true;
            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = 0f;
            }
            return;
        }

        m_hiding = true;
        // A running countdown keeps its timer, so it resumes where it paused.
        if (!m_completing)
            m_timer = time;
    }

    /// <summary>
    /// Alpha is 1 - lerp, e.g. lerp 0.25 gives 0.75; done forces alpha 0 and ends hiding whatever
    /// lerp was.
    /// </summary>
    public void UpdateHiding(float lerp, bool done)
    {
        if (!m_hiding)
            return;

        if (m_canvasGroup != null)
        {
            m_canvasGroup.alpha = 1f - lerp;
        }
        if (done)
        {
            if (m_canvasGroup != null)
            {
                m_canvasGroup.alpha = 0f;
            }
            m_hiding = false;
            m_hidden = true;
        }
    }

    /// <summary>
    /// The left edge moves in by the missing share of the container width, e.g. progress 0.3 in a
    /// 200-wide container sets offsetMin.x to 140.
    /// </summary>
    void UpdateProgress(float progress)
    {
        m_progress = Mathf.Clamp01(progress);
        float containerWidth = m_containerRect.rect.width;
        var offsetMin = m_rect.offsetMin;
        offsetMin.x = (1f - m_progress) * containerWidth;
        m_rect.offsetMin = offsetMin;
    }

    void Awake()
    {
        m_progress = 0f;
        Debug.Assert(m_incompleteImage != null);
        m_canvasGroup = m_root.GetComponent<CanvasGroup>();
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.GameReset, OnGameReset);
    }

    void OnDestroy()
    {
        var eventManager = Singleton<EventManager>.Instance;
        if (eventManager)
            eventManager.DeregisterEventCallback(EventManager.Event.GameReset, OnGameReset);
    }

    void Update()
    {
        if (m_completing && !m_hiding)
        {
            // Count down from max progress
            float lerp = m_timer / m_completeTime;
            // lerp is read before the timer drops, so it stays within (0, 1]; the last value shown
            // is not exactly zero, which is why the fill is deactivated when the timer runs out.
            float p = Mathf.Lerp(0f, m_initProgress, Easing.InOutQuad(lerp));
            m_timer -= Time.deltaTime;

            UpdateProgress(p);

            if (m_timer <= 0f)
            {
                m_completing = false;
                m_rect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Undoes hiding and completion and empties the bar; the flash state is left as it is.
    /// </summary>
    void OnGameReset(object userdata)
    {
        m_hidden = false;
        m_hiding = false;
        m_completing = false;
        if(m_canvasGroup != null)
            m_canvasGroup.alpha = 1f;
        if (m_completeObject)
        {
            m_completeObject.SetActive(false);
        }
        m_rect.gameObject.SetActive(true);
        m_incompleteImage.enabled = true;
        UpdateProgress(0f);
    }

    void OnProgressUpdated()
    {
        // Only one flash runs at a time, so changes during a flash do not restart it; the first
        // image to finish clears the flag.
        if(m_flashing)
            return;
        var colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        for (int i = 0; i < m_flashImages.Length; i++)
        {
            const float duration = 1.0f / 3.0f;
            m_flashImages[i].ZKcolorTo(colourSet.ProgressFlashColour, duration)
                .setAnimationCurve(Singleton<ProgressController>.Instance.FlashCurve)
                .setCompletionHandler(_ =>
                {
                    m_flashing = false;
                })
                .start();
        }
        m_flashing = true;
    }
}
