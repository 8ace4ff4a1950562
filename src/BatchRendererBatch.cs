using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// One batch of the BatchRenderer: the sprites added to it, each known by the handle Add returned,
/// with the colour and visibility of its batched copy. Building the batch takes each sprite's
/// placement; RefreshPosition takes it again after the sprite moved.
/// </summary>
public class BatchRendererBatch
{
    /// <summary>
    /// The batched copy of one sprite.
    /// </summary>
    private class Item
    {
        public SpriteRenderer Sprite;
        public bool Visible = true;
        public Color Colour;
        public Vector3 Position;
        public Quaternion Rotation;
        public Vector3 Scale;
    }

    private List<Item> m_items = new List<Item>();
    private bool m_built;   // Built since the last RemoveAll.

    internal BatchRendererBatch()
    {
    }

    /// <summary>
    /// Adds a sprite (its object may be inactive: the batch still draws it) and returns its
    /// handle. The copy starts visible, in the sprite's current colour. Only before BuildMesh.
    /// </summary>
    public int Add(SpriteRenderer spriteRenderer)
    {
        Debug.Assert(spriteRenderer != null);
        // A built batch is locked until RemoveAll.
        Debug.Assert(!m_built);

        Item item = new Item();
        item.Sprite = spriteRenderer;
        item.Colour = spriteRenderer.color;
        Capture(item);
        m_items.Add(item);
        return m_items.Count - 1;
    }

    /// <summary>
    /// Shows or hides the batched copy of one sprite.
    /// </summary>
    public void SetVisible(int handle, bool visible)
    {
        m_items[handle].Visible = visible;
    }

    /// <summary>
    /// Sets the alpha of the batched copy, keeping its colour.
    /// </summary>
    public void SetAlpha(int handle, float alpha)
    {
        m_items[handle].Colour.a = alpha;
    }

    /// <summary>
    /// A tween of the copy's alpha from one value to another; the caller starts it.
    /// </summary>
    public ITween<float> AlphaTo(int handle, float from, float to, float duration)
    {
        Item item = m_items[handle];
        ITween<float> tween = new FloatTween(() => item.Colour.a, (float alpha) => item.Colour.a = alpha, to, duration);
        return tween.setFrom(from);
    }

    /// <summary>
    /// Sets the colour of the batched copy.
    /// </summary>
    public void SetColour(int handle, Color colour)
    {
        m_items[handle].Colour = colour;
    }

    /// <summary>
    /// Takes the sprite's current position, rotation and scale into its batched copy.
    /// </summary>
    public void RefreshPosition(int handle)
    {
        Capture(m_items[handle]);
    }

    /// <summary>
    /// Builds the batch from its sprites as placed now.
    /// </summary>
    internal void BuildMesh()
    {
        for (int i = 0; i < m_items.Count; ++i)
        {
            Capture(m_items[i]);
        }
        m_built = true;
    }

    /// <summary>
    /// Forgets every sprite; the handles given out are no longer valid.
    /// </summary>
    internal void RemoveAll()
    {
        m_items.Clear();
        m_built = false;
    }

    private static void Capture(Item item)
    {
        // The sprite may have been destroyed with its level since it was added.
        if (item.Sprite == null)
        {
            return;
        }
        Transform transform = item.Sprite.transform;
        item.Position = transform.position;
        item.Rotation = transform.rotation;
        item.Scale = transform.lossyScale;
    }
}
