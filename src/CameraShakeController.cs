using System.Collections;
using UnityEngine;

/// <summary>
/// Sits on the camera and shakes it briefly (countdown beats, stars). The shake dies away and the
/// camera ends exactly where it started.
/// </summary>
public class CameraShakeController : MonoBehaviour
{
    /// <summary>
    /// How hard to shake.
    /// </summary>
    public enum Intensity
    {
        Low,
        Medium,
        High,
    }

    [SerializeField] private float m_duration = 0.2f;       // Seconds a shake lasts.
    [SerializeField] private float m_lowAmount = 0.05f;     // Largest offset, in world units, per intensity.
    [SerializeField] private float m_mediumAmount = 0.1f;
    [SerializeField] private float m_highAmount = 0.2f;

    private Vector3 m_restPosition;
    private Coroutine m_shake;

    /// <summary>
    /// The shake controller in the scene.
    /// </summary>
    public static CameraShakeController Instance { get; private set; }

    /// <summary>
    /// Shakes the camera. A shake already running starts again from the same resting place.
    /// </summary>
    public void Play(Intensity intensity)
    {
        if (m_shake != null)
        {
            StopCoroutine(m_shake);
        }
        else
        {
            m_restPosition = transform.localPosition;
        }
        m_shake = StartCoroutine(Shake(GetAmount(intensity)));
    }

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnDisable()
    {
        // A shake cut short still puts the camera back.
        if (m_shake != null)
        {
            m_shake = null;
            transform.localPosition = m_restPosition;
        }
    }

    private float GetAmount(Intensity intensity)
    {
        switch (intensity)
        {
            case Intensity.Medium:
                return m_mediumAmount;
            case Intensity.High:
                return m_highAmount;
            default:
                return m_lowAmount;
        }
    }

    /// <summary>
    /// Random offsets that shrink to nothing over the duration, then the resting position.
    /// </summary>
    private IEnumerator Shake(float amount)
    {
        for (float timer = 0f; timer < m_duration; timer += Time.deltaTime)
        {
            float strength = amount * (1f - timer / m_duration);
            Vector3 offset = new Vector3(Random.Range(-strength, strength), Random.Range(-strength, strength), 0f);
            transform.localPosition = m_restPosition + offset;
            yield return null;
        }

        transform.localPosition = m_restPosition;
        m_shake = null;
    }
}
