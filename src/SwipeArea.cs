using UnityEngine;

/// <summary>
/// A screen area on a UI rect in which touch swipes must begin. While enabled it is the swipe
/// controller's area, so a touch that starts elsewhere (over the HUD buttons, say) moves nothing.
/// </summary>
public class SwipeArea : MonoBehaviour
{
    private RectTransform m_rectTransform;
    private Canvas m_canvas;

    /// <summary>
    /// True while the first touch is inside the rect. Worked out when asked, because the swipe
    /// controller reads it on the frame the touch begins.
    /// </summary>
    public bool IsPointerInside
    {
        get
        {
            if (Input.touchCount == 0)
            {
                return false;
            }

            // A screen-space overlay canvas takes no camera.
            Camera canvasCamera = null;
            if (m_canvas != null && m_canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                canvasCamera = m_canvas.worldCamera;
            }

            return RectTransformUtility.RectangleContainsScreenPoint(m_rectTransform, Input.touches[0].position, canvasCamera);
        }
    }

    private void Awake()
    {
        m_rectTransform = (RectTransform)transform;
        m_canvas = GetComponentInParent<Canvas>();
    }

    private void OnEnable()
    {
        PlayerController.Instance.SwipeController.SetSwipeArea(this);
    }

    private void OnDisable()
    {
        // Clears the area only if it is still this one. The controller may already be gone when
        // everything is torn down.
        PlayerController playerController = PlayerController.Instance;
        if (playerController != null)
        {
            playerController.SwipeController.ClearSwipeArea(this);
        }
    }
}
