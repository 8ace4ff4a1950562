/*
 * Drives a beat that sits on a pivot and plays a drum sound. When a BeatTarget shares its cell, or
 * the level editor is open, the beat plays the drum clip for its row; otherwise it plays the
 * off-target sample. Its resting scale grows to the controller's OnTargetScale while it sits on a
 * BeatTarget. StartIntroOutroAnim turns the component on so Update can track the animated sprite
 * scale, and StopIntroOutroAnim turns it off again. The line sprite is drawn through the batch
 * renderer when that renderer is enabled, and it is hidden for the length of each intro or outro.
 */
using System;
using UnityEngine;
using Prime31.ZestKit;

/// <summary>
/// Represents any single object inside of a level.
/// </summary>
public class BeatLevelObject : PivotAttachmentLevelObject {
  public bool HasTarget {
    get { return m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.BeatTarget) != null; }
  }

  public override Vector2I Position {
    get {
      return base.Position;
    }
    set {
      base.Position = value;
      // Reapplies the on-target scale whenever the beat moves, since whether a BeatTarget lies
      // under it can change.
      Sprite.transform.localScale = EndScale;
    }
  }

  public override void Spawn(LevelObjectData data, GameObject root, int x, int y, RuntimeLevel runtimeLevel) {
    base.Spawn(data, root, x, y, runtimeLevel);

    // The line gets a batch handle only here; while the handle stays -1, every later batch call on
    // it is skipped.
    if (Singleton<BatchRenderer>.Instance.enabled) {
      m_lineBatchHandle = m_batch.Add(m_line);
    }
  }

  public override void Play(float delay) {
    SampleSet samples = Singleton<SampleSet>.Instance;
    AudioClip[] drums = samples.Drums;
    // The row (Position.y) indexes the drum clip array, so each row plays its own drum.
    Singleton<SoundPlayer>.Instance.Play(HasTarget || LevelEditorMenuScreen.IsActive ? drums[Position.y] : samples.BeatOffTarget, delay);
  }

  public override void StartIntroOutroAnim(string anim) {
    base.StartIntroOutroAnim(anim);
    
    if (anim == "Intro") {
      // An intro starts from zero scale so the animation can grow the beat in.
      transform.localScale = Vector3.zero;
      m_sprite.transform.localScale = Vector3.zero;
    }

    if (m_lineBatchHandle != -1) {
      m_batch.SetVisible(m_lineBatchHandle, false);
    }
    // This enables Update, which copies the sprite's animated scale every frame until
    // StopIntroOutroAnim disables it again.
    enabled = true;
  }

  public override void StopIntroOutroAnim(bool intro) {
    base.StopIntroOutroAnim(intro);
    // Snaps to the final animated scale once before Update stops running.
    UpdateScale();
    
    if (m_lineBatchHandle != -1) {
      m_batch.SetVisible(m_lineBatchHandle, true);
    }
    enabled = false;
  }

  public override void PingFx() {
    ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
    var col = HasTarget ? colourSet.GetColour(Position.y) : colourSet.BeatTargetSuccessColour;
    PlayPing(col, true);
  }

  public override void Refresh() {
    base.Refresh();
    if (m_lineBatchHandle != -1) {
      m_batch.RefreshPosition(m_lineBatchHandle);
    }
  }

  protected override Vector3 EndScale {
    get {
      var controller = LevelController.Instance;
      if (controller == null) {
        return Vector3.one;
      }

      float scale = controller.OnTargetScale;
      Vector3 targetScale = new Vector3(scale, scale, scale);
      bool hasTarget = m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.BeatTarget) != null;      
      return hasTarget ? targetScale : Vector3.one;
    }
  }

  protected override void OnPingFinished() {
    base.OnPingFinished();
    transform.localScale = Vector3.one;
  }

  protected void Update() {
    if (!IsPlayingIntroOutroAnim || m_spriteContainer == null) {
      return;
    }
    UpdateScale();
  }

  /// <summary>
  /// The object takes the sprite's scale, and the sprite container takes its reciprocal. For
  /// example, a sprite scale of 0.5 gives the object 0.5 and the container 2. The zero check tests
  /// only x, and for a near-zero x it uses zero instead of a very large reciprocal.
  /// </summary>
  private void UpdateScale() {
    Vector3 spriteScale = m_sprite.transform.localScale;
    transform.localScale = spriteScale;

    // We want the sprite to move with the scale of whatever it is attached to. We don't want it to be scaled by that.
    // Hence the scale scale scale.
    Vector3 containerScale = spriteScale;
    if (spriteScale.x < 0.0001f) {
      containerScale = Vector3.zero;
    } else {
      containerScale = new Vector3(1.0f / spriteScale.x, 1.0f / spriteScale.y, 1.0f / spriteScale.z);
    }
    m_spriteContainer.transform.localScale = containerScale;
    Refresh();
  }

  [SerializeField]
  private Transform m_spriteContainer;

  [SerializeField]
  private SpriteRenderer m_line;

  private int m_lineBatchHandle = -1;
}
