/*
 * Flashes an Image by tweening its alpha up to 1 and, once that tween completes, back to 0, each
 * over FlashTime seconds with expo-out easing. The alpha is reset to 0 in Awake and on every
 * enable.
 */
using UnityEngine;
using UnityEngine.UI;
using Prime31.ZestKit;

public class FlashImage : MonoBehaviour {

    const float FlashTime = 0.3f;

    private Image m_image;

    public void Awake() {
        m_image = GetComponent<Image>();

        var col = m_image.color;
        col.a = 0.0f;
        m_image.color = col;
    }

    public void OnEnable() {
        var col = m_image.color;
        col.a = 0.0f;
        m_image.color = col;
    }

    public void Flash() {
        m_image.ZKalphaTo(1.0f, FlashTime).setEaseType(EaseType.ExpoOut).setCompletionHandler(OnComplete).start();
    }

    private void OnComplete(ITween<float> tween) {
        m_image.ZKalphaTo(0.0f, FlashTime).setEaseType(EaseType.ExpoOut).start();
    }
}
