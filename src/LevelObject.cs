using System;
using Prime31.ZestKit;
using UnityEngine;

/// <summary>
/// Base for every spawned grid object. Sorting compares only the Y grid row, so objects on the same
/// row compare equal and keep no defined order among themselves.
/// </summary>
public abstract class LevelObject : MonoBehaviour, IComparable
{
    [SerializeField] private bool m_updateColour = true; // If true, the object is coloured according to the colour set's intensity, otherwise it keeps its initial colour.
    [SerializeField] protected SpriteRenderer m_sprite;
    [SerializeField] protected Animator m_animator; 
    [SerializeField] protected BatchRenderer.BatchConfig.BatchType m_batchType; // The type of batch that the object should join. Use the smallest possible type to minimise batch switching and the corresponding state changes.
    [SerializeField] protected bool m_playPingAnim = true;

    protected LevelObjectData m_data;   // Data associated with the object, primarily spawn information.
    protected BatchRendererBatch m_batch;    // Batch in which the object is rendered by the batch renderer.
    protected int m_batchHandle = -1;   // Handle identifying the object in the batch.
    protected bool m_playingPingAnim;   // Set to true while the object is playing its ping animation.

    private GameObject m_root;  // The root GameObject under which all objects are spawned.
    private Vector2I m_position;    // The position of the object on the X/Y plane. Use this when setting the position rather than directly modifying the transform.
    protected RuntimeLevel m_runtimeLevel;  // The runtime level in which the object is spawned.

    public GameObject Root {    // Gets the root GameObject
        get { return m_root; }
    }

    /// <summary>
    /// The setter snaps the transform to the grid cell but keeps its current Z, so depth layering
    /// set elsewhere survives moves. Colour is reapplied because it depends on the row.
    /// </summary>
    public virtual Vector2I Position {  // Gets or sets the position on the X/Y plane
        get
        {
            return m_position;
        }
        set
        {
            m_position = value;
            float z = transform.position.z;
            transform.position = m_position.ToWorld(z);
            UpdateColour();
        }
    }

    public LevelObjectData.Type ObjectType {    // Gets the type of object
        get
        {
            return m_data.ObjectType;
        }
    }

    public virtual SpriteRenderer Sprite {  // Gets the primary sprite associated with the object (used for colouring, etc)
        get
        {
            return m_sprite;
        }
    }

    public LevelObjectData Data {   // Gets the runtime data associated with the object.
        get
        {
            return m_data;
        }
    }

    public virtual bool IsCollision {   // Gets a value indicating whether the object should be considered a collision when walking through a level.
        get
        {
            return false;
        }
    }

    public bool IsPlayingIntroOutroAnim {   // Gets a value indicating whether the object is playing its intro or outro animation.
        get;
        private set;
    }

    protected virtual Vector3 EndScale {    // The scale at which the object should be set after it stops scaling.
        get
        {
            return Vector3.one;
        }
    }

    public int CompareTo(object other) {    //<!-- IComparable -->
        // Throws on a non-LevelObject argument. A null argument is never caught here.
        LevelObject otherLevelObject = (LevelObject)other;
        // Ascending by row; for example rows 3 and 7 give -4, so the row-3 object sorts first.
        return Position.y - otherLevelObject.Position.y;
    }

    public virtual void Spawn(LevelObjectData data, GameObject root, int x, int y, RuntimeLevel runtimeLevel) {
        m_root = root;
        m_data = data;
        m_runtimeLevel = runtimeLevel;

        // Set the level object's position.
        runtimeLevel.SetObjectPosition(this, new Vector2I(x, y), true);

        // Add ourselves to the batch renderer if applicable.
        var batchRenderer = BatchRenderer.Instance;
        // Objects are batched only when the renderer is enabled and has a batch of this type.
        // Otherwise m_batchHandle stays -1, which every later batch call checks for.
        if (batchRenderer.enabled && batchRenderer.HasBatch(m_batchType)) {
            m_batch = batchRenderer.GetBatch(m_batchType);
            m_batchHandle = m_batch.Add(Sprite);
        }
    }

    public virtual void OnPreBuildMeshes() {
    }

    public virtual void OnPostSpawn() {
    }

    public virtual void UpdateColour() {    // Updates the object's colour
        if (Sprite && m_updateColour) {
            // Colour is chosen per row of the colour set, so moving vertically changes colour and
            // moving horizontally does not.
            Sprite.color = PackManager.Instance.CurrentColourSet.GetColour(Position.y);
        }
    }

    public virtual void StopPing() {    // Stops the object scaling
        // A disabled component keeps its animator state untouched; an object without an animator
        // has no pulse to stop.
        if (!enabled || m_animator == null) {
            return;
        }
        // A pulse cut short ends as a finished one does, at the resting scale with its batched
        // copy shown again.
        if (m_playingPingAnim) {
            OnPingFinished();
        }
        m_animator.enabled = false;
        m_playingPingAnim = false;
    }

    public virtual void Ping(bool playFx) { // Starts the object scaling up and down once (OnPingFinished will be called when complete)
        if (m_animator == null) {
            return;
        }

        if (playFx) {
            PingFx();
        }

        if (m_playPingAnim) {
            // A ping already in progress is not restarted, so repeated beats do not reset the
            // pulse.
            if (m_playingPingAnim) {
                return;
            }
            Debug.Assert(m_animator.HasState(0, ScalePulseHash));
            m_animator.enabled = true;
            m_animator.Play(ScalePulseHash);
            m_playingPingAnim = true;

            // While the animator drives the sprite, the batched copy is hidden so the object is
            // not drawn twice. OnPingFinished shows it again.
            if (m_batchHandle != -1) {
                m_batch.SetVisible(m_batchHandle, false);
            }
        }
    }

    public virtual void Play(float delay) { // Starts any intro animation or other animation or play feature that should occur at the start of the level.
    }

    public virtual void PingFx() {
        Color colour = PackManager.Instance.CurrentColourSet.GetColour(Position.y);
        PlayPing(colour);
        PlayTargetPing();
    }

    public virtual void StartIntroOutroAnim(string anim) {  // Starts the intro or outro animation
        gameObject.SetActive(true);
        if (m_animator == null) {
            return;
        }
        IsPlayingIntroOutroAnim = true;

        // Only targets and crates start an intro at zero scale, so the animation grows them in
        // from nothing.
        if (anim == "Intro") {
            if (this is TargetLevelObject || this is CrateLevelObject) {
                m_animator.transform.localScale = Vector3.zero;
            }
        }

        m_animator.enabled = true;
        // The animation is posed on its first frame with speed 0. PlayIntroOutroAnim later sets
        // speed to 1 to actually run it.
        m_animator.speed = 0;
        m_animator.Play(anim, 0, 0);
        if (m_batchHandle != -1) {
            m_batch.SetVisible(m_batchHandle, false);
        }
    }

    public virtual void StopIntroOutroAnim(bool intro) {    // Stops the intro or outro and fixes up the level object if required.
        if (!intro) {
            gameObject.SetActive(false);
        }
        if (m_animator == null) {
            return;
        }
        IsPlayingIntroOutroAnim = false;
        m_animator.enabled = false;
        // Intro leaves the object at its resting scale. An outro overrides that with zero so the
        // object stays invisible.
        m_animator.transform.localScale = EndScale;
        if (!intro && m_animator != null) {
            m_animator.transform.localScale = Vector3.zero;
        }
        // The batched sprite is shown again only after an intro. After an outro the object has
        // been deactivated.
        if (intro && m_batchHandle != -1) {
            m_batch.SetVisible(m_batchHandle, true);
        }
    }

    public virtual void PlayIntroOutroAnim(string anim) {   // Plays the intro or outro animation now
        if (m_animator == null) {
            return;
        }
        m_animator.speed = 1;
    }

    public virtual void OnPreDestroy() {    // Called when the object is about to be destroyed.
    }

    protected virtual void OnPingFinished() {   // Called when the ping animation has finished
        m_animator.enabled = false;
        m_animator.transform.localScale = EndScale;
        m_playingPingAnim = false;
        if (m_batchHandle != -1) {
            m_batch.SetVisible(m_batchHandle, true);
        }
    }

    protected void PlayPing(Color colour, bool force = false) {
        FxManager.Instance.PlayPingFx(ObjectType, transform.position, m_updateColour || force, colour);
    }

    protected void PlayTargetPing() {
        var target = this as ITarget;
        if (target != null && target.IsComplete) {
            // Completed targets fire their extra effect on about 60% of pings, to thin out the
            // effect.
            if (UnityEngine.Random.value < 0.4f) {
                return;
            }
                
            Color colour = PackManager.Instance.CurrentColourSet.GetColour(Position.y);
            FxManager.Instance.PlayTargetFx(ObjectType, transform.position, m_updateColour, colour);
        }
    }

    protected virtual void OnAnimationFinished(AnimatorStateInfo stateInfo) {    // Handles any animation finished event.
        // A ScalePulse ending during an intro or outro is ignored so the ping cleanup does not
        // reset the scale mid-animation.
        if (stateInfo.shortNameHash == ScalePulseHash && !IsPlayingIntroOutroAnim) {
            OnPingFinished();
        }
    }

    private static int ScalePulseHash = Animator.StringToHash("ScalePulse");

    /// <summary>
    /// An object without an animator has nothing to hook up. The handler is removed before it is
    /// added, so each behaviour calls it once however often the object is enabled.
    /// </summary>
    private void OnEnable() {   // Called to check if we have any animation behaviours and hook up our event if so
        if (m_animator == null) {
            return;
        }
        foreach (var behaviour in m_animator.GetBehaviours<OnAnimationFinishedBehaviour>()) {
            behaviour.AnimationFinished -= OnAnimationFinished;
            behaviour.AnimationFinished += OnAnimationFinished;
        }
    }
}
