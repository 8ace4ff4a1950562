using UnityEngine;

public class LoopFx : MonoBehaviour
{
    public bool IsEnabled { get; set; }
    public bool IsAlive { get { return false; } }
    public void Trigger() { }
    public void Stop() { }
}
