using UnityEngine;

public class CameraShakeController : MonoBehaviour
{
    public enum Intensity { Low, Medium, High }
    public static CameraShakeController Instance { get; private set; }
    public void Play(Intensity intensity) { }
}
