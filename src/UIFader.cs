using UnityEngine;

public class UIFader : MonoBehaviour
{
    public CanvasGroup CanvasGroup { get { return GetComponent<CanvasGroup>(); } }
}
