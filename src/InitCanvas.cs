using UnityEngine;

/// <summary>
/// Once the canvas is initialised, scales the UI root with the main camera's CameraScaler
/// and assigns the main camera to the canvas.
/// </summary>
[ExecuteInEditMode]
public class InitCanvas : MonoBehaviour {

    /// <summary>
    /// Optional. It falls back to this canvas's own RectTransform.
    /// </summary>
    [SerializeField]
    RectTransform m_uiRoot;

    /// <summary>
    /// Because of ExecuteInEditMode, this also runs in the editor.
    /// </summary>
    void Awake() {
        ApplyScale();
    }

    /// <summary>
    /// Sets up the assigned canvases camera with the CameraScaler.
    /// </summary>
    void ApplyScale() {
        Camera cam = Camera.main;

        // Bail if no camera...
        if(cam == null) {
            // Without a main camera nothing is scaled and the canvas camera is left unchanged.
            return;
        }

        var canvas = GetComponent<Canvas>();

        // If the root hasn't been assigned previously, get it now.
        if(m_uiRoot == null) {
            m_uiRoot = canvas.transform as RectTransform;
        }

        // Apply the scaling transform and collect the canvas scaler for reference resolution.
        var scaler = cam.GetComponent<CameraScaler>();
        var canvasScaler = GetComponent<UnityEngine.UI.CanvasScaler>();
        // Requires a CameraScaler on the main camera and a CanvasScaler here, whose reference
        // height is handed to it.
        scaler.ScaleUI(m_uiRoot, canvasScaler.referenceResolution.y);

        // Apply the correct camera.
        canvas.worldCamera = cam;
    }
}
