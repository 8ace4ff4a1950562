using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Create this component on something to drive the carousel with arrow key input.
/// Otherwise the CarouselRotator responds to mouse scrolling and dragging.
/// </summary>
public class CarouselButtonScroller : MonoBehaviour {
    
    [SerializeField]
    Button m_up;

    [SerializeField]
    Button m_down;

    /// <summary>
    /// This must sit on the same GameObject. Awake fetches it once.
    /// </summary>
    GartaVel.CarouselRotator m_carousel;

    void Awake() {
        m_carousel = GetComponent<GartaVel.CarouselRotator>();

        // Connect input.
        m_up.onClick.AddListener(() => {
            // The up button steps with false and the down button with true.
            OnButtonPressed(false);
        });

        m_down.onClick.AddListener(() => {
            OnButtonPressed(true);
        });
    }
    
    void OnButtonPressed(bool down) {
        // Presses during an animation are dropped, and no click sound plays.
        if(m_carousel.IsAnimating)
            return;

        m_carousel.Step(down);

        // play a sound akin to other arrow keys in the game
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
    }
}
