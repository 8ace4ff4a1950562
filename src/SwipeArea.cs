using UnityEngine;

/// <summary>
/// Screen area in which touch swipes must begin.
/// </summary>
public class SwipeArea : MonoBehaviour
{
    public bool IsPointerInside
    {
        get { return false; }
    }
}
