/*
 * Player piece that plans, animates and commits each move, keeping pushed crates, a rotating pivot
 * and an attached extended target in step. SetupMove checks a step and fills an
 * UndoController.Move. That move goes to OnBeginMove, then to OnMove once per frame with time from
 * 0 to 1, then to OnEndMove, which writes the new cells into the runtime level. Moving,
 * PlayingFailedMove and MoveFailed gate pinging and the failed-move animation. Position and scale
 * are held on the parent transform, which UpdateScale places on the player's cell.
 */
using Prime31.ZestKit;
using UnityEngine;

public class PlayerLevelObject : LevelObject
{
    private static int s_moveFailedHash = Animator.StringToHash("PlayerFailedMove");

    /// <summary>
    /// Changed only through AttachExtended, so the previous target is always released first.
    /// </summary>
    private TargetLevelObject m_attachedExtended;   // The extended target we're currently pushing

    private Transform m_linksContainer;
    private SpriteRenderer[] m_links;

    protected override Vector3 EndScale {
        get
        {
            // On a Target-type cell the level controller's OnTargetScale is used on all axes; on
            // any other cell the scale is 1.
            var levelController = LevelController.Instance;
            var target = m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Target) != null;
            var scale = levelController.OnTargetScale;
            var scaleVector = new Vector3(scale, scale, scale);
            if (!target) {
                return Vector3.one;
            }
            return scaleVector;
        }
    }

    public override Vector2I Position {  // Sets the position on the X/Y plane
        get
        {
            return base.Position;
        }
        set
        {
            base.Position = value;
            var colourSet = PackManager.Instance.CurrentColourSet;
            // Replaces the row colour set by the base setter with the fixed player colour, then
            // re-places the parent through UpdateScale.
            Sprite.color = colourSet.PlayerColour;
            UpdateScale();
        }
    }

    public override bool IsCollision {
        get
        {
            return true;
        }
    }

    public bool Moving { // Gets or sets a value indicating whether the player is moving
        get;
        private set;
    }

    public bool PlayingFailedMove {
        get;
        private set;
    }

    public EaseType PivotEasing {    // The easing function to use for pivot arm rotations
        get;
        set;
    }

    public EaseType PlayerEasing {   // The easing function to use for player movement
        get;
        set;
    }

    public bool MoveFailed {    // Gets a value indicating whether or not the current move failed.
        get;
        private set;
    }

    public override void Spawn(LevelObjectData data, GameObject root, int x, int y, RuntimeLevel runtimeLevel) {   //<!-- LevelObject -->
        base.Spawn(data, root, x, y, runtimeLevel);
        // Starts with the animator off; a ping turns it on only when input is enabled and no move
        // is running.
        m_animator.enabled = false;
        if (GameStateManager.Instance.InGame) {
            Ping(true);
        }
    }

    public void MakeLinks(int numLinks) {
        var linkPrefab = LevelController.Instance.ChordLinkCratePrefab;
        // The container sits under the player's parent rather than under the player, so OnMove
        // moves it by hand.
        m_linksContainer = new GameObject("Links").transform;
        m_linksContainer.parent = transform.parent;
        m_linksContainer.localPosition = Vector3.zero;

        var linkPos = Position;
        var z = transform.position.z;
        m_links = new SpriteRenderer[numLinks];
        for (int i = 0; i < numLinks; i++) {
            // Each link goes one row above the last: with numLinks 2 and the player at (3,5),
            // links land at (3,6) and (3,7).
            linkPos.y++;
            var link = Instantiate(linkPrefab, linkPos.ToWorld(z), Quaternion.identity);
            link.transform.SetParent(m_linksContainer, true);

            m_links[i] = link.GetComponentInChildren<SpriteRenderer>();
        }
        // The links were added with worldPositionStays true, so this shifts every link by the same
        // offset.
        m_linksContainer.localPosition = new Vector3(0, 0, -0.1f);
    }

    public void PlayAnimation(string animationStateName) {  // Plays the specified animation state
        // Ends any running ping, restoring its resting scale and batch visibility, before the
        // animator takes the new state.
        StopPing();
        m_animator.enabled = true;
        m_animator.Play(animationStateName);
    }

    public override void PlayIntroOutroAnim(string anim) {
        base.PlayIntroOutroAnim(anim);
        if (m_links != null) {
            for (int i = 0; i < m_links.Length; i++) {
                // Each link fades from fully opaque to transparent over 0.3.
                m_links[i].ZKalphaTo(0f, 0.3f).setFrom(1).start();
            }
        }
    }

    public override void StopIntroOutroAnim(bool intro) {
        base.StopIntroOutroAnim(intro);
        UpdateScale();

        if (!intro) {
            // This must come after UpdateScale, which would otherwise reset the parent to
            // EndScale.
            transform.parent.localScale = Vector3.zero;
        }
    }

    public void ForcePing() {
        // Calls the base directly, skipping the input, moving and failed-move checks in Ping.
        base.Ping(true);
    }

    public override void Ping(bool playFx) {    //<!-- LevelObject -->
        if (!PlayerController.Instance.IsInputEnabled || Moving || PlayingFailedMove) {
            return;
        }
        base.Ping(playFx);
    }

    public override void PingFx() { //<!-- LevelObject -->
        // Plays only before play begins and while in game. Force is true so the effect uses the
        // player colour, and no target ping is played.
        if (LevelController.Instance.HasGameStarted || !GameStateManager.Instance.InGame) {
            return;
        }

        ColourSet colourSet = PackManager.Instance.CurrentColourSet;
        Color playerColour = colourSet.PlayerColour;
        PlayPing(playerColour, true);
    }

    public void AttachExtended(TargetLevelObject extendedTarget) {
        // Detaches the old target before attaching the new one; passing null only detaches.
        if (m_attachedExtended) {
            m_attachedExtended.AttachToPlayer(null);
        }
        m_attachedExtended = extendedTarget;
        if (m_attachedExtended) {
            m_attachedExtended.AttachToPlayer(this);
        }
    }

    /// <summary>
    /// Performs initial setup and checks to determine if a move is valid.
    /// </summary>
    public void SetupMove(Vector2I delta, ref UndoController.Move move) {           // Sets up a move based on the direction the player wants to move in
        var dest = Position + delta;
        move = new UndoController.Move(this, dest);
        // Every early return below leaves the move marked invalid.
        move.IsValid = false;

        if (m_runtimeLevel.HasCollision(dest, LevelObjectData.Type.Pivot, false, false, null)) {
            return;
        }

        var crate = m_runtimeLevel.GetObjectOfType(dest, LevelObjectData.Type.Crate) as CrateLevelObject;
        // If both a pivot attachment and a crate are at the destination, the attachment branch
        // wins and the crate is ignored.
        var pivotAttachment = m_runtimeLevel.GetObjectOfType(dest, typeof(PivotAttachmentLevelObject)) as PivotAttachmentLevelObject;

        move.Delta = delta;
        move.AttachedExtendedTarget = m_attachedExtended;
        move.AttachedExtendedTargetWasInPosition = m_attachedExtended != null ? m_attachedExtended.IsExtendedInPosition : false;

        if (pivotAttachment) {
            // Example: pivot at (4,4), attachment at (4,3), player at (3,3) pushing (1,0). The
            // attachment shares the pivot's column, so the push is allowed, and GetDestRotation
            // picks a clockwise quarter turn.
            if (!pivotAttachment.CanPushPivotAttachment(delta)) {
                return;
            }

            var pivot = pivotAttachment.ParentPivot;

            float angle = -90;
            // Writes the turn direction straight into move.DrumPivotClockwise through the ref
            // argument.
            Quaternion destRotation = pivot.GetDestRotation(pivotAttachment, delta, ref angle, ref move.DrumPivotClockwise);
            var pushPlayer = false;
            if (!pivot.CanPushPivot(angle, destRotation, dest, ref pushPlayer)) {
                return;
            }

            move.DrumPivot = pivot;
            move.DrumPivotInitialOrientation = pivot.transform.rotation;
            move.DrumPivotDestOrientation = destRotation;
            move.PivotPushesPlayer = pushPlayer;

            if (pushPlayer) {
                // The swing carries the player one extra cell, so a destination of (4,3) becomes
                // (5,3).
                move.PlayerDestPos += delta;
            }
        }
        else if (crate != null) {
            var chordCrates = crate.ChordCrates;
            Debug.Assert(chordCrates != null);
            // Every crate in the chord needs a free destination; one blocked cell cancels the
            // whole push.
            for (int i = 0; i < chordCrates.Length; i++) {
                var chordCrate = chordCrates[i];
                var chordCrateDestPos = chordCrate.Position + delta;

                if (m_runtimeLevel.HasCollision(chordCrateDestPos, LevelObjectData.Type.None, true, true, this)) {
                    return;
                }
            }

            move.Crate = crate;
        }

        move.IsValid = true;
    }

    /// <summary>
    /// Notifies the player that a move is about to begin.
    /// </summary>
    public void OnBeginMove(UndoController.Move move, float moveDuration) {
        Debug.Assert(move.IsValid);
        
        StopPing();
        // During a failed-move animation the animator is switched to the move animation at frame
        // 0, and Update(0) applies that pose immediately. The failed move ends here, since the
        // move takes the animator over before the failed move's finish is reported.
        if (PlayingFailedMove) {
            m_animator.Play(move.Animation, 0, 0);
            m_animator.Update(0);
            PlayingFailedMove = false;
        }

        if (!m_animator.enabled) {
            m_animator.enabled = true;
        }

        Moving = true;

        var crate = move.Crate;
        if (crate) {
            for (int i = 0; i < crate.ChordCrates.Length; i++) {
                crate.ChordCrates[i].StartMove(move.Delta, moveDuration);
            }
        }

        var attachedExtended = move.AttachedExtendedTarget;
        // Re-applies the extended target recorded in SetupMove, which only detaches if that
        // recorded target was null.
        AttachExtended(attachedExtended);
        if (attachedExtended) {
            attachedExtended.OnPlayerBeginMove(this, move.PlayerDestPos, move.AttachedExtendedTargetWasInPosition);   
        }
    }

    /// <summary>
    /// Performs a single move at the specified position on a scale of 0 - 1.
    /// </summary>
    public void OnMove(UndoController.Move move, float time) {      // Updates a valid move
        Debug.Assert(Moving);
        Debug.Assert(!PlayingFailedMove);

        // Eased t drives the positions, while the raw time sets the animation's normalized frame.
        var t = EaseHelper.ease(PlayerEasing, time, 1);

        var z = transform.position.z;
        var a = move.PlayerPrevPos.ToWorld(z);
        var b = move.PlayerDestPos.ToWorld(z);

        transform.position = Vector3.Lerp(a, b, t);
        m_animator.Play(move.Animation, 0, time);

        if (move.AttachedExtendedTarget) {
            move.AttachedExtendedTarget.OnPlayerMove(this, move.PlayerDestPos);
        }

        CrateLevelObject crate = move.Crate;
        if (crate) {
            z = crate.transform.position.z;
            for (int i = 0; i < crate.ChordCrates.Length; i++) {
                CrateLevelObject chordCrate = crate.ChordCrates[i];
                // chordCrate.Position is only changed in OnEndMove, so it stays the start cell for
                // the whole move.
                var chordCratePosA = chordCrate.Position.ToWorld(z);
                var chordCratePosB = (chordCrate.Position + move.Delta).ToWorld(z);
                var crateTargetPos = Vector3.Lerp(chordCratePosA, chordCratePosB, t);
                chordCrate.Move(time, crateTargetPos);
            }
        }
        else if (move.DrumPivot) {
            PivotLevelObject drumPivot = move.DrumPivot;
            // Eased 0–1 is scaled to 0–90 degrees and applied to the initial orientation each
            // frame, so nothing accumulates. For example, time 0.5 with a linear ease gives 45
            // degrees. The sign flips whenever DrumPivotClockwise differs from IsInputEnabled.
            float angle = EaseHelper.ease(PivotEasing, time, 1);
            angle *= 90;
            if (move.DrumPivotClockwise != PlayerController.Instance.IsInputEnabled) {
                angle *= -1;
            }

            Quaternion r = Quaternion.AngleAxis(angle, Vector3.back);
            Quaternion rotation = move.DrumPivotInitialOrientation * r;
            // Refreshes batch positions every frame but leaves level cells to OnEndMove.
            drumPivot.SetRotation(rotation, true);
        }

        if (m_linksContainer) {
            m_linksContainer.position = Vector3.Lerp(a, b, t) + new Vector3(0, 0, -0.1f);
        }
    }

    /// <summary>
    /// Ends a valid move.
    /// </summary>
    public bool OnEndMove(UndoController.Move move) {       // Ends a valid move
        Debug.Assert(Moving);
        Debug.Assert(!PlayingFailedMove);
        Moving = false;

        var playerDestPosition = move.PlayerDestPos;
        m_runtimeLevel.SetObjectPosition(this, playerDestPosition, false);

        if (move.AttachedExtendedTarget) {
            move.AttachedExtendedTarget.OnPlayerEndMove(this);
        }

        TargetLevelObject extendedTarget = m_runtimeLevel.GetObjectOfType(playerDestPosition, LevelObjectData.Type.Target) as TargetLevelObject;
        // Stepping onto an extended target that is not yet in position attaches it for the
        // following moves.
        if (extendedTarget && extendedTarget.IsExtended && !extendedTarget.IsExtendedInPosition) {
            AttachExtended(extendedTarget);
        }

        var gotMove = true;
        var crate = move.Crate;
        var drumPivot = move.DrumPivot;
        if (crate) {
            for (int i = 0; i < crate.ChordCrates.Length; i++) {
                CrateLevelObject chordCrate = crate.ChordCrates[i];
                // The start cell is read before SetObjectPosition changes it, then handed to
                // EndMove.
                var currentPosition = chordCrate.Position;
                var crateEndPosition = chordCrate.Position + move.Delta;
                m_runtimeLevel.SetObjectPosition(chordCrate, crateEndPosition, false);
                chordCrate.EndMove(currentPosition);
            }
        }
        else if (drumPivot) {
            Quaternion destRotation = move.DrumPivotDestOrientation;
            // Commits the attachments' new cells and recolours nearby beat targets.
            drumPivot.UpdateAttachments(destRotation, true);
        }
        else {
            // A plain step with nothing pushed reports false.
            gotMove = false;
        }

        Moving = false;
        m_animator.enabled = false;

        if (move.IsValid) {
            // Activators fire at the player's final cell, which includes any extra step from a
            // pivot push.
            LevelController.Instance.TriggerActivators(Position);
        }

        // The links go back beside the player, keeping their nudge toward the camera.
        if (m_linksContainer) {
            m_linksContainer.localPosition = new Vector3(0, 0, -0.1f);
        }

        return gotMove;
    }

    public void OnMoveFailed() { // Called when a move fails
        // MoveFailed stays set until OnInputReset, so repeated failed attempts play the animation
        // only once.
        if (MoveFailed) {
            return;
        }
        Debug.Assert(!Moving);
        StopPing();

        MoveFailed = true;
        PlayingFailedMove = true;
        m_animator.enabled = true;
        m_animator.Play("PlayerFailedMove");
    }

    public void OnInputReset() {
        MoveFailed = false;
    }

    /// <summary>
    /// Updates the player's scale based on the EndScale
    /// </summary>
    private void UpdateScale() { 
        var obj = transform.parent;

        // The player sits at its parent's origin with unit scale; the parent carries the grid
        // position and EndScale.
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;

        var z = transform.position.z;
        obj.position = Position.ToWorld(z);
        obj.localScale = EndScale;
    }

    protected override void OnPingFinished() {  // Handles the ping event
        // While moving or failing a move, a ping's end must not switch off the animator or reset
        // the scale under that animation.
        if (Moving || PlayingFailedMove) {
            return;
        }

        base.OnPingFinished();
        UpdateScale();
    }

    protected override void OnAnimationFinished(AnimatorStateInfo stateInfo) {    //<!-- LevelObject -->
        base.OnAnimationFinished(stateInfo);
        // When the failed-move animation ends, the parent gets back its resting position and
        // scale.
        if (PlayingFailedMove && stateInfo.shortNameHash == s_moveFailedHash) {
            m_animator.enabled = false;
            PlayingFailedMove = false;
            UpdateScale();
        }
    }
}
