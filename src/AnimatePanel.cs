/*
 * Each frame after all updates, including in edit mode, places this RectTransform at serialized
 * fractions of its own size; for example, a horizontal value of 0.5 on a 400-wide rect gives x =
 * 200.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimatePanel : MonoBehaviour
{
    [SerializeField]
    [HideInInspector]
    private float m_verticalPosition = 0.0f;

    [SerializeField]
    [HideInInspector]
    private float m_horizontalPosition = 0.0f;

    private RectTransform m_rt = null;

    // Use this for initialization
    void Start()
    {
        m_rt = transform as RectTransform;
    }

    void LateUpdate()
    {
        // Only x and y are replaced, so the anchoredPosition is read first and the whole struct is
        // written back.
        var pos = m_rt.anchoredPosition;
        pos.x = m_horizontalPosition * m_rt.rect.width;
        pos.y = m_verticalPosition * m_rt.rect.height;
        m_rt.anchoredPosition = pos;
    }
}
