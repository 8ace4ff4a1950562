using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Clicks the Button on this object from code, as a pointer click would, so a button that is not
/// interactable stays unclicked.
/// </summary>
[RequireComponent(typeof(Button))]
public class ButtonClick : MonoBehaviour
{
    public void Click()
    {
        EventSystem.current.ClickGameObject(gameObject);
    }
}
