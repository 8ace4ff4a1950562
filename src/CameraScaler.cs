using UnityEngine;

/// <summary>
/// Sits on the main camera and fits the UI to the screen: a UI laid out for a reference height is
/// scaled so that height fills the screen.
/// </summary>
public class CameraScaler : MonoBehaviour
{
    /// <summary>
    /// Scales the UI root so its reference height spans the screen height.
    /// </summary>
    public void ScaleUI(RectTransform uiRoot, float referenceHeight)
    {
        float scale = Screen.height / referenceHeight;
        uiRoot.localScale = new Vector3(scale, scale, 1f);
    }
}
