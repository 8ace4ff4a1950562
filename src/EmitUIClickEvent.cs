/*
 * Broadcasts a UIClick event with no payload each time the Button on this GameObject is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

public class EmitUIClickEvent : MonoBehaviour {

    public void Emit() {
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.UIClick, null);
    }

    void Start() {
        var button = GetComponent<Button>();
        button.onClick.AddListener(Emit);
    }
}
