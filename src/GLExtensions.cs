using UnityEngine;

/// <summary>
/// Draws grid elements (corner outlines of squares) and lines with GL quads.
/// </summary>
public static class GLExtensions {

    /// <summary>
    /// Draw at a specific x,y for a given floating size of the squares and offset by a vector.
    /// </summary>
    /// <param name="x">The grid x coordinate.</param>
    /// <param name="y">The grid y coordinate.</param>
    /// <param name="size">Size of the grid squares.</param>
    /// <param name="ofs">Offset to apply.</param>
    /// <param name="lineLength">Length of the corner lines.</param>
    public static void DrawGridElement(float x, float y, float size, Vector2 ofs, float lineLength) {
        // Example: x = 2, y = 3, size = 10, ofs = (0,0) gives tl (20,30) and br (30,40), so y
        // grows toward the bl/br corners.
        Vector2 tl = new Vector2(x * size, y * size) + ofs;
        Vector2 tr = new Vector2((x + 1.0f) * size, y * size) + ofs;
        Vector2 bl = new Vector2(x * size, (y + 1.0f) * size) + ofs;
        Vector2 br = new Vector2((x + 1.0f) * size, (y + 1.0f) * size) + ofs;
        // Corners are passed in the order bl, br, tl, tr. Inside the four-corner overload, its tl
        // and tr parameters therefore receive these bl and br points.
        DrawGridElement(bl, br, tl, tr, lineLength);
    }
  
    /// <summary>
    /// Draws a grid element around a centre point.
    /// </summary>
    /// <param name="centre">Centre of the element.</param>
    /// <param name="halfSize">Half the size of the square element.</param>
    /// <param name="lineLength">Length of the corner lines.</param>
    public static void DrawGridElement(Vector2 centre, float halfSize, float lineLength) {
        Vector2 tl = centre + new Vector2(-halfSize, -halfSize);
        Vector2 tr = centre + new Vector2(halfSize, -halfSize);
        Vector2 bl = centre + new Vector2(-halfSize, halfSize);
        Vector2 br = centre + new Vector2(halfSize, halfSize);
        DrawGridElement(bl, br, tl, tr, lineLength);
    }
    
    /// <summary>
    /// Draws the corner lines of a grid element.
    /// Uses all four inputs to draw outline with specified line length.
    /// </summary>
    /// <param name="tl">Top left corner (x,y).</param>
    /// <param name="tr">Top right corner (x,y).</param>
    /// <param name="bl">Bottom left corner (x,y).</param>
    /// <param name="br">Bottom right corner (x,y).</param>
    /// <param name="lineLength">Length of the corner lines.</param>
    public static void DrawGridElement(Vector2 tl, Vector2 tr, Vector2 bl, Vector2 br, float lineLength) {

        // Each corner is floored to a whole cell and gets an L shape. A horizontal and a vertical
        // line, each lineLength long, point from the corner into the square.
        float x = 0.0f, y = 0.0f;
        x = Mathf.Floor(bl.x);
        y = Mathf.Floor(bl.y);
        DrawHLine(x, x + lineLength, y);
        // The vertical line starts one cell off the corner, because the horizontal line already
        // fills the corner cell.
        DrawVLine(y + 1, y + lineLength, x);

        x = Mathf.Floor(br.x);
        y = Mathf.Floor(br.y);
        DrawHLine(x - lineLength, x, y);
        DrawVLine(y + 1, y + lineLength, x);

        x = Mathf.Floor(tl.x);
        y = Mathf.Floor(tl.y);
        DrawHLine(x, x + lineLength, y);
        DrawVLine(y - 1, y - lineLength, x);

        x = Mathf.Floor(tr.x);
        y = Mathf.Floor(tr.y);
        DrawHLine(x - lineLength, x, y);
        DrawVLine(y - 1, y - lineLength, x);
    }    

    /// <summary>
    /// Draw a horizontal line.
    /// </summary>
    /// <param name="x1">Start x position.</param>
    /// <param name="x2">End x position.</param>
    /// <param name="y">Y position of the line</param>
    public static void DrawHLine(float x1, float x2, float y) {
        // 7 is GL.QUADS. Each line issues its own Begin/End pair.
        GL.Begin(7); // Quads

        // Ends may arrive in either order. Swapping makes x1 the left end.
        if(x1 > x2) {
            float t = x1;
            x1 = x2;
            x2 = t;
        }

        // note the +1 comes from there being a square at the coordinate

        GL.Vertex3(x1, y + 1, 0.0f);
        // Lines cover whole cells. For example, x1 = 2, x2 = 4, y = 5 gives a quad from (2,5) to
        // (5,6), three cells wide.
        GL.Vertex3(x2 + 1, y + 1, 0.0f);
        GL.Vertex3(x2 + 1, y, 0.0f);
        GL.Vertex3(x1, y, 0.0f);

        GL.End();
    }

    /// <summary>
    /// Draw a vertical line.
    /// </summary>
    /// <param name="y1">Start y position.</param>
    /// <param name="y2">End y position.</param>
    /// <param name="x">X position.</param>
    public static void DrawVLine(float y1, float y2, float x) {
        GL.Begin(7); // Quads

        // Ends may arrive in either order. Swapping makes y1 the lower value.
        if(y1 > y2) {
            float t = y1;
            y1 = y2;
            y2 = t;
        }

        // note the +1 comes from there being a square at the coordinate

        GL.Vertex3(x, y1, 0.0f);
        // For example, y1 = 2, y2 = 4, x = 5 gives a quad from (5,2) to (6,5), three cells tall.
        GL.Vertex3(x + 1, y1, 0.0f);
        GL.Vertex3(x + 1, y2 + 1, 0.0f);
        GL.Vertex3(x, y2 + 1, 0.0f);

        GL.End();
    }
}
