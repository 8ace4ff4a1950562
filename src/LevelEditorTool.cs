using UnityEngine;

/// <summary>
/// A level editor tool: edits the level under the pointer.
/// </summary>
public class LevelEditorTool : MonoBehaviour
{
    public virtual void Init(LevelEditorMenuScreen levelEditor, LevelEditorToolButton button)
    {
    }

    public virtual void OnToolSelected()
    {
    }

    public virtual void OnMouseDown(Vector2I position)
    {
    }

    public virtual void OnMouseDownMove(Vector2I position)
    {
    }

    public virtual void OnMouseUp(Vector2I position)
    {
    }
}
