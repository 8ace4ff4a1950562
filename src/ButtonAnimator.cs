/*
 * Pulses a UI Button's normal colour between the current colour set's normal and highlighted
 * colours, and can fire a particle ping on every m_beat-th sequencer step. Play enables the
 * component and restarts the cycle. Stop halts the pulse. Update then waits for the ping to die
 * and calls ResetColours, which restores the normal colour and disables the component.
 * ResetColours also runs on the return-to-main-menu and game-reset events, which are registered in
 * Awake and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAnimator : MonoBehaviour
{
    [SerializeField]
    private float            m_speed            = 0.1f;
    [SerializeField]
    private AnimationCurve   m_animationCurve;

    [SerializeField]
    private ParticleSystem   m_pingFx;
    [SerializeField]
    private int              m_beat             = 4;

    /// <summary>
    /// Position in the colour cycle, kept in [0,1) by Update and fed to the animation curve.
    /// </summary>
    private float           m_timer;
    private Button          m_button;
    /// <summary>
    /// Set by Stop. While true, Update no longer animates and OnSequencerSteppedDelay plays no new
    /// pings.
    /// </summary>
    private bool            m_stopping          = false;

    public void Play()
    {
        enabled = true;
        // Play requires m_pingFx; the subscription in Awake and ResetColours check for it.
        m_pingFx.gameObject.SetActive(true);

        m_timer = 0.0f;
        m_stopping = false;
    }

    /// <summary>
    /// Transitions back to the normal colour.
    /// </summary>
    public void Stop()
    {
        m_stopping = true;
    }

    void Awake()
    {
        // Starts disabled, so Update does not run until Play is called.
        enabled = false;
        m_button = GetComponent<Button>();

        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, ResetColours);
        eventManager.RegisterEventCallback(EventManager.Event.GameReset, ResetColours);

        if (m_pingFx)
        {
            // The step handler is only subscribed when an effect is assigned, which is why
            // OnDestroy checks m_pingFx before unsubscribing.
            Singleton<Sequencer>.Instance.SequencerSteppedDelay += OnSequencerSteppedDelay;
        }
    }

    private void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;   

        if (eventManager != null)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.ReturnToMainMenu, ResetColours);
            eventManager.DeregisterEventCallback(EventManager.Event.GameReset, ResetColours);
        }

        // Skips unsubscribing when the sequencer singleton is already gone, or when no
        // subscription was made because no effect was assigned.
        if (Singleton<Sequencer>.Instance == null || m_pingFx == null)
        {
            return;
        }

        Singleton<Sequencer>.Instance.SequencerSteppedDelay -= OnSequencerSteppedDelay;
    }

    private void OnSequencerSteppedDelay(int nextx, float delay)
    {
        // With m_beat 4, steps 0, 4, 8 and so on ping, but only while the component is enabled and
        // not stopping.
        if (nextx % m_beat == 0 && enabled && !m_stopping)
        {
            m_pingFx.Play();
        }
    }

    void Update()
    {
        if (m_stopping)
        {
            // Waits for the last ping's particles to finish before resetting, so the effect is not
            // cut off.
            if (!m_pingFx.IsAlive())
            {
                ResetColours(null);
            }

            return;
        }

        // Work out where in the cycle we are?
        m_timer += Time.deltaTime * m_speed;
        if( m_timer >= 1.0f )
        {
            // Wraps the cycle. For example, 0.98 plus a step of 0.05 gives 1.03, which becomes
            // 0.03, for any single frame step below 1.
            m_timer -= 1.0f;
        }

        // Calculate colour.
        float t = m_animationCurve.Evaluate(m_timer);
        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        // A curve output of 0 gives the normal colour and 1 gives the highlighted colour.
        Color displayColour = Color.Lerp(colourSet.ButtonNormalColour, colourSet.ButtonHighlightedColour, t);

        // colors is a ColorBlock struct, so the modified copy has to be assigned back for the
        // change to show.
        var colours = m_button.colors;
        colours.normalColor = displayColour;
        m_button.colors = colours;
    }

    /// <summary>
    /// The object parameter matches the event callback signature; Update passes null.
    /// </summary>
    private void ResetColours(object userdata)
    {  
        if (m_pingFx)
        {
            m_pingFx.Clear();
            m_pingFx.Stop();
            m_pingFx.gameObject.SetActive(false);
        }

        m_stopping = false;
        enabled = false;

        var colours = m_button.colors;
        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        colours.normalColor = colourSet.ButtonNormalColour;
        m_button.colors = colours;
    }
}
