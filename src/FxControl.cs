using UnityEngine;

public class FxControl : MonoBehaviour
{
    public void DisableFxImmediate() { }
}
