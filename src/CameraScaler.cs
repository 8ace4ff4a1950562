using UnityEngine;

public class CameraScaler : MonoBehaviour
{
    public void ScaleUI(RectTransform uiRoot, float referenceHeight) { }
}
