using UnityEngine;

/// <summary>
/// Marks a piece of UI that fades in and out with the level intro and outro. LevelController and
/// HudManager drive its CanvasGroup.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class UIFader : MonoBehaviour
{
    private CanvasGroup m_canvasGroup;

    /// <summary>
    /// The CanvasGroup on this object. Looked up on first use, as callers may ask before this
    /// object has woken.
    /// </summary>
    public CanvasGroup CanvasGroup
    {
        get
        {
            if (m_canvasGroup == null)
            {
                m_canvasGroup = GetComponent<CanvasGroup>();
            }
            return m_canvasGroup;
        }
    }
}
