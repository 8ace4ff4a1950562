/*
 * Makes a level target tile that may be "extended", with a line running right along its row to
 * ExtendedEndX, and may belong to a chord of several targets. Spawn first takes a BatchRenderer
 * batch when one exists and builds the extended line objects. OnPostSpawn resolves the chord
 * members by id, sorts them, and builds link sprites down to the next member. Drawing goes through
 * batch handles when m_batch is set and through the sprites themselves otherwise. Player move
 * callbacks start a lerp of the end sprite that Update runs. Sequencer events play fx while a
 * player is attached or the end sits in place.
 */
using Prime31.ZestKit;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TargetLevelObject : LevelObject, ITarget
{
    [Header("Extended targets")]
    [SerializeField]
    SpriteRenderer m_extendedEndSprite;
    [SerializeField]
    Animator m_extendedAnimator;
    [SerializeField]
    AudioClip m_extendClip;
    [SerializeField]
    AudioClip m_retractClip;

    /// <summary>
    /// Set in Spawn. While it is null the target is treated as not extended.
    /// </summary>
    TargetLevelObjectData m_targetData;

    /// <summary>
    /// The regular line's transform. Its x scale is the line length in tile units.
    /// </summary>
    Transform m_line;
    /// <summary>
    /// Update does anything only while this is true, and it is always set together with the
    /// component's enabled flag.
    /// </summary>
    bool m_doLerp;
    /// <summary>
    /// Either this target's own transform, to snap the end back, or the player's transform, to
    /// follow the player.
    /// </summary>
    Transform m_lerpTarget;

    /// <summary>
    /// Set through AttachToPlayer. It gates the drag fx in OnSequencerSteppedDelay.
    /// </summary>
    bool m_playerAttached;

    TargetLevelObject[] m_chordTargets; // Order determines sequence/resolution order on multi-chords.
    /// <summary>
    /// One link sprite for each row strictly between this target and the next chord member.
    /// </summary>
    SpriteRenderer[] m_chordLinks;
    /// <summary>
    /// Batch handles in the same order as m_chordLinks. They are filled in OnPreBuildMeshes.
    /// </summary>
    int[] m_chordLinksBatchHandles;

    /// <summary>
    /// These handles are meaningful only while m_batch is set.
    /// </summary>
    int m_shadowLineBatchHandle;
    int m_shadowLineEndBatchHandle;
    int m_lineBatchHandle;
    int m_lineEndBatchHandle;

    Transform m_chordLinksContainer;

    /// <summary>
    /// Each of these is instantiated only when null, so a repeated CreateExtended reuses the
    /// existing objects.
    /// </summary>
    GameObject m_extendedLine;
    GameObject m_extendedLineShadow;
    GameObject m_extendedLineShadowEnd;
    SpriteRenderer m_extendedLineSprite;
    SpriteRenderer m_extendedLineShadowSprite;
    SpriteRenderer m_extendedLineShadowEndSprite;

    public bool IsExtended { get { return m_targetData != null && m_targetData.IsExtended; } }
    public bool IsExtendedInPosition { get; set; }
    public int ExtendedEndX { get { return m_targetData.ExtendedEndX; } }
    /// <summary>
    /// Counts columns inclusively: a target at x 3 ending at 6 lasts 4 sixteenths.
    /// </summary>
    public int ExtendedDuration { get { return m_targetData.ExtendedEndX - Position.x + 1; } }

    /// <summary>
    /// A crate counts only when it sits on this target's own cell.
    /// </summary>
    public bool HasCrate { get { return m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Crate) != null; } }
    /// <summary>
    /// Plain targets need only a crate. Extended ones also need their end in position.
    /// </summary>
    public bool IsComplete { get { return HasCrate && (!IsExtended || IsExtendedInPosition); } }

    public override void Spawn(LevelObjectData data, GameObject root, int x, int y, RuntimeLevel runtimeLevel)
    {
        // The batch has to be known before SetupExtended, because CreateExtended decides between
        // batch handles and active objects from m_batch.
        BatchRenderer batchRenderer = Singleton<BatchRenderer>.Instance;
        if (batchRenderer.enabled && batchRenderer.HasBatch(m_batchType))
            m_batch = batchRenderer.GetBatch(m_batchType);

        // m_targetData must be set before SetupExtended, since IsExtended and ExtendedEndX read
        // it.
        m_targetData = (TargetLevelObjectData)data;
        Debug.Assert(m_targetData != null);

        Debug.Assert(m_extendedEndSprite != null);
        SetupExtended(new Vector2I(x, y));

        base.Spawn(data, root, x, y, runtimeLevel);
    }

    public void SetupExtended(Vector2I position)
    {
        m_extendedEndSprite.enabled = IsExtended; // Disable/enable renderer for level menu.
        m_extendedEndSprite.gameObject.SetActive(IsExtended); // Disable/enable game object for main level.

        // The shadow objects exist only after an earlier CreateExtended, so they are checked
        // before being toggled.
        if (m_extendedLineShadow != null)
            m_extendedLineShadow.SetActive(IsExtended);
        if (m_extendedLineShadowEnd != null)
            m_extendedLineShadowEnd.SetActive(IsExtended);

        if (IsExtended)
        {
            // When present, the extended animator replaces the base animator.
            if (m_extendedAnimator)
                m_animator = m_extendedAnimator;

            CreateExtended(position.x, position.y);
        }
    }

    public override void OnPostSpawn()
    {
        base.OnPostSpawn();

        // A target that is in no chord gets null here.
        LevelData.Chord chord = m_runtimeLevel.LevelData.GetChord(Data);
        if (m_chordLinksContainer)
        {
            // A re-spawn can call this again, so old links are destroyed first, with their
            // sprites, to avoid doubled link sprites.
            m_chordLinksContainer.gameObject.DestroySafe();
            m_chordLinksContainer = null;
            m_chordLinks = null;
        }

        if (chord == null)
        {
            // A one-member array lets the rest of the code treat a lone target as a chord of one.
            m_chordTargets = new TargetLevelObject[1];
            m_chordTargets[0] = this;
            return;
        }

        List<string> ids = chord.Ids;
        m_chordTargets = new TargetLevelObject[ids.Count];

        for (int i = 0; i < ids.Count; i++)
        {
            string id = ids[i];
            // Any id that does not resolve to a target object leaves null, which the assert
            // catches.
            TargetLevelObject obj = m_runtimeLevel.FindObjectById(id) as TargetLevelObject;
            Debug.Assert(obj != null);
            m_chordTargets[i] = obj;
        }

        // The sort uses the element type's own comparison. CreateChordLinks then links each member
        // to the one after it in this order.
        Array.Sort(m_chordTargets);
        CreateChordLinks();
    }

    public override void UpdateColour()
    {
        base.UpdateColour();

        // The end sprite takes its row's colour.
        Color c = Singleton<PackManager>.Instance.CurrentColourSet.GetColour(Position.y);
        m_extendedEndSprite.color = c;
    }

    public override void StartIntroOutroAnim(string anim)
    {
        if (IsExtended)
        {
            // The intro starts fully transparent and the outro fully opaque. PlayIntroOutroAnim
            // fades in the matching direction.
            float alpha = anim == "Intro" ? 0.0f : 1.0f;
            if (m_batch != null)
            {
                m_batch.SetAlpha(m_shadowLineBatchHandle, alpha);
                m_batch.SetAlpha(m_shadowLineEndBatchHandle, alpha);
                // The line and end batch entries are shown for the animation. StopIntroOutroAnim
                // hides them again.
                m_batch.SetVisible(m_lineBatchHandle, true);
                m_batch.SetAlpha(m_lineBatchHandle, alpha);
                m_batch.SetVisible(m_lineEndBatchHandle, true);
                m_batch.SetAlpha(m_lineEndBatchHandle, alpha);
            }
            else
            {
                // Without batching, each of the four sprites keeps its colour and changes only
                // alpha.
                Color c1 = m_extendedEndSprite.color;
                c1.a = alpha;
                m_extendedEndSprite.color = c1;

                c1 = m_extendedLineSprite.color;
                c1.a = alpha;
                m_extendedLineSprite.color = c1;

                c1 = m_extendedLineShadowSprite.color;
                c1.a = alpha;
                m_extendedLineShadowSprite.color = c1;

                c1 = m_extendedLineShadowEndSprite.color;
                c1.a = alpha;
                m_extendedLineShadowEndSprite.color = c1;
            }
        }

        if (m_chordLinks != null && m_chordLinks.Length > 0)
        {
            // The real link sprites are shown for the fade and their batch copies are hidden.
            // StopIntroOutroAnim swaps this back when batching.
            m_chordLinksContainer.gameObject.SetActive(true);
            bool intro = anim == "Intro";
            for (int i = 0; i < m_chordLinks.Length; i++)
            {
                if (m_batch != null)
                    m_batch.SetVisible(m_chordLinksBatchHandles[i], false);

                SpriteRenderer sr = m_chordLinks[i];
                Color c = sr.color;
                c.a = intro ? 0.0f : 1.0f;
                sr.color = c;
            }
        }

        base.StartIntroOutroAnim(anim);
    }

    public override void PlayIntroOutroAnim(string anim)
    {
        base.PlayIntroOutroAnim(anim);

        if (IsExtended)
        {
            bool intro = anim == "Intro";
            float from = intro ? 0.0f : 1.0f;
            float to = intro ? 1.0f : 0.0f;
            // Extended parts fade over 0.2 s, while chord links use 0.3 s.
            float time = 0.2f;

            if (m_batch != null)
            {
                m_batch.AlphaTo(m_shadowLineBatchHandle, from, to, time).start();
                m_batch.AlphaTo(m_shadowLineEndBatchHandle, from, to, time).start();
                m_batch.AlphaTo(m_lineBatchHandle, from, to, time).start();
                m_batch.AlphaTo(m_lineEndBatchHandle, from, to, time).start();
            }
            else
            {
                m_extendedEndSprite.ZKalphaTo(to, time).setFrom(from).start();
                m_extendedLineSprite.ZKalphaTo(to, time).setFrom(from).start();
                m_extendedLineShadowSprite.ZKalphaTo(to, time).setFrom(from).start();
                m_extendedLineShadowEndSprite.ZKalphaTo(to, time).setFrom(from).start();
            }
        }

        if (m_chordLinks != null && m_chordLinks.Length > 0)
        {
            bool intro = anim == "Intro";
            float from = intro ? 0.0f : 1.0f;
            float to = intro ? 1.0f : 0.0f;
            float time = 0.3f;

            for (int i = 0; i < m_chordLinks.Length; i++)
                m_chordLinks[i].ZKalphaTo(to, time).setFrom(from).start();
        }
    }

    public override void StopIntroOutroAnim(bool intro)
    {
        base.StopIntroOutroAnim(intro);

        if (IsExtended && m_batch != null)
        {
            // After the animation, the line and end batch entries stay hidden until
            // UpdateExtendedEnd shows them once the end is in position.
            m_batch.SetVisible(m_lineBatchHandle, false);
            m_batch.SetVisible(m_lineEndBatchHandle, false);
        }
        if (m_chordLinks != null && m_chordLinks.Length > 0 && m_batch != null)
        {
            // This swap back to batch copies happens only when batching. Without a batch the real
            // link sprites stay active.
            m_chordLinksContainer.gameObject.SetActive(false);
            for (int i = 0; i < m_chordLinks.Length; i++)
                m_batch.SetVisible(m_chordLinksBatchHandles[i], true);
        }

        // Sequencer events are subscribed in CreateExtended and dropped when the outro ends (or
        // at destroy). Otherwise a finished level would keep playing fx.
        if (!intro && IsExtended)
        {
            Sequencer seq = Singleton<Sequencer>.Instance;
            seq.SequencerSteppedDelay -= OnSequencerSteppedDelay;
            seq.SequencerStepped -= OnSequencerStepped;
        }
    }

    public override void OnPreBuildMeshes()
    {
        if (m_chordLinks != null && m_chordLinks.Length > 0 && m_batch != null)
        {
            // The handle array is rebuilt on every call, so its indices always match m_chordLinks.
            m_chordLinksBatchHandles = new int[m_chordLinks.Length];

            for (int i = 0; i < m_chordLinks.Length; i++)
                m_chordLinksBatchHandles[i] = m_batch.Add(m_chordLinks[i]);
        }
    }

    public override void Play(float delay)
    {
        SampleSet samples = Singleton<SampleSet>.Instance;
        SoundPlayer soundPlayer = Singleton<SoundPlayer>.Instance;
        // The row picks the note from each sample array.
        int y = Position.y;
        // In the level editor the goal sounds play even with no crate.
        if (HasCrate || LevelEditorMenuScreen.IsActive)
        {
            if (IsExtended)
            {
                // The note lasts ExtendedDuration sixteenths: for a duration of 4, that is four
                // sixteenth lengths.
                soundPlayer.Play(samples.GoalExtendedNotes[y], delay, 0.8f,
                    Singleton<Sequencer>.Instance.SixteenthDuration * ExtendedDuration,
                    1.0f, false);
            }

            var goalClip = samples.GoalNotes[y];
            // A row may have no goal clip. It is then skipped without error.
            if (goalClip)
                soundPlayer.Play(goalClip, delay, 0.75f, 0.0f, 1.0f, false);
        }
        else
        {
            soundPlayer.Play(samples.TargetNotes[y], delay, 1.0f, 0.0f, 1.0f, false);
            // Without a crate, the extended note plays only when the end is already in position.
            if (IsExtended && IsExtendedInPosition)
            {
                soundPlayer.Play(samples.TargetExtendedNotes[y], delay, 1.0f,
                    Singleton<Sequencer>.Instance.SixteenthDuration * ExtendedDuration,
                    1.0f, false);
            }
        }
    }

    public void AttachToPlayer(PlayerLevelObject player)
    {
        // Passing null detaches.
        m_playerAttached = player != null;
    }

    public void OnPlayerBeginMove(PlayerLevelObject player, Vector2I dest, bool extendedInPosition)
    {
        // The caller decides in advance whether this move leaves the end in position.
        IsExtendedInPosition = extendedInPosition;

        // Any running lerp stops before the new move decides what to do.
        m_doLerp = false;
        enabled = false;
        m_lerpTarget = null;

        // Any move that is not to the right within this row counts as moving away: the end
        // detaches and snaps back.
        // Special case for movement away from target in the same row.
        if(Position.y != dest.y || dest.x <= Position.x)
        {
            // No retract sound plays when the player starts on the target's own cell.
            if (!player.Position.Equals(Position))
                Singleton<SoundPlayer>.Instance.Play(m_retractClip, 0.0f, 1.0f, 0.0f, 1.0f, false);
            player.AttachExtended(null);
            // The assert expects the player's detach to have cleared m_playerAttached through
            // AttachToPlayer.
            Debug.Assert(!m_playerAttached);

            // An end that is not in place lerps back to the target itself.
            if (!IsExtendedInPosition)
            {
                m_doLerp = true;
                enabled = true;
                m_lerpTarget = transform;
            }

            return;
        }

        // Moving right within the row extends the line. OnPlayerMove starts the following.
        Singleton<SoundPlayer>.Instance.Play(m_extendClip, 0.0f, 1.0f, 0.0f, 1.0f, false);
    }

    public void OnPlayerMove(PlayerLevelObject player, Vector2I dest)
    {
        // Once in position, the end stays put and the player no longer drags it.
        if (IsExtendedInPosition)
            return;

        if(Position.y != dest.y || dest.x <= Position.x)
            return;

        // The end sprite now follows the player in Update.
        m_doLerp = true;
        enabled = true;
        m_lerpTarget = player.transform;

        if (m_batch != null)
        {
            // The batch copies are hidden while the real line objects show the movement.
            m_batch.SetVisible(m_lineBatchHandle, false);
            m_batch.SetVisible(m_lineEndBatchHandle, false);
        }
        if (!m_extendedLine.activeSelf)
            m_extendedLine.SetActive(true);
        GameObject endObj = m_extendedEndSprite.gameObject;
        if (!endObj.activeSelf)
            endObj.SetActive(true);
    }

    public void OnPlayerEndMove(PlayerLevelObject player)
    {
        // Only a player ending right of the target in its row can place the end.
        if(Position.y != player.Position.y || player.Position.x <= Position.x)
            return;

        // Example: a target at x 2 with its end at 5 is placed when the player stops at 5. A stop
        // anywhere else leaves the lerp following the player.
        if (player.Position.x == ExtendedEndX)
        {
            IsExtendedInPosition = true;
            UpdateExtendedEnd();

            player.AttachExtended(null);
            Debug.Assert(!m_playerAttached);

            m_doLerp = false;
            enabled = false;
        }
    }

    void UpdateExtendedEnd()
    {
        if (!IsExtended || !IsExtendedInPosition)
            return;

        Transform t = m_extendedEndSprite.transform;

        Vector2I p = Position;
        // The end goes to column ExtendedEndX in the target's own row.
        p.x = ExtendedEndX;

        float z = t.position.z;
        t.position = p.ToWorld(z);

        // Example: Position.x 2 and end 5 give w 2.5 with centre 0.4 + 1.25 = 1.65. A unit-wide
        // sprite then spans 0.4 to 2.9 locally.
        float w = ExtendedEndX - Position.x - 0.5f;
        m_line.localScale = new Vector3(w, 1.0f, 1.0f);
        m_line.localPosition = new Vector3(0.4f + w * 0.5f, 0.0f, 0.0f);

        if (m_batch != null)
        {
            m_batch.RefreshPosition(m_lineBatchHandle);
            m_batch.SetVisible(m_lineBatchHandle, true);
            m_batch.RefreshPosition(m_lineEndBatchHandle);
            m_batch.SetVisible(m_lineEndBatchHandle, true);
        }

        // The real line and end objects are hidden, leaving the batch entries to show the final
        // state.
        m_extendedLine.SetActive(false);
        m_extendedEndSprite.gameObject.SetActive(false);
    }

    protected void Update()
    {
        if (!m_doLerp)
            return;

        Transform t = m_extendedEndSprite.transform;
        Vector3 to = m_lerpTarget.position;
        // The end moves only horizontally and keeps its own height.
        to.y = t.position.y;
        // The factor is deltaTime × 30. At 60 fps that is 0.5, which closes half the remaining gap
        // each frame.
        t.position = Vector3.Lerp(t.position, to, Time.deltaTime * 30.0f);

        // The line length tracks the end sprite's local x.
        float w = t.localPosition.x;
        if (m_lerpTarget != transform) // Don't correct this when we're at the start position, it shortens the line.
            w -= 0.5f;
        m_line.localScale = new Vector3(w, 1.0f, 1.0f);
        m_line.localPosition = new Vector3(0.4f + w * 0.5f, 0.0f, 0.0f);

        // Within 0.01 the end snaps exactly onto the target and the lerp stops.
        if (Vector3.Distance(t.position, to) < 0.01f)
        {
            m_doLerp = false;
            enabled = false;
            t.position = to;

            if (m_lerpTarget == transform) // Hack to not show the line at the initial staring position.
                m_line.localScale = new Vector3(0.0f, 1.0f, 1.0f);
        }
    }

    void CreateExtended(int x, int y)
    {
        var levelController = LevelController.Instance;
        GameObject handleTileResource = levelController.ExtendedTargetLinePrefab;

        // Grid y is negated to give world y.
        Vector3 edge = new Vector3(x, -y);
        // Same length rule as UpdateExtendedEnd: ExtendedEndX − x − 0.5 tiles.
        float w = ExtendedEndX - x - 0.5f;

        // Extend extended line at edge of target.
        edge.x += 0.4f;

        // Shadow.
        if (m_extendedLineShadow == null)
            m_extendedLineShadow = Instantiate(
                levelController.ExtendedTargetShadowLinePrefab, edge, Quaternion.identity);
        Transform shadowLine = m_extendedLineShadow.transform;
        // The shadow gets its full length at once, while the regular line is sized later from the
        // end sprite.
        shadowLine.localScale = new Vector3(w, 1.0f, 1.0f);
        shadowLine.parent = transform;
        shadowLine.localPosition = new Vector3(w * 0.5f + 0.4f, 0.0f, 0.0f);
        var shadowSr = m_extendedLineShadow.GetComponentInChildren<SpriteRenderer>();
        var colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
        shadowSr.color = colourSet.MiscDarkColours;
        m_extendedLineShadowSprite = shadowSr;
        // The real shadow is active only without batching. Otherwise the batch draws it.
        shadowLine.gameObject.SetActive(m_batch == null);

        if (m_batch != null)
            m_shadowLineBatchHandle = m_batch.Add(shadowSr);
        
        // Regular line.
        if (m_extendedLine == null)
            m_extendedLine = Instantiate(handleTileResource, edge, Quaternion.identity);
        Transform line = m_extendedLine.transform;
        line.localScale = Vector3.one;
        line.localPosition = new Vector3(0.4f, 0.0f, 0.0f);
        line.parent = transform;
        var lineSr = m_extendedLine.GetComponentInChildren<SpriteRenderer>();
        m_extendedLineSprite = lineSr;
        var colour = colourSet.GetColour(y);
        lineSr.color = colour;
        // The line shares the end sprite's sorting order.
        lineSr.sortingOrder = m_extendedEndSprite.sortingOrder;
        m_line = line;

        if (m_batch != null)
            m_lineBatchHandle = m_batch.Add(lineSr);
        
        // The end shadow is placed at the end column.
        edge.x = ExtendedEndX;

        // Add shadow for end sprite.
        if (m_extendedLineShadowEnd == null)
            m_extendedLineShadowEnd = Instantiate(m_extendedEndSprite.gameObject);
        shadowSr = m_extendedLineShadowEnd.GetComponent<SpriteRenderer>();
        m_extendedLineShadowEndSprite = shadowSr;
        shadowSr.color = colourSet.MiscDarkColours;
        shadowSr.sortingOrder = 2;
        shadowLine = m_extendedLineShadowEnd.transform;
        shadowLine.gameObject.SetActive(m_batch == null);
        shadowLine.position = edge;
        shadowLine.parent = transform;

        if (m_batch != null)
            m_shadowLineEndBatchHandle = m_batch.Add(shadowSr);

        // Renderer for end of line.
        Transform endT = m_extendedEndSprite.gameObject.transform;
        // The regular line's length is set to the end sprite's current local x, so it reaches only
        // as far as the end now sits.
        line.localPosition = new Vector3(0.4f, 0.0f, 0.0f);
        line.localScale = new Vector3(endT.localPosition.x, 1.0f, 1.0f);

        if (m_batch != null)
            m_lineEndBatchHandle = m_batch.Add(m_extendedEndSprite);

        // The editor does not drive the sequencer fx, so no handlers are subscribed there. They
        // are removed first so a second setup does not subscribe them twice.
        if (!LevelEditorMenuScreen.IsActive)
        {
            Sequencer seq = Singleton<Sequencer>.Instance;
            seq.SequencerSteppedDelay -= OnSequencerSteppedDelay;
            seq.SequencerStepped -= OnSequencerStepped;
            seq.SequencerSteppedDelay += OnSequencerSteppedDelay;
            seq.SequencerStepped += OnSequencerStepped;
        }
    }

    /// <summary>
    /// A target destroyed before its outro ended drops the sequencer handlers here.
    /// </summary>
    void OnDestroy()
    {
        Sequencer seq = Singleton<Sequencer>.Instance;
        // The handlers are removed only when a Sequencer instance is returned.
        if (seq != null)
        {
            seq.SequencerSteppedDelay -= OnSequencerSteppedDelay;
            seq.SequencerStepped -= OnSequencerStepped;
        }
    }

    void OnSequencerSteppedDelay(int nextx, float delay)
    {
        Sequencer seq = Singleton<Sequencer>.Instance;
        // Example: TriggerExtendedTargetFxOn 4 gives an interval of 16/4 = 4, so the fx fire on
        // steps 0, 4, 8 and 12 while a player is attached.
        if (m_playerAttached && nextx % (16 / seq.TriggerExtendedTargetFxOn) == 0)
        {
            Color c = Singleton<PackManager>.Instance.CurrentColourSet.GetColour(Position.y);
            Singleton<FxManager>.Instance.PlayKnobDragFx(transform.position, c);
        }
    }

    void OnSequencerStepped(int nextx)
    {
        // nextx is the coming step, so x is the step just played, wrapping 0 to 15 on the 16-step
        // loop.
        int x = nextx - 1;
        if (x == -1)
            x = 15;
        if (x == ExtendedEndX && IsExtended && IsExtendedInPosition)
        {
            Color c = Singleton<PackManager>.Instance.CurrentColourSet.GetColour(Position.y);
            Singleton<FxManager>.Instance.PlayKnobPingFx(m_extendedEndSprite.transform.position, c);
        }
    }

    private void CreateChordLinks()
    {
        // Lone targets and chords of one get no links.
        if (m_chordTargets == null || m_chordTargets.Length <= 1)
            return;

        var levelController = LevelController.Instance;
        GameObject handleLinkResource = levelController.ChordLinkTargetPrefab;

        // Find next chord target.
        TargetLevelObject nextTarget = null;
        // This finds this target's place in the sorted chord. The last member has no next target
        // and draws no links.
        for (int i = 0; i < m_chordTargets.Length; i++)
        {
            if (m_chordTargets[i] == this)
            {
                int next = i + 1 < m_chordTargets.Length ? i + 1 : -1;
                nextTarget = next != -1 ? m_chordTargets[next] : null;
                break;
            }
        }
        if (nextTarget == null)
            return;

        m_chordLinksContainer = new GameObject("ChordLinks").transform;
        m_chordLinksContainer.parent = transform;
        m_chordLinksContainer.localPosition = Vector3.zero;

        ColourSet cs = Singleton<PackManager>.Instance.CurrentColourSet;
        // Example: this target at row 1 and the next at row 4 give n = 2 links, at rows 2 and 3.
        int n = nextTarget.Position.y - Position.y - 1;
        Vector2I pos = Position;
        float z = transform.position.z;
        m_chordLinks = new SpriteRenderer[n];

        for (int i = 0; i < n; i++)
        {
            pos.y++;

            GameObject clone = Instantiate(handleLinkResource, pos.ToWorld(z), Quaternion.identity);
            clone.transform.SetParent(m_chordLinksContainer, true); // True for world stay.
            SpriteRenderer sr = clone.GetComponentInChildren<SpriteRenderer>();
            // Links take the dark colour over ground and the ground colour elsewhere.
            sr.color = m_runtimeLevel.HasGround(pos) ? cs.MiscDarkColours : cs.GroundColour;
            m_chordLinks[i] = sr;
        }
    }
}
