using UnityEngine;

/// <summary>
/// Clicks the Button on this object from code.
/// </summary>
public class ButtonClick : MonoBehaviour
{
    public void Click()
    {
    }
}
