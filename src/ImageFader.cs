/*
 * Shows or hides a UI Image by tweening its alpha over 0.3 seconds with ZestKit, keeping the
 * GameObject inactive while hidden.
 */
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Image))]
public class ImageFader : MonoBehaviour
{
    [SerializeField]
    private Image m_image;

    public void Awake()
    {
        // Starts hidden, so the image appears only after FadeIn.
        gameObject.SetActive(false);
    }

    public void FadeIn()
    {
        gameObject.SetActive(true);
        Color color = m_image.color;
        // Zeroing alpha before activation avoids a visible opaque frame before the tween's first
        // update.
        color.a = 0f;
        m_image.color = color;
        m_image.ZKalphaTo(1f, 0.3f).setFrom(0f).start();
    }

    public void FadeOut()
    {
        gameObject.SetActive(true);
        // Always fades from fully opaque, then deactivates once the tween completes.
        m_image.ZKalphaTo(0f, 0.3f).setFrom(1f).setCompletionHandler(_ => gameObject.SetActive(false)).start();
    }
}
