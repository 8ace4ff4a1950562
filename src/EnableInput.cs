/*
 * On start, broadcasts the inspector-set Enable flag as an EnableInput event.
 */
using UnityEngine;

public class EnableInput : MonoBehaviour
{
    public bool Enable = false;

    public void Start()
    {
        EventManager.Instance.BroadcastEvent(EventManager.Event.EnableInput, Enable);
    }
}
