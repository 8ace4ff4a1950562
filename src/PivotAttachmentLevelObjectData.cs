/*
 * Base data for objects attached to a pivot, recording the pivot's Id as ParentId; the
 * parameterless constructor leaves it null.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public abstract class PivotAttachmentLevelObjectData : LevelObjectData {
  public PivotAttachmentLevelObjectData() { }

  public PivotAttachmentLevelObjectData(string parentId) {
    m_parentId = parentId;
  }

  public string ParentId {
    get { return m_parentId; }
  }

  [SerializeField]
  [JsonProperty("ParentId")]
  private string m_parentId;
}
