/*
 * Tints a mesh's material toward the current colour set's colour for the chosen type, fading over
 * a duration sent with the AnimateColours event. Awake disables the component and waits for the
 * boot system's initialised callback. Init then subscribes to the event, caches the material and
 * applies the colour at once. Each event takes the material's present colour as the start, and
 * Update lerps until the duration passes, then disables itself.
 */
using UnityEngine;

public class MeshRendererColourResponder : MonoBehaviour
{
    [SerializeField]
    private ColourSet.ColourType m_colourType;

    private MeshRenderer m_meshRenderer;
    private Material m_material;
    private Color m_start;
    private Color m_end;

    private float m_timer;
    private float m_duration;

    private void Awake()
    {
        // Kept disabled so Update cannot run before Init has cached the material.
        enabled = false;
        Boot.Instance.AddSystemInitialisedCallback(Init);
    }

    private void Init()
    {
        Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

        m_meshRenderer = GetComponent<MeshRenderer>();
        m_material = m_meshRenderer.material;
        // A zero duration takes the immediate path in OnAnimateColours, so the set colour shows
        // straight away.
        OnAnimateColours(0.0f);
    }

    private void OnDestroy()
    {
        EventManager eventManager = Singleton<EventManager>.Instance;
        if (eventManager)
        {
            eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
        }
    }

    private void OnAnimateColours(object userdata)
    {
        // Starting from the present colour lets a new event interrupt a running fade without a
        // jump.
        m_start = m_material.color;

        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        m_end = colourSet.GetColour(m_colourType);
        m_timer = 0.0f;
        // The payload must be a boxed float, or this cast throws.
        m_duration = (float)userdata;

        enabled = m_duration > 0.0f;

        // Update never runs on an inactive object, so the end colour is applied here at once; a
        // zero or negative duration also ends up here.
        if(!gameObject.activeSelf || !enabled)
        {
            UpdateColours(1.0f);
            enabled = false;
        }
    }

    private void Update()
    {
        m_timer += Time.deltaTime;
        // Clamping makes the final frame use t = 1 exactly: with duration 0.8 and timer 0.83, t
        // becomes 0.8 / 0.8 = 1.
        if (m_timer > m_duration)
        {
            enabled = false;
            m_timer = m_duration;
        }

        float t = m_timer / m_duration;

        UpdateColours(t);
    }

    private void UpdateColours(float t)
    {
        m_material.color = Color.Lerp(m_start, m_end, t);
    }
}
