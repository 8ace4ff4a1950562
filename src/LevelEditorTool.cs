using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A level editor tool, on the same object as its palette button. It edits the level data under the
/// pointer for its button's tool type and keeps the editor's runtime level in step:
/// Clear empties a cell, Select picks the top object of a cell, Ground, Player, Target, Crate,
/// BeatTarget and Pivot place their object (painting while dragged), TargetExtended drags a
/// target's end along its row, and the chord link tools join two notes of one column. Beat and Arm
/// are done by PivotAttachmentLevelEditorTool. Every edit marks the level dirty so it is saved.
/// </summary>
public class LevelEditorTool : MonoBehaviour
{
    protected LevelEditorMenuScreen m_levelEditor;
    protected LevelEditorToolButton m_button;

    // The pointer is down on the grid, and where it was last
    private bool m_mouseDown;
    private Vector2I m_lastPosition;

    // Where a drag started, and the object it started on (extended and chord link tools)
    private Vector2I m_dragStart;
    private LevelObjectData m_dragSource;

    protected LevelEditorMenuScreen.Tool ToolType
    {
        get { return m_button.ToolType; }
    }

    protected LevelData LevelData
    {
        get { return m_levelEditor.RuntimeLevel.LevelData; }
    }

    public virtual void Init(LevelEditorMenuScreen levelEditor, LevelEditorToolButton button)
    {
        m_levelEditor = levelEditor;
        m_button = button;
    }

    public virtual void OnToolSelected()
    {
        m_mouseDown = false;
        m_dragSource = null;
        m_levelEditor.SetHintText(null);
    }

    public virtual void OnMouseDown(Vector2I position)
    {
        // A release off the grid never reaches the tool, so each press starts afresh.
        m_mouseDown = true;
        m_lastPosition = position;
        m_dragStart = position;
        m_dragSource = null;

        switch (ToolType)
        {
            case LevelEditorMenuScreen.Tool.Select:
                Select(position);
                break;

            case LevelEditorMenuScreen.Tool.TargetExtended:
            case LevelEditorMenuScreen.Tool.TargetChordLink:
                m_dragSource = LevelData.GetLevelObject(position.x, position.y, LevelObjectData.Type.Target);
                break;

            case LevelEditorMenuScreen.Tool.CrateChordLink:
                m_dragSource = LevelData.GetLevelObject(position.x, position.y, LevelObjectData.Type.Crate);
                break;

            default:
                Paint(position);
                break;
        }
    }

    /// <summary>
    /// Called every frame while the pointer is held on the grid, so only a new cell counts.
    /// </summary>
    public virtual void OnMouseDownMove(Vector2I position)
    {
        if (!m_mouseDown || position.Equals(m_lastPosition))
        {
            return;
        }
        m_lastPosition = position;

        switch (ToolType)
        {
            case LevelEditorMenuScreen.Tool.Select:
            case LevelEditorMenuScreen.Tool.TargetChordLink:
            case LevelEditorMenuScreen.Tool.CrateChordLink:
                break;

            case LevelEditorMenuScreen.Tool.TargetExtended:
                Extend(position);
                break;

            default:
                Paint(position);
                break;
        }
    }

    /// <summary>
    /// Also called when the editor switches away from the tool, with or without a press before it.
    /// </summary>
    public virtual void OnMouseUp(Vector2I position)
    {
        if (!m_mouseDown)
        {
            return;
        }
        m_mouseDown = false;

        switch (ToolType)
        {
            case LevelEditorMenuScreen.Tool.TargetExtended:
                Extend(position);
                break;

            case LevelEditorMenuScreen.Tool.TargetChordLink:
            case LevelEditorMenuScreen.Tool.CrateChordLink:
                Link(position);
                break;
        }

        m_dragSource = null;
    }

    /// <summary>
    /// The edit the clear and placing tools make at a cell.
    /// </summary>
    private void Paint(Vector2I position)
    {
        switch (ToolType)
        {
            case LevelEditorMenuScreen.Tool.Clear:
                Clear(position);
                break;

            case LevelEditorMenuScreen.Tool.Ground:
                PlaceGround(position);
                break;

            case LevelEditorMenuScreen.Tool.Player:
            case LevelEditorMenuScreen.Tool.Target:
            case LevelEditorMenuScreen.Tool.Crate:
            case LevelEditorMenuScreen.Tool.BeatTarget:
            case LevelEditorMenuScreen.Tool.Pivot:
                PlaceObject(position, LevelEditorToolButton.GetLevelObjectDataType(ToolType));
                break;
        }
    }

    /// <summary>
    /// Removes everything in the cell. The chord mates of a removed note are spawned again so
    /// their links are redrawn without it.
    /// </summary>
    private void Clear(Vector2I position)
    {
        LevelData levelData = LevelData;
        if (!levelData.HasAnyLevelObject(position))
        {
            return;
        }

        List<LevelData.Chord> chords = levelData.GetChords(position.x, position.y);
        bool inChord = chords != null && chords.Count > 0;

        LevelObject selected = m_levelEditor.GetSelectedLevelObject();
        if (selected != null && selected.Position.Equals(position))
        {
            m_levelEditor.SetSelectedLevelObject(null);
        }

        m_levelEditor.RemoveAllObjects(position);

        if (inChord)
        {
            Respawn();
        }
    }

    private void Select(Vector2I position)
    {
        List<LevelObject> objects = m_levelEditor.RuntimeLevel.GetObjects(position.x, position.y);
        m_levelEditor.SetSelectedLevelObject(objects.Count > 0 ? objects[objects.Count - 1] : null);
    }

    /// <summary>
    /// Ground is not a level object, so the runtime level is spawned again to show it.
    /// </summary>
    private void PlaceGround(Vector2I position)
    {
        LevelData levelData = LevelData;
        if (levelData.HasLevelObject(position.x, position.y, LevelObjectData.Type.Ground))
        {
            return;
        }

        m_levelEditor.MakeLevelObjectData(position, LevelObjectData.Type.Ground);
        Respawn();
        levelData.IsDirty = true;
    }

    /// <summary>
    /// A cell holds one object of each type, one object that blocks (player, crate, pivot, beat,
    /// arm) and one kind of target. A user level has one player, so placing it moves it. A new
    /// pivot is selected, ready for its beats and arms.
    /// </summary>
    private void PlaceObject(Vector2I position, LevelObjectData.Type type)
    {
        LevelData levelData = LevelData;
        if (levelData.HasLevelObject(position.x, position.y, type))
        {
            return;
        }

        if (IsCollisionType(type) && HasCollisionObject(position))
        {
            return;
        }

        if ((type == LevelObjectData.Type.Target || type == LevelObjectData.Type.BeatTarget) &&
            (levelData.HasLevelObject(position.x, position.y, LevelObjectData.Type.Target) ||
             levelData.HasLevelObject(position.x, position.y, LevelObjectData.Type.BeatTarget)))
        {
            return;
        }

        if (type == LevelObjectData.Type.Player && levelData.HasPlayer())
        {
            RemovePlayers();
        }

        LevelObject levelObject = m_levelEditor.CreateObject(position, type);
        if (type == LevelObjectData.Type.Pivot)
        {
            m_levelEditor.SetSelectedLevelObject(levelObject);
        }

        levelData.IsDirty = true;
    }

    /// <summary>
    /// Dragging a target to the right along its row makes it extended, ending at the pointer's
    /// column; back onto the target or to its left makes it plain again.
    /// </summary>
    private void Extend(Vector2I position)
    {
        TargetLevelObjectData targetData = m_dragSource as TargetLevelObjectData;
        if (targetData == null || position.y != m_dragStart.y)
        {
            return;
        }

        bool extended = position.x > m_dragStart.x;
        if (targetData.IsExtended == extended && (!extended || targetData.ExtendedEndX == position.x))
        {
            return;
        }

        targetData.IsExtended = extended;
        if (extended)
        {
            targetData.ExtendedEndX = position.x;
        }

        Respawn();
        LevelData.IsDirty = true;
    }

    /// <summary>
    /// Joins the note the drag started on with the one it ended on, in the same column: their
    /// chords become one. Joining two notes of one chord again takes the second out of it.
    /// </summary>
    private void Link(Vector2I position)
    {
        if (m_dragSource == null || position.x != m_dragStart.x || position.y == m_dragStart.y)
        {
            return;
        }

        LevelData levelData = LevelData;
        LevelObjectData dest = levelData.GetLevelObject(position.x, position.y, m_dragSource.ObjectType);
        if (dest == null)
        {
            return;
        }

        LevelData.Chord sourceChord = levelData.GetChord(m_dragSource);
        LevelData.Chord destChord = levelData.GetChord(dest);
        if (sourceChord != null && sourceChord == destChord)
        {
            levelData.RemoveLevelObjectFromChord(dest);
        }
        else if (destChord != null)
        {
            levelData.RemoveChord(destChord);
            if (sourceChord == null)
            {
                sourceChord = levelData.MakeChord();
                sourceChord.Ids.Add(m_dragSource.Id);
            }
            sourceChord.Ids.AddRange(destChord.Ids);
        }
        else
        {
            levelData.MakeChord(m_dragSource, dest);
        }

        Respawn();
        levelData.IsDirty = true;
    }

    /// <summary>
    /// Rebuilds the runtime level from the data, as picking a level does, and keeps the selection.
    /// Used where the objects cannot redraw themselves: ground, chord links and extended targets.
    /// </summary>
    private void Respawn()
    {
        RuntimeLevel runtimeLevel = m_levelEditor.RuntimeLevel;
        LevelData levelData = runtimeLevel.LevelData;

        LevelObject selected = m_levelEditor.GetSelectedLevelObject();
        string selectedId = selected != null ? selected.Data.Id : null;

        runtimeLevel.Clear(true);
        runtimeLevel.LevelData = levelData;
        runtimeLevel.Spawn(false);

        m_levelEditor.SetSelectedLevelObject(selectedId != null ? runtimeLevel.FindObjectById(selectedId) : null);
    }

    private void RemovePlayers()
    {
        LevelData levelData = LevelData;
        for (int x = 0; x < LevelData.X_SIZE; ++x)
        {
            for (int y = 0; y < LevelData.Y_SIZE; ++y)
            {
                if (levelData.HasLevelObject(x, y, LevelObjectData.Type.Player))
                {
                    levelData.RemoveLevelObject(x, y, LevelObjectData.Type.Player);
                }
            }
        }
    }

    /// <summary>
    /// True when the cell holds a player, crate, pivot, beat or arm.
    /// </summary>
    protected bool HasCollisionObject(Vector2I position)
    {
        List<LevelObjectData> objects = LevelData.GetLevelObjects(position.x, position.y);
        for (int i = 0; i < objects.Count; ++i)
        {
            if (IsCollisionType(objects[i].ObjectType))
            {
                return true;
            }
        }
        return false;
    }

    private static bool IsCollisionType(LevelObjectData.Type type)
    {
        return type == LevelObjectData.Type.Player ||
            type == LevelObjectData.Type.Crate ||
            type == LevelObjectData.Type.Pivot ||
            type == LevelObjectData.Type.Beat ||
            type == LevelObjectData.Type.Arm;
    }
}
