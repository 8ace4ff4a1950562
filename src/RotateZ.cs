using UnityEngine;

public class RotateZ : MonoBehaviour
{
    // Rotate speed
    [SerializeField]
    private float m_speed = 1.0f;

    private void Update()
    {
        // Rotate z-axis based on time
        float rotation = Mathf.Repeat(Time.time * m_speed, 360);
        transform.rotation = Quaternion.Euler(0, 0, rotation);
    }
}
