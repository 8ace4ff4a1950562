/*
 * Fades a Button's four state colours from their current values to the current colour set's button
 * colours whenever the AnimateColours event fires. Awake keeps the component disabled and hands
 * Init to Boot as a callback. Init subscribes to the event, caches the Button and applies the
 * colours at once. Each event stores start and end colour blocks. A positive duration then enables
 * Update, which advances a timer and blends the two blocks until the timer reaches that duration.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class ButtonColourResponder : MonoBehaviour {

	private Button m_button;

	private ColorBlock m_start;
    private ColorBlock m_end;

	private float m_timer;
	private float m_duration;


	void Awake() {
		enabled = false; // disabled until system having been initialised
		Boot.Instance.AddSystemInitialisedCallback(Init);
	}

	void Init() {
		Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

        m_button = GetComponent<Button>();
        OnAnimateColours(0.0f); // set colours on startup
	}

    void OnDestroy() {
		EventManager eventManager = Singleton<EventManager>.Instance;
		if(eventManager) {
			eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
		}		
	}

	void OnAnimateColours(object userdata) {

		// The start is the colours on display, so an event that arrives mid-fade continues from
		// the partly blended state.
		m_start = m_button.colors;

		m_end = new ColorBlock ();
        var colour = Singleton<PackManager>.Instance.CurrentColourSet;

        m_end.disabledColor = colour.ButtonDisabledColour;
		m_end.highlightedColor = colour.ButtonHighlightedColour;
		m_end.normalColor = colour.ButtonNormalColour;
		m_end.pressedColor = colour.ButtonPressedColour;

		m_timer = 0.0f;
		// userdata must be a boxed float, because unboxing any other type throws.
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

		// Update is only enabled after a positive duration, so this never divides by zero. For
		// example, with a duration of 0.5, a timer of 0.6 is clamped to 0.5, which gives t = 1.
		float t = m_timer / m_duration;
		UpdateColours(t);
	}

	void UpdateColours(float t) {

		ColorBlock cb;
		cb = new ColorBlock ();
		cb.disabledColor = Color.Lerp(m_start.disabledColor, m_end.disabledColor, t);
		cb.highlightedColor = Color.Lerp(m_start.highlightedColor, m_end.highlightedColor, t);
		cb.normalColor = Color.Lerp(m_start.normalColor, m_end.normalColor, t);
		cb.pressedColor = Color.Lerp(m_start.pressedColor, m_end.pressedColor, t);
		// m_end was built with new ColorBlock, so its multiplier and fade duration are zero, and
		// both are kept from the start block instead.
		cb.colorMultiplier = m_start.colorMultiplier;
		cb.fadeDuration = m_start.fadeDuration;

		m_button.colors = cb;
	}
}
