using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class ImageColourResponder : MonoBehaviour {

	[SerializeField]
	private ColourSet.ColourType m_colourType;

	// Cache 
	private Image m_image;

    /// <summary>
    /// A lazy getter, so OnAnimateColours works even if it runs before Init caches the image.
    /// </summary>
    private Image Image {
        get {
            if(m_image == null) {
                m_image = GetComponent<Image>();
            }
            return m_image;
        }
    }

    void Awake() {
		enabled = false; // disabled until system having been initialised
		Boot.Instance.AddSystemInitialisedCallback(Init);
	}

	void Init() {
		Singleton<EventManager>.Instance.RegisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);

		m_image = GetComponent<Image>();
        OnAnimateColours(0.0f); // set colours on startup
	}

    void OnDestroy() {
		EventManager eventManager = Singleton<EventManager>.Instance;
		if(eventManager) {
			eventManager.DeregisterEventCallback(EventManager.Event.AnimateColours, OnAnimateColours);
		}		
	}
	
    /// <summary>
    /// Sets colours on images.
    /// </summary>
    /// <param name="userdata">Duration of the colour transition.</param>
    void OnAnimateColours(object userdata) {
        // If no colorset override was set don't do anything.
        if(m_colourType == ColourSet.ColourType.None)
            return;

        // The tween starts from the colour currently shown.
        var currentCol = Image.color;
        var newCol = PackManager.GetCurrentColourSet().GetColour(m_colourType);

        // The userdata must be a boxed float, because a boxed int or null fails this cast.
        float duration = (float)userdata;

        // Immediately switch colours when there isn't a duration passed or the object isn't active.
        if(!gameObject.activeSelf || duration == 0) {
            // Inactive objects get the final colour straight away, so they show it when enabled.
            // activeSelf checks only this object, so a child of an inactive parent still tweens.
            Image.color = newCol;
        }
        // Otherwise tween the colour over the period passed between the current and destination colours.
        else {
            Image.ZKcolorTo(newCol, duration).setFrom(currentCol).start();
        }
    }
}
