/*
 * Exposes one Call method that invokes the UnityEvent handlers set in the Inspector.
 */
using UnityEngine;
using UnityEngine.Events;

public class MethodCallProxy : MonoBehaviour
{
    [SerializeField]
    private UnityEvent m_handlers;

    public void Call()
    {
        m_handlers.Invoke();
    }
}
