using I2.Loc;
using UnityEngine;

/// <summary>
/// Editor tool that attaches a beat or an arm to a pivot: a click on a free cell next to a pivot
/// adds the attachment to that pivot's data, spawns it, and lets the pivot take it in. When no
/// pivot, or more than one with none selected, is next to the cell, a hint asks for one.
/// </summary>
public abstract class PivotAttachmentLevelEditorTool : LevelEditorTool
{
    private const string SelectPivotHintTerm = "LevelEditor/Hint/SelectPivot";

    private static readonly Vector2I[] s_directions = { Vector2I.up, Vector2I.down, Vector2I.left, Vector2I.right };

    /// <summary>
    /// Beat or Arm.
    /// </summary>
    protected abstract LevelObjectData.Type AttachmentType { get; }

    public override void OnMouseDown(Vector2I position)
    {
        base.OnMouseDown(position);

        // The cell must be free of anything that blocks; a beat may sit on a beat target.
        if (HasCollisionObject(position))
        {
            return;
        }

        PivotLevelObject pivot = FindPivot(position);
        if (pivot == null)
        {
            m_levelEditor.SetHintText(LocalizationManager.GetTermTranslation(SelectPivotHintTerm));
            return;
        }

        PivotLevelObjectData pivotData = (PivotLevelObjectData)pivot.Data;
        if (AttachmentType == LevelObjectData.Type.Beat && !pivotData.CanAddBeat())
        {
            return;
        }

        PivotAttachmentLevelObjectData attachmentData = pivotData.AddAttachment(AttachmentType);
        m_levelEditor.CreateObject(position, attachmentData);

        // The pivot finds its attachments by id, parents them and puts them on their cells.
        pivot.OnPostSpawn();

        m_levelEditor.SetHintText(null);
        LevelData.IsDirty = true;
    }

    /// <summary>
    /// The pivot next to the cell (up, down, left or right). With several, the selected one, if it
    /// is among them.
    /// </summary>
    private PivotLevelObject FindPivot(Vector2I position)
    {
        RuntimeLevel runtimeLevel = m_levelEditor.RuntimeLevel;
        PivotLevelObject selected = m_levelEditor.GetSelectedLevelObject() as PivotLevelObject;

        PivotLevelObject found = null;
        int numFound = 0;
        for (int i = 0; i < s_directions.Length; ++i)
        {
            PivotLevelObject pivot = runtimeLevel.GetObjectOfType(position + s_directions[i], LevelObjectData.Type.Pivot) as PivotLevelObject;
            if (pivot == null)
            {
                continue;
            }

            if (pivot == selected)
            {
                return pivot;
            }

            found = pivot;
            ++numFound;
        }

        return numFound == 1 ? found : null;
    }
}
