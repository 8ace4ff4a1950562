using UnityEngine;

/// <summary>
/// Arm or beat piece attached to a pivot. It always blocks movement and rotates with its parent
/// pivot.
/// </summary>
public abstract class PivotAttachmentLevelObject : LevelObject
{
    private PivotLevelObject m_parentPivot;

    public override bool IsCollision {
        get
        {
            return true;
        }
    }

    public PivotLevelObject ParentPivot {   // Gets the drum pivot the attachment is attached to
        get
        {
            return m_parentPivot;
        }
    }

    /// <summary>
    /// A push along X is accepted only when the attachment is directly above or below the pivot,
    /// and a push along Y only when it is beside it. The push is therefore always tangential to the
    /// arm, which turns the pivot.
    /// </summary>
    public bool CanPushPivotAttachment(Vector2I delta) {    // Determines whether or not we can push the attachment with the specified delta
        Vector2I pivotPos = ParentPivot.Position;
        if (delta.x == 1 || delta.x == -1) {
            return pivotPos.x == Position.x;
        }

        return pivotPos.y == Position.y;
    }

    /// <summary>
    /// Called after the pivot rotates the transform, so the batched sprite follows the new world
    /// position.
    /// </summary>
    public virtual void Refresh() { // Refreshes the attachment (used when the drum pivot's orientation has changed.
        if (m_batchHandle != -1) {
            m_batch.RefreshPosition(m_batchHandle);
        }
    }

    public override void OnPreDestroy() {   //<!-- LevelObject -->
        base.OnPreDestroy();
        ParentPivot.OnPivotAttachmentDestroyed(Data.Id);
    }

    public void SetParentPivot(PivotLevelObject parentPivot) {  // Sets the parent pivot
        Debug.Assert(parentPivot != null);
        m_parentPivot = parentPivot;
        Vector2I pivotArmVector = m_parentPivot.Position - Position;
        // The angle of the pivot arm from the left direction, signed by its Y component, sets the
        // sprite facing. For example, a pivot one cell to the left gives 0° and one cell above
        // gives 90°.
        float angle = Mathf.Acos(pivotArmVector.Dot(Vector2I.left)) * Mathf.Rad2Deg * Mathf.Sign(pivotArmVector.y);
        transform.rotation = Quaternion.Euler(0, 0, angle);
    }

    private void Awake() {
        SpriteRenderer[] sprites = GetComponentsInChildren<SpriteRenderer>();
        ColourSet colourSet = PackManager.Instance.CurrentColourSet;
        for (int i = 0; i < sprites.Length; i++)
        {
            sprites[i].color = colourSet.CrateDefaultColour;
        }
    }
}
