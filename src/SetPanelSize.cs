/*
 * Sets this panel's height to the assigned canvas RectTransform's height once at Start, in edit
 * mode too, keeping its width; nothing happens without a main camera.
 */
using UnityEngine;

[ ExecuteInEditMode ]
public class SetPanelSize : MonoBehaviour
{
    [ SerializeField ]
    private RectTransform m_parentCanvas = null;

    private void Start()
    {
        ApplyScale();
    }

    private void ApplyScale()
    {
        if ( Camera.main == null )
        {
            return;
        }

        var rectTransform = transform as RectTransform;

        var size = rectTransform.sizeDelta;

        size.y = m_parentCanvas.sizeDelta.y;

        rectTransform.sizeDelta = size;
    }
}
