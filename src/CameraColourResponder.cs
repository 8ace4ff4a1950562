/*
 * Blends the Camera's background colour from its current value to the current colour set's
 * background colour whenever AnimateColours fires. Boot runs Init later, which subscribes to the
 * event, caches the Camera and applies the colour at once. A positive duration enables Update to
 * interpolate over time, while zero or less sets the colour immediately.
 */
using UnityEngine;
using Prime31.ZestKit;

public class CameraColourResponder : MonoBehaviour {

	private Camera m_camera;

	private Color m_start;
	private Color m_end;

	private float m_timer;
	private float m_duration;


	void Awake() {
		enabled = false; // disabled until system having been initialised
		Boot.Instance.AddSystemInitialisedCallback(Init);
	}

	void Init() {
		Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

		m_camera = GetComponent<Camera>();
        OnAnimateColours(0.0f); // set colours on startup
	}

    void OnDestroy() {
		EventManager eventManager = Singleton<EventManager>.Instance;
		if(eventManager) {
			eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
		}		
	}

	void OnAnimateColours(object userdata) {

		// Starting from the displayed colour lets a new event arriving mid-fade continue smoothly.
		m_start = m_camera.backgroundColor;

        var colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        m_end = colourSet.BackgroundColour;
		
		m_timer = 0.0f;
		m_duration = (float)userdata;

		enabled = m_duration > 0.0f;
		if(!enabled) {
			// just set the colour right now
			UpdateColours(1.0f);
		}
	}

	void Update() {


		m_timer += Time.deltaTime;
		if(m_timer > m_duration) {
			enabled = false;
			m_timer = m_duration;
		}

		// Update is only enabled by a positive duration, so the divisor is never zero. For
		// example, a duration of 2 and a timer of 0.5 give t = 0.25.
		float t = m_timer / m_duration;
		UpdateColours(t);
	}

	void UpdateColours(float t) {

		m_camera.backgroundColor = Color.Lerp(m_start, m_end, t);
	}
}
