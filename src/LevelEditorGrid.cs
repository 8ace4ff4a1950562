/*
 * Draws a grid of LevelData.X_SIZE by LevelData.Y_SIZE cell markers in screen pixels with
 * immediate-mode GL, then draws highlighted cells again in a second colour. Callers fill the
 * highlight list, toggle visibility, and start the FadeIn or FadeOut clips on the Animation that
 * Init fetches. Init must run before Flash or OnStartAnimateOut. Both colours come from the pack
 * manager's current colour set, with alpha taken from m_alpha.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class LevelEditorGrid : MonoBehaviour
{
    [SerializeField]
    Material m_material;
    [SerializeField]
    Canvas m_canvas;
    [SerializeField]
    ColourSet.ColourType m_gridColourType;
    [SerializeField]
    ColourSet.ColourType m_highlightColourType;
    [SerializeField]
    float m_lineLength = 10f;
    [SerializeField, HideInInspector]
    float m_alpha = 1f;

    /// <summary>
    /// A per-instance copy, so setting its colour each frame leaves the shared m_material asset
    /// unchanged.
    /// </summary>
    Material m_mat;
    List<Vector2I> m_highlights = new List<Vector2I>(32);
    Action m_fadeCompleteHandler;
    Animation m_animation;
    bool m_visible = false;
    bool m_animatingOut = false;

    public void Init()
    {
        m_animation = GetComponent<Animation>();
    }
    
    public void ResetHighlights()
    {
        m_highlights.Clear();
    }

    public void AddHighlight(Vector2I pos)
    {
        m_highlights.Add(pos);
    }

    public void SetVisible(bool visible)
    {
        m_visible = visible;
    }

    public void Flash()
    {
        m_animatingOut = false;
        m_animation.Play("FadeIn");
    }

    public void OnStartAnimateOut()
    {
        m_animation.Play("FadeOut");
        m_animatingOut = true;
    }

    void Awake()
    {
        m_mat = new Material(m_material);
        enabled = true;
    }

    void OnDestroy()
    {
        // The material made in Awake is this component's own, so it goes with it.
        DestroyImmediate(m_mat);
    }
    
    void OnRenderObject()
    {
        // After a fade-out starts, the grid keeps drawing only while the clip is still playing.
        // Once it ends, nothing is drawn until Flash clears the flag.
        if (m_animatingOut)
        {
            if (!m_animation.isPlaying)
                return;
        }

        if (m_material == null || !m_visible)
            return;

        // OnRenderObject runs once per rendering camera, so drawing is limited to the main camera.
        if (Camera.current != Camera.main)
            return;

        GL.PushMatrix();

        ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        Color gridColour = colourSet.GetColour(m_gridColourType);
        gridColour.a = m_alpha;
        m_mat.color = gridColour;
        m_mat.SetPass(0);

        GL.LoadPixelMatrix();

        var tr = transform as RectTransform;

        Rect rect = tr.rect;

        // Converts the rect's local units to screen pixels. For example, equal lossy scales and a
        // canvas scaleFactor of 2 turn a 500-unit rect into 1000 pixels.
        float scaleFactor = transform.lossyScale.x / m_canvas.transform.lossyScale.x * m_canvas.scaleFactor;
        Vector2 gridSize = new Vector2(rect.width, rect.height) * scaleFactor;
        Vector2 centreOffset = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f) - gridSize * 0.5f;

        float tileSize = gridSize.x / LevelData.X_SIZE;
        // Line length is authored for a 2560-pixel-wide screen. The default 10 becomes 5 on a
        // 1280-wide screen.
        float lineLength = m_lineLength * Screen.width / 2560f;

        for (int i = 0; i < LevelData.Y_SIZE; i++)
        {
            for (int j = 0; j < LevelData.X_SIZE; j++)
            {
                // The pixel matrix has its origin at the bottom-left, so rows are flipped; i = 0
                // maps to row Y_SIZE - 1.
                int row = LevelData.Y_SIZE - i - 1;

                GLExtensions.DrawGridElement(j, row, tileSize, centreOffset, lineLength);
            }
        }

        for (int i = 0; i < m_highlights.Count; i++)
        {
            Vector2I h = m_highlights[i];
            // Highlights outside the grid are skipped rather than drawn off the board.
            if (h.x >= 0 && h.x < LevelData.X_SIZE && h.y >= 0 && h.y < LevelData.Y_SIZE)
            {
                Color highlightColour = colourSet.GetColour(m_highlightColourType);
                highlightColour.a = m_alpha;
                m_mat.color = highlightColour;
                m_mat.SetPass(0);

                GLExtensions.DrawGridElement(h.x, LevelData.Y_SIZE - h.y - 1, tileSize, centreOffset, lineLength);
            }
        }

        GL.PopMatrix();
    }
}
