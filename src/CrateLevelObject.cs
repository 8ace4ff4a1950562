/*
 * Drives a pushable crate, which always collides, and may belong to a chord of crates. After
 * spawning, each crate finds its chord's crates by id and sorts them. It then builds link sprites
 * across the rows between itself and the next crate in that order. The crate's scale is set on its
 * parent, and the link container, which is a sibling under that parent, gets the inverse scale. A
 * push follows the order StartMove, Move (repeated), then EndMove. StartMove chooses an animation
 * clip, hides the batched sprites and tweens colours. Move scrubs that clip and moves the parent.
 * EndMove restores scale, refreshes and shows the batch entries, and plays the got-target effect
 * on arrival.
 */
using System;
using UnityEngine;
using Prime31.ZestKit;

/// <summary>
/// Represents any single object inside of a level.
/// </summary>
public class CrateLevelObject : LevelObject {
  public CrateLevelObject[] ChordCrates {
    get { return m_chordCrates; }
  }

  public bool IsInFailState { get; set; }

  private string m_anim;
  private CrateLevelObject[] m_chordCrates;
  private SpriteRenderer[] m_chordLinks;
  /// <summary>
  /// This is filled only by OnPreBuildMeshes; null means the links have no batch entries.
  /// </summary>
  private int[] m_chordLinksBatchHandles;
  private Transform m_chordLinksContainer;
  private BatchRendererBatch m_linkBatch;

  public bool HasTarget {
    get { return m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Target) != null; }
  }

  /// <summary>
  /// Moving keeps the crate at zero local offset and moves its parent instead, keeping the parent's
  /// z. The scale is then reset, because the on-target state may have changed.
  /// </summary>
  public override Vector2I Position {
    get { return base.Position; }
    set {
      base.Position = value;
      Transform parent = transform.parent;
      transform.localPosition = Vector3.zero;
      float z = parent.position.z;
      parent.position = value.ToWorld(z);
      SetScale(EndScale);
    }
  }

  public override bool IsCollision {
    get { return true; } // All Crate objects are collisions
  }

  public override void OnPostSpawn() {
    base.OnPostSpawn();
    SetScale(EndScale);

    // A crate not in a chord is treated as a one-crate chord of itself. Old link objects are
    // destroyed first, with their links and batch handles, because this method can run again.
    LevelData.Chord chord = m_runtimeLevel.LevelData.GetChord(Data);
    if (m_chordLinksContainer) {
      m_chordLinksContainer.gameObject.DestroySafe();
      m_chordLinksContainer = null;
      m_chordLinks = null;
      m_chordLinksBatchHandles = null;
    }

    if (chord == null) {
      m_chordCrates = new CrateLevelObject[1] { this };
    } else {
      var chordIds = chord.Ids;

      m_chordCrates = new CrateLevelObject[chordIds.Count];
      for (int i = 0, iMax = chordIds.Count; i < iMax; ++i) {
        string id = chordIds[i];
        CrateLevelObject crate = m_runtimeLevel.FindObjectById(id) as CrateLevelObject;
        Debug.Assert(crate != null);
        m_chordCrates[i] = crate;
      }

      Array.Sort(m_chordCrates);

      CreateChordLinks();
    }

    SetSpriteColour();
    var colourSet = Singleton<PackManager>.Instance.CurrentColourSet;

    if (m_chordLinks != null && m_chordLinks.Length != 0) {
      // Links take this crate's row colour when it is on a target; otherwise they take the chord
      // link colour.
      var linkColour = HasTarget ? colourSet.GetColour(Position.y) : colourSet.CrateChordLinkColour;
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        m_chordLinks[i].color = linkColour;
      }
    }

    var batchRenderer = Singleton<BatchRenderer>.Instance;
    if (batchRenderer.enabled) {
      // The link batch exists only while the batch renderer is enabled, and OnPreBuildMeshes needs
      // it to register links.
      m_linkBatch = batchRenderer.GetBatch(BatchRenderer.BatchConfig.BatchType.CrateChordLink);
    }
  }

  public void SetSpriteColour() {
    ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
    var col = HasTarget ? colourSet.GetColour(Position.y) : colourSet.CrateDefaultColour;
    Sprite.color = col;
  }

  public override void UpdateColour() {
    // Crates are unaffected by player hints
  }

  public override void StartIntroOutroAnim(string anim) {
    base.StartIntroOutroAnim(anim);

    if (m_chordLinksContainer) {
      m_chordLinksContainer.gameObject.SetActive(true);
      // An intro starts the links fully transparent and an outro starts them opaque, ready for the
      // fade in PlayIntroOutroAnim.
      bool intro = (anim == "Intro");
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        if (m_linkBatch != null) {
          m_linkBatch.SetVisible(m_chordLinksBatchHandles[i], false);
        }

        var link = m_chordLinks[i];
        var col = link.color;
        col.a = intro ? 0f : 1f;
        link.color = col;
      }
    }
  }

  public override void PlayIntroOutroAnim(string anim) {
    base.PlayIntroOutroAnim(anim);

    if (m_chordLinksContainer) {
      bool intro = anim == "Intro";
      const float endAlpha = 0f;
      const float toAlpha = 1f;
      const float duration = 0.3f;
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        // Intro links fade from alpha 0 to 1 over 0.3 seconds, and outro links fade from 1 to 0.
        m_chordLinks[i].ZKalphaTo(intro ? toAlpha : endAlpha, duration).setFrom(intro ? endAlpha : toAlpha).start();
      }
    }
  }

  public override void StopIntroOutroAnim(bool intro) {
    base.StopIntroOutroAnim(intro);
    
    if (m_animator == null) {
      return;
    }

    m_animator.transform.localScale = Vector3.one;
    // After an outro the crate is left at zero scale; after an intro it takes its resting scale.
    SetScale(intro ? EndScale : Vector3.zero);

    if (m_chordLinksContainer && m_linkBatch != null) {
      // The GameObject links are hidden again once the batch takes over drawing them.
      m_chordLinksContainer.gameObject.SetActive(false);
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        m_linkBatch.SetVisible(m_chordLinksBatchHandles[i], true);
      }
    }
  }

  /// <summary>
  /// This needs both the links and m_linkBatch from OnPostSpawn. Without them no handles are made,
  /// and StartMove and EndMove skip the link batch because they check m_chordLinksBatchHandles for
  /// null.
  /// </summary>
  public override void OnPreBuildMeshes() {
    if (m_chordLinks != null && m_chordLinks.Length != 0 && m_linkBatch != null) {
      m_chordLinksBatchHandles = new int[m_chordLinks.Length];
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        m_chordLinksBatchHandles[i] = m_linkBatch.Add(m_chordLinks[i]);
      }
    }
  }

  public void StartMove(Vector2I delta, float moveDuration) {
    m_animator.enabled = true;
    // Any delta other than left, right or up selects the down animation.
    if (delta.Equals(Vector2I.left)) {
      m_anim = "CratePushedLeft";
    } else if (delta.Equals(Vector2I.right)) {
      m_anim = "CratePushedRight";
    } else if (delta.Equals(Vector2I.up)) {
      m_anim = "CratePushedUp";
    } else {
      m_anim = "CratePushedDown";
    }

    if (m_batchHandle != -1) {
      m_batch.SetVisible(m_batchHandle, false);
    }

    if (m_chordLinksBatchHandles != null) {
      // While moving, the links are drawn by their own GameObjects rather than by the batch.
      m_chordLinksContainer.gameObject.SetActive(true);
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        m_linkBatch.SetVisible(m_chordLinksBatchHandles[i], false);
      }
    }

    var targetPos = Position + delta;
    bool fromTargetExists = m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Target) != null;
    bool toTargetExists = m_runtimeLevel.GetObjectOfType(targetPos, LevelObjectData.Type.Target) != null;

    // When neither cell has a target, the colours stay as they are.
    if (!fromTargetExists && !toTargetExists) {
      return;
    }

    ColourSet set = Singleton<PackManager>.Instance.CurrentColourSet;
    Color defaultCol = set.CrateDefaultColour;
    Color fromCol = fromTargetExists ? set.GetColour(Position.y) : defaultCol;
    Color toCol = toTargetExists ? set.GetColour(targetPos.y) : defaultCol;

    if (m_batchHandle != -1) {
      m_batch.SetColour(m_batchHandle, toCol);
    }

    Sprite.ZKcolorTo(toCol, moveDuration).setFrom(fromCol).start();

    if (m_chordLinks != null && m_chordLinks.Length != 0) {
      // The chord link colours need to lerp as they are in the world rather than parent objects.
      // Off a target the links keep the chord link colour they were given at spawn.
      Color linkCol = set.CrateChordLinkColour;
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        // Each link takes the colour of the row it sits in, since links span several rows.
        Vector2I intPos = Vector2I.FromWorld(m_chordLinks[i].transform.position);
        toCol = toTargetExists ? set.GetColour(intPos.y) : linkCol;
        m_chordLinks[i].ZKcolorTo(toCol, moveDuration).setFrom(fromTargetExists ? fromCol : linkCol).start();
        if (m_linkBatch != null) {
          m_linkBatch.SetColour(m_chordLinksBatchHandles[i], toCol);
        }
      }
    }
  }

  public void EndMove(Vector2I prevPos) {
    m_animator.enabled = false;
    m_animator.transform.localScale = Vector3.one;
    // The scale is reapplied because the crate may have moved on or off a target.
    SetScale(EndScale);

    if (m_batchHandle != -1) {
      m_batch.RefreshPosition(m_batchHandle);
      m_batch.SetVisible(m_batchHandle, true);
    }

    if (m_chordLinksBatchHandles != null) {
      m_chordLinksContainer.gameObject.SetActive(false);
      for (int i = 0, iMax = m_chordLinks.Length; i < iMax; ++i) {
        int handle = m_chordLinksBatchHandles[i];
        m_linkBatch.RefreshPosition(handle);
        m_linkBatch.SetVisible(handle, true);
      }
    }

    // A push that ended where it began plays no effect.
    if (prevPos.Equals(Position)) {
      return;
    }
    bool fromTargetExists = m_runtimeLevel.GetObjectOfType(prevPos, LevelObjectData.Type.Target) != null;

    bool hasTarget = HasTarget;
    if (!hasTarget && !fromTargetExists) {
      return;
    }

    ColourSet set = Singleton<PackManager>.Instance.CurrentColourSet;

    // The effect plays only when the crate lands on a target; leaving a target only avoids the
    // early return.
    if (hasTarget) {
      Color col = set.GetColour(Position.y);
      Singleton<FxManager>.Instance.PlayGotTargetFx(ObjectType, transform.position, true, col);
    }
  }

  public override void PingFx() {
    ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
    var col = HasTarget ? colourSet.GetColour(Position.y) : colourSet.CrateDefaultColour;
    if (IsInFailState) {
      Singleton<FxManager>.Instance.PlayFailStateFx(ObjectType, transform.position, true, col);
      return;
    }
    Singleton<FxManager>.Instance.PlayPingFx(ObjectType, transform.position, true, col);
  }

  public void Move(float t, Vector3 pos) {
    m_animator.Play(m_anim, 0, t);
    transform.parent.position = pos;
  }

  public override void Play(float delay) {
    SampleSet samples = Singleton<SampleSet>.Instance;
    if (HasTarget) {
      return;
    }
    AudioClip clip = IsInFailState ? samples.FailState : samples.CrateNotes[Position.y];
    // The fail-state sample gets a random pitch within FailStatePitchRange; a normal note keeps
    // pitch 1 and uses the clip for its row.
    float pitch = IsInFailState ? UnityEngine.Random.Range(samples.FailStatePitchRange.x, samples.FailStatePitchRange.y) : 1;
    Singleton<SoundPlayer>.Instance.Play(clip, delay, 1, 0, pitch);
  }

  protected override void OnPingFinished() {
    base.OnPingFinished();
    m_animator.transform.localScale = Vector3.one;
    SetScale(EndScale);
  }

  protected override Vector3 EndScale {
    get {
      var controller = LevelController.Instance;
      if (controller == null) {
        return Vector3.one;
      }

      float scale = controller.CrateOnTargetScale;
      Vector3 targetScale = new Vector3(scale, scale, scale);
      return HasTarget ? targetScale : Vector3.one;
    }
  }

  private void CreateChordLinks() {
    if (m_chordCrates == null || m_chordCrates.Length <= 1) {
      return;
    }

    GameObject linkPrefab = LevelController.Instance.ChordLinkCratePrefab;

    CrateLevelObject nextCrate = null;
    for (int i = 0, iMax = m_chordCrates.Length; i < iMax; ++i) {
      bool isMe = m_chordCrates[i] == this;
      if (isMe) {
        // Only the crate before each gap in the sorted chord builds links, so the last crate
        // builds none.
        int nextCrateIndex = i + 1 < iMax ? i + 1 : -1;
        nextCrate = nextCrateIndex != -1 ? m_chordCrates[nextCrateIndex] : null;
        break;
      }
    }

    if (nextCrate == null) {
      return;
    }

    m_chordLinksContainer = new GameObject("ChordLinks").transform;
    // Parenting the container to the crate's parent lets SetScale's inverse scale cancel the
    // parent's scale.
    m_chordLinksContainer.parent = transform.parent;
    m_chordLinksContainer.localPosition = Vector3.zero;

    // One link fills each row strictly between the two crates. For example, this crate at y=2 and
    // the next at y=5 give 2 links, at y=3 and y=4, in this crate's column.
    int linkCount = nextCrate.Position.y - Position.y - 1;
    Vector2I startIntPos = Position;
    float zPos = transform.position.z;
    m_chordLinks = new SpriteRenderer[linkCount];
    for (int i = 0; i < linkCount; ++i) {
      startIntPos.y++;
      var linkGameObject = (GameObject) Instantiate(linkPrefab, startIntPos.ToWorld(zPos), Quaternion.identity);
      linkGameObject.transform.SetParent(m_chordLinksContainer, true);
      m_chordLinks[i] = linkGameObject.GetComponentInChildren<SpriteRenderer>();
    }

    m_chordLinksContainer.localPosition = new Vector3(0, 0, -0.1f);
  }

  private void SetScale(Vector3 scale) {
    // We only set the scale on the parent, but place the chord links inside this so that they don't scale.
    // We have to manually anti-scale them too, to match the scale of this.
    transform.parent.localScale = scale;
	
    if (m_chordLinksContainer == null) {
      return;
    }
    // A zero component makes the whole container scale zero, avoiding a divide by zero.
    if (scale.x == 0 || scale.y == 0 || scale.z == 0) {
      scale = Vector3.zero;
    } else {
      scale = new Vector3(1f / scale.x, 1f / scale.y, 1f / scale.z);
    }
    m_chordLinksContainer.localScale = scale;
  }
}
