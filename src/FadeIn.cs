/*
 * Fades this object's CanvasGroup from alpha 0 to 1 over m_fadeTime seconds, then disables itself
 * so that Update stops.
 */
using UnityEngine;

public class FadeIn : MonoBehaviour {
    [SerializeField]
    protected float m_fadeTime = 1.0f;

    private float m_timer;

    private CanvasGroup m_canvasGroup;

    void Awake() {
        m_canvasGroup = GetComponent<CanvasGroup>();
        m_canvasGroup.alpha = 0.0f; // start with alpha 0
    }


    void Update() {

        m_timer += Time.deltaTime;
        if(m_timer > m_fadeTime) {
            m_timer = m_fadeTime;
            enabled = false;
        }

        // For example, a fade time of 1 and a timer of 0.25 give an alpha of 0.25.
        float t = m_timer / m_fadeTime;
        m_canvasGroup.alpha = t;
    }
}
