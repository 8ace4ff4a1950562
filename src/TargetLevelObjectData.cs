/*
 * Data for a target cell, storing whether it is extended and an end column; both are written to
 * JSON as Extended and ExtendedEndX.
 */
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class TargetLevelObjectData : LevelObjectData {
  public bool IsExtended {
    get { return m_extended; }
    set { m_extended = value; }
  }

  [SerializeField]
  [JsonProperty("Extended")]
  private bool m_extended;

  public int ExtendedEndX {
    get { return m_extendedEndX; }
    set { m_extendedEndX = value; }
  }

  [SerializeField]
  [JsonProperty("ExtendedEndX")]
  private int m_extendedEndX;

  public TargetLevelObjectData() {
    ObjectType = Type.Target;
  }
}
