/*
 * Drives a target cell for beats. It counts as complete while a Beat occupies the same grid cell.
 * Its colour switches between a dark colour and the success colour depending on that state. It
 * plays the target sample only when empty and outside the level editor.
 */
using UnityEngine;

/// <summary>
/// Represents any single object inside of a level.
/// </summary>
public class BeatTargetLevelObject : LevelObject, ITarget {
  public bool HasBeat {
    get {
      return m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Beat) != null;
    }
  }

  public bool IsComplete {
    get { return HasBeat; }
  }

  public override void UpdateColour() {
    // With no LevelController instance, the colour is left unchanged.
    if (LevelController.Instance == null) {
      return;
    }
    LevelObject beat = m_runtimeLevel.GetObjectOfType(Position, LevelObjectData.Type.Beat);
    ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
    Sprite.color = beat == null ? colourSet.MiscDarkColours : colourSet.BeatTargetSuccessColour;

    // When the object is batched, the batch entry is given the same colour as the sprite.
    if (m_batch != null) {
      m_batch.SetColour(m_batchHandle, beat == null ? colourSet.MiscDarkColours : colourSet.BeatTargetSuccessColour);
    }
  }

  public override void Play(float delay) {
    if (HasBeat || LevelEditorMenuScreen.IsActive) {
      return;
    }
    SampleSet samples = Singleton<SampleSet>.Instance;
    Singleton<SoundPlayer>.Instance.Play(samples.BeatTarget, delay);
  }

  public override void PingFx() {
    base.PingFx();
    ColourSet colourSet = Singleton<PackManager>.Instance.CurrentColourSet;
    // A completed target pings in its row's colour; an empty one uses the target ping colour.
    var col = IsComplete ? colourSet.GetColour(Position.y) : colourSet.BeatTargetPingColour;
    PlayPing(col, false);
    PlayTargetPing();
  }
}
