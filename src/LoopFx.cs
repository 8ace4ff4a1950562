using UnityEngine;

/// <summary>
/// The effect played each time the sequencer loops while the player is under par on loops. It
/// sits on a child of the LevelController; the sequencer places it along the right edge of the
/// grid and enables, triggers and stops it.
/// </summary>
public class LoopFx : MonoBehaviour
{
    [SerializeField] private ParticleSystem m_particles;

    private bool m_isEnabled;

    /// <summary>
    /// Turns the effect on or off. Off hides its particles at once.
    /// </summary>
    public bool IsEnabled
    {
        get { return m_isEnabled; }
        set
        {
            m_isEnabled = value;
            m_particles.gameObject.SetActive(value);
        }
    }

    /// <summary>
    /// True while the effect is playing or its particles are still alive.
    /// </summary>
    public bool IsAlive
    {
        get { return m_particles.IsAlive(); }
    }

    /// <summary>
    /// Plays the effect once, in the colour set's loop colour.
    /// </summary>
    public void Trigger()
    {
        ParticleSystem.MainModule main = m_particles.main;
        main.startColor = Singleton<PackManager>.Instance.CurrentColourSet.LoopFxColour;
        m_particles.Play();
    }

    /// <summary>
    /// Stops emitting; particles already out die away.
    /// </summary>
    public void Stop()
    {
        m_particles.Stop();
    }

    private void Awake()
    {
        // Off until a level asks for it.
        IsEnabled = false;
    }
}
