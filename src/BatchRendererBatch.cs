using UnityEngine;

public class BatchRendererBatch
{
    public int Add(SpriteRenderer spriteRenderer) { return -1; }
    public void SetVisible(int handle, bool visible) { }
    public void SetAlpha(int handle, float alpha) { }
    public Prime31.ZestKit.ITween<float> AlphaTo(int handle, float from, float to, float duration) { return null; }
    public void SetColour(int handle, Color colour) { }
    public void RefreshPosition(int handle) { }
}
