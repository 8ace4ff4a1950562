/*
 * Pivot data keeps the ids of its attached beats and arms. AddBeat and AddArm create attachment
 * data parented to this pivot's Id and record the new id. Removal hooks prune ids of deleted
 * objects and delete every attachment before the pivot itself goes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class PivotLevelObjectData : LevelObjectData {
  // should only contain a max of 4 entries
  public List<string> BeatIds {
    get { return m_beatIds; }
  }

  [SerializeField]
  [JsonProperty("BeatIds")]
  private List<string> m_beatIds;

  public List<string> ArmIds {
    get { return m_armIds; }
  }

  [SerializeField]
  [JsonProperty("ArmIds")]
  private List<string> m_armIds;

  public PivotLevelObjectData() {
    m_beatIds = new List<string>();
    m_armIds = new List<string>();
    ObjectType = Type.Pivot;
  }

  public bool CanAddBeat() {
    // Returns false only at exactly four beat ids, which is how AddBeat refuses a fifth.
    return m_beatIds.Count != 4;
  }

  // Caller must check CanAddBeat before calling this
  public BeatLevelObjectData AddBeat() {
    if (!CanAddBeat()) {
      return null;
    }
    BeatLevelObjectData beat = new BeatLevelObjectData(Id);
    m_beatIds.Add(beat.Id);
    return beat;
  }

  public ArmLevelObjectData AddArm() {
    ArmLevelObjectData arm = new ArmLevelObjectData(Id);
    m_armIds.Add(arm.Id);
    return arm;
  }

  public PivotAttachmentLevelObjectData AddAttachment(Type attachmentType) {
    if (attachmentType == Type.Beat) {
      return AddBeat();
    } else if (attachmentType == Type.Arm) {
      return AddArm();
    } else {
      Logger.Error("Tried to spawn an invalid attachment type '{0}'", attachmentType);
      return null;
    }
  }

  public override void OnLevelObjectDataRemoved(List<string> removedIds) {
    // Drops any attachment id that was removed elsewhere, so no stale ids remain.
    m_beatIds.RemoveAll(x => removedIds.Contains(x));
    m_armIds.RemoveAll(x => removedIds.Contains(x));
  }

  /// <summary>
  /// Iterates over copies, so removals that edit m_beatIds or m_armIds do not disturb the loop.
  /// </summary>
  public override void OnPreRemoved(LevelData levelData) {
    (new List<string>(m_beatIds)).ForEach(levelData.RemoveLevelObject);
    (new List<string>(m_armIds)).ForEach(levelData.RemoveLevelObject);
  }
}
