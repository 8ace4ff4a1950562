/*
 * Plays a beat-target ping: DoPing waits the given delay and fires the particle effect, then, if
 * animation is enabled and an Animator is set, scrubs the ScalePulse state over one sixteenth from
 * the Sequencer. The running animation coroutine is stored, so StopPing can cut it short and
 * return the Animator to disabled at unit scale.
 */
using System.Collections;
using UnityEngine;

// Manages pings shown on top of beat targets.
public class Ping : MonoBehaviour
{
    [SerializeField]
    protected ParticleSystem    m_pingFx;
    [SerializeField]
    protected Animator          m_animator;
    [SerializeField]
    private bool                m_playPingAnim = true;  // if false, we don't play ping animation - just ping fx.
    /// <summary>
    /// This holds only the animation coroutine and not the delay coroutine started by DoPing, so
    /// calling StopPing during the delay does not cancel the pending ping.
    /// </summary>
    private Coroutine           m_pingCoroutine;

    public void UpdateColour(Color colour)
    {
        if (m_pingFx)
        {
            ParticleSystem[] particleSystems = m_pingFx.GetComponentsInChildren<ParticleSystem>( );

            foreach (var ps in particleSystems)
            {
                var mainModule      = ps.main;
                // ps.main returns a module struct that writes through to its particle system, so
                // this assignment recolours the root system and every child.
                mainModule.startColor = colour;
            }
        }
    }

    // Stops an in progress ping..
    public void StopPing( )
    {
        if (m_pingCoroutine == null)
        {
            return;
        }
        
        StopCoroutine(m_pingCoroutine);
        m_animator.enabled = false;
        m_animator.transform.localScale = Vector3.one;
        m_pingCoroutine = null;
    }

    public virtual void DoPing(float delay)
    {
        StartCoroutine(DoPingImp(delay));
    }

    // Just trigger ping fx (no ping animation)
    public void PingFx( )
    {
        if (m_pingFx)
        {
            m_pingFx.Play();
        }
    }
    // Ping after a delay..
    private IEnumerator DoPingImp(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        PingFx();

        if (m_playPingAnim && m_animator != null)
        {
            m_pingCoroutine = StartCoroutine(PlayAnim());
        }
    }

    private IEnumerator PlayAnim( )
    {
        m_animator.enabled = true;
        
        float       time = Sequencer.Instance.SixteenthDuration;
        float       t = 0f;

        if (m_animator.HasState(0, Animator.StringToHash("ScalePulse")))
        {
            while (t < time)
            {
                // Playing at a normalised time drives the state by hand: with a 0.125 s sixteenth,
                // t = 0.05 shows the clip at 40%.
                m_animator.Play("ScalePulse", 0, t / time);
                t += Time.deltaTime;
                yield return null;
            }
        }
        
        m_animator.enabled = false;
        m_animator.transform.localScale = Vector3.one;
        m_pingCoroutine = null;
    }
}
