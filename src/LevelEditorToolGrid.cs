/*
 * Draws a grid over this UI rect with immediate-mode GL after camera renders, for the main camera
 * only and only while m_enabled is set. Each pass tints a private copy of the material with the
 * current colour set's grid colour and the serialized alpha. It then converts the rect to screen
 * pixels and hands its centre, half width and a screen-scaled thickness to
 * GLExtensions.DrawGridElement.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
public class LevelEditorToolGrid : MonoBehaviour
{
	[SerializeField]
	private Material m_material;

	[SerializeField]
	private bool m_enabled;

	[SerializeField]
	private float m_lineLength = 10f;

	[SerializeField]
	private Color m_colour = Color.white;

	[SerializeField]
	private ColourSet.ColourType m_gridColourType;

	private Material m_mat;
	private Canvas m_canvas;

	private void Awake()
	{
		m_mat = new Material(m_material);

		m_canvas = gameObject.GetComponentInParent<Canvas>();

		enabled = true;
	}

	private void OnDestroy()
	{
		// The material made in Awake is this component's own, so it goes with it.
		DestroyImmediate(m_mat);
	}

	private void OnRenderObject()
	{
		if (!m_material || !m_enabled)
		{
			return;
		}

		Camera cam = Camera.current;
		if (cam != Camera.main)
        {
			return;
        }

		GL.PushMatrix();

		// Reset background shader colour to the set colourset
		Color bgColour = Singleton<PackManager>.Instance.CurrentColourSet.GetColour(m_gridColourType);
		bgColour.a = m_colour.a;
		m_mat.color = bgColour;

		m_mat.SetPass(0);

		GL.LoadPixelMatrix();

		RectTransform rectTransform = transform as RectTransform;
		Rect rect = rectTransform.rect;

		// Scale relative to the canvas
		float scale = transform.lossyScale.x / m_canvas.transform.lossyScale.x;
		scale *= m_canvas.scaleFactor;

		Vector2 size = new Vector2(rect.width, rect.height) * scale;

		Vector2 canvasWorldPos = new Vector2(transform.position.x, transform.position.y);
		canvasWorldPos = cam.WorldToScreenPoint(canvasWorldPos);

		// Thickness scales with screen width; for example, m_lineLength 10 on a 1280-pixel-wide
		// screen gives 10 * 1280 / 2560 = 5.
		float thickness = m_lineLength * Screen.width / 2560f;
		GLExtensions.DrawGridElement(canvasWorldPos, size.x * 0.5f, thickness);

		GL.PopMatrix();
	}
}
