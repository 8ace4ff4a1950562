/*
 * Rotating pivot that owns a set of attachments, beats first and then arms, and turns them as one
 * piece while keeping the level grid in step. Spawn caches the pivot data. OnPostSpawn then looks
 * up every attachment by id, parents it to the pivot and stores it in one array. Moves are planned
 * with GetDestRotation and CanPushPivot, animated through SetRotation and committed with
 * UpdateAttachments, which reads each attachment's rotated world position back into the level and
 * recolours nearby beat targets.
 */
using System;
using System.Collections.Generic;
using Prime31.ZestKit;
using UnityEngine;

public class PivotLevelObject : LevelObject
{
    /// <summary>
    /// Assigned in Spawn and read by SetupAttachments, so attachments cannot be set up before Spawn
    /// has run.
    /// </summary>
    [NonSerialized] private PivotLevelObjectData m_pivotData;   // Cached pivot specific data
    /// <summary>
    /// Beats fill the first BeatIds.Count slots and arms fill the rest. The loops over this array
    /// expect SetupAttachments to have run first.
    /// </summary>
    private PivotAttachmentLevelObject[] m_attachments; // The attachments to this pivot

    public PivotAttachmentLevelObject[] Attachments {
        get
        {
            return m_attachments;
        }
    }

    public override bool IsCollision {
        get
        {
            return true;
        }
    }

    public override void Spawn(LevelObjectData data, GameObject root, int x, int y, RuntimeLevel runtimeLevel) {
        base.Spawn(data, root, x, y, runtimeLevel);
        // The cast runs after base.Spawn has placed the object. Data of any other type throws
        // InvalidCastException here.
        m_pivotData = (PivotLevelObjectData)data;
    }

    public override void OnPostSpawn() {
        base.OnPostSpawn();
        // Attachments are found by id through the runtime level, so this is done after spawning,
        // when those objects can be looked up.
        SetupAttachments();
    }

    public void OnPivotAttachmentDestroyed(string id) {
        // Rebuilds the whole array from the pivot data's id lists, then recommits positions
        // through UpdateAttachments.
        SetupAttachments();
    }

    public void UpdateAttachments(Quaternion rotation, bool refresh = true) { // Updates attachments using the specified pivot orientation.
        // Rotating the pivot moves the attachments because they are its children. The batch
        // refresh is skipped here because the loop below refreshes each attachment itself.
        SetRotation(rotation, false);
        for (int i = 0; i < Attachments.Length; i++) {
            PivotAttachmentLevelObject attachment = Attachments[i];
            // FromWorld rounds the rotated world position to a grid cell, so the level's record
            // follows the arm on screen.
            var attachmentPosition = Vector2I.FromWorld(attachment.transform.position);
            
            // Update the position of the attachment in the level.
            m_runtimeLevel.SetObjectPosition(attachment, attachmentPosition, false);
            
            // Update the batch rendering position if required.
            if (refresh) {
                attachment.Refresh();    
            }
        }

        // With refresh false, only level cells are updated; batch positions and beat target
        // colours are left alone.
        if (!refresh) {
            return;
        }

        // Visits the 3x3 block around the pivot, clamped to 0–15 on each axis. For example, a
        // pivot at (0,7) checks x 0–1 and y 6–8.
        for (int y = Mathf.Clamp(Position.y - 1, 0, 15); y <= Mathf.Clamp(Position.y + 1, 0, 15); y++) {
            for (int x = Mathf.Clamp(Position.x - 1, 0, 15); x <= Mathf.Clamp(Position.x + 1, 0, 15); x++) {
                var position = new Vector2I(x, y);
                var target = m_runtimeLevel.GetObjectOfType(position, LevelObjectData.Type.BeatTarget) as BeatTargetLevelObject;
                if (target) {
                    target.UpdateColour();
                }
            }
        }   
    }

    public override void StartIntroOutroAnim(string anim) {
        base.StartIntroOutroAnim(anim);
        // Attachments move up to the pivot's own parent so the pivot's animation does not carry
        // them; StopIntroOutroAnim puts them back.
        UnparentAttachments();
    }

    public override void StopIntroOutroAnim(bool intro) {
        base.StopIntroOutroAnim(intro);
        ReparentAttachments();
    }

    public Quaternion GetDestRotation(PivotAttachmentLevelObject pivotAttachment, Vector2I delta, ref float angle, ref bool clockwise) {
        Debug.Assert(pivotAttachment.ParentPivot == this);

        // The default is angle -90 with clockwise false. Example: pivot at (4,4), attachment at
        // (4,3), delta (1,0). Delta.x is 1 and the attachment's y equals 4-1, so the first case
        // sets clockwise true and angle 90.
        angle = -90;
        clockwise = false;

        var pivotPosition = Position;
        var attachmentPosition = pivotAttachment.Position;
        if ((delta.x == 1 && attachmentPosition.y == pivotPosition.y - 1) || 
            (delta.y == 1 && attachmentPosition.x == pivotPosition.x + 1) || 
            (delta.x == -1 && attachmentPosition.y == pivotPosition.y + 1) || 
            (delta.y == -1 && attachmentPosition.x == pivotPosition.x - 1)) {
            clockwise = true;
            angle = 90;
        }

        // The turn is applied on top of the current rotation, so each push adds one quarter turn
        // about Vector3.back.
        return transform.rotation * Quaternion.AngleAxis(angle, Vector3.back);
    }

    /// <summary>
    /// Performs a test to determine if the drum pivot can be pushed.
    /// </summary>
    public bool CanPushPivot(float angle, Quaternion destRotation, Vector2I playerDestPosition, ref bool pushPlayer, Func<Vector2I, bool> canPushCollision = null) {
        // Halfway orientation, used to test the cell each attachment sweeps through on its way to
        // the final cell.
        Quaternion collisionTestRotation = transform.rotation * Quaternion.AngleAxis(angle * 0.5f, Vector3.back);

        pushPlayer = false;
        for (int i = 0; i < Attachments.Length; i++) {
            PivotAttachmentLevelObject attachment = Attachments[i];

            Vector3 pos = destRotation * attachment.transform.localPosition + transform.position;
            Vector2I attachmentPositionRounded = Vector2I.FromWorld(collisionTestRotation * attachment.transform.localPosition + transform.position);
            Vector2I attachmentPositionRoundedFinal = Vector2I.FromWorld(pos);

            var destPosObject = m_runtimeLevel.GetObjectOfType(attachmentPositionRoundedFinal, typeof(PivotAttachmentLevelObject)) as PivotAttachmentLevelObject;
            // An attachment belonging to another pivot in the destination cell always blocks the
            // push.
            if (destPosObject != null && destPosObject.ParentPivot != this) {
                return false;
            }

            // A cell holding one of this pivot's own attachments skips this test, since that
            // attachment moves too. When canPushCollision is given, returning true keeps the block
            // and returning false lets the push go ahead.
            if (destPosObject == null && m_runtimeLevel.HasCollision(attachmentPositionRoundedFinal, LevelObjectData.Type.None, true, true, null)) {
                if (canPushCollision == null || canPushCollision(attachmentPositionRoundedFinal)) {
                    return false;
                }
            }

            if (m_runtimeLevel.HasCollision(attachmentPositionRounded, LevelObjectData.Type.None, true, true, null)) {
                if (canPushCollision == null || canPushCollision(attachmentPositionRounded)) {
                    return false;
                }
            }

            // An attachment ending on the player's destination means the player gets shoved; the
            // caller adds the extra step.
            if (attachmentPositionRoundedFinal.Equals(playerDestPosition)) {
                pushPlayer = true;
            }
        }
        return true;
    }

    public void SetRotation(Quaternion rotation, bool refresh = true) {   // Sets the pivot rotation
        transform.rotation = rotation;
        if (!refresh) {
            return;
        }
        // Batched attachments only show the new orientation once their batch positions are
        // refreshed.
        for (int i = 0; i < m_attachments.Length; i++) {
            m_attachments[i].Refresh();
        }
    }

    public override void OnPreDestroy() {
        base.OnPreDestroy();
        // Only the four orthogonal neighbours are checked here, unlike the clamped 3x3 scan in
        // UpdateAttachments.
        var directions = new[] { Vector2I.up, Vector2I.down, Vector2I.left, Vector2I.right };
        for (int i = 0; i < directions.Length; i++) {
            var position = this.Position + directions[i];
            var target = m_runtimeLevel.GetObjectOfType(position, LevelObjectData.Type.BeatTarget);
            if (target == null) {
                continue;
            }
            target.UpdateColour();
        }
    }

    private void Awake() {
        var sprite = GetComponent<SpriteRenderer>();
        ColourSet colourSet = PackManager.Instance.CurrentColourSet;
        sprite.color = colourSet.CrateDefaultColour;
    }

    private void ReparentItems<T>(PivotAttachmentLevelObject[] items, int count, int ofs, List<string> ids) where T : PivotAttachmentLevelObject {
        for (int i = 0; i < count; i++) {
            // A missing id logs an error and leaves that slot unfilled. An object of the wrong
            // type throws at the cast.
            LevelObject item = m_runtimeLevel.FindObjectById(ids[i]);
            if (item == null) {
                Debug.LogError("Couldn't find percussion item");
                continue;
            }
            var typedItem = (T)item;
            items[i + ofs] = typedItem;
            // Parenting makes the item follow the pivot's rotation. SetParentPivot then turns it
            // to face along its arm.
            item.transform.parent = transform;
            typedItem.SetParentPivot(this);
        }
    }

    private void UnparentAttachments() {
        for (int i = 0; i < m_attachments.Length; i++) {
            m_attachments[i].transform.parent = transform.parent;
        }   
    }

    private void ReparentAttachments() {
        for (int i = 0; i < m_attachments.Length; i++) {
            m_attachments[i].transform.parent = transform;
        }   
    }

    private void SetupAttachments() {
        int numBeats = m_pivotData.BeatIds.Count;
        int numArms = m_pivotData.ArmIds.Count;
        
        // Setup the cached list of attachments.
        m_attachments = new PivotAttachmentLevelObject[numBeats + numArms];
        // Arms start at offset numBeats, so beats take the front of the shared array.
        ReparentItems<BeatLevelObject>(m_attachments, numBeats, 0, m_pivotData.BeatIds);
        ReparentItems<ArmLevelObject>(m_attachments, numArms, numBeats, m_pivotData.ArmIds);

        // Update attachments
        UpdateAttachments(transform.rotation);
    }
}
