/*
 * Holds the serialisable record shared by every level object: its type, a unique id, an enabled
 * flag and a grid position. The JSON is opt-in, so only members marked JsonProperty are written.
 * GetTypeFromId maps each type value to its data class, throwing for Level, None and unknown
 * values. Subclasses override the virtual hooks to react to deserialisation and removal.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

[System.Serializable]
[JsonObject(MemberSerialization.OptIn)]
public class LevelObjectData {
  public enum Type {
    Target,
    Crate,
    Player,
    Ground,
    Empty,
    Level,
    Pivot,
    Beat,
    Arm,
    BeatTarget,
    None
  }

  /// <summary>
  /// Player, Ground and Empty share the base data class. Level, and any value not listed including
  /// None, throw ArgumentException.
  /// </summary>
  public static System.Type GetTypeFromId(Type type) {
    switch (type) {
      case Type.Target:
        return typeof(TargetLevelObjectData);
      case Type.Crate:
        return typeof(CrateLevelObjectData);
      case Type.Player:
      case Type.Ground:
      case Type.Empty:
        return typeof(LevelObjectData);
      case Type.Level:
        throw new ArgumentException("Type.Level is an unsupported LevelObject type");
      case Type.Pivot:
        return typeof(PivotLevelObjectData);
      case Type.Beat:
        return typeof(BeatLevelObjectData);
      case Type.Arm:
        return typeof(ArmLevelObjectData);
      case Type.BeatTarget:
        return typeof(BeatTargetLevelObjectData);
      default:
        throw new ArgumentException(type + " is an unknown LevelObject type");
    }
  }

  public Type ObjectType {
    get { return m_objectType; }
    set { m_objectType = value; }
  }

  [SerializeField]
  [JsonProperty("ObjectType")]
  private Type m_objectType;

  public string Id {
    get { return m_id; }
  }

  [SerializeField]
  [JsonProperty("Id")]
  private string m_id;

  public bool Enabled {
    get { return m_enabled; }
    set { m_enabled = value; }
  }

  /// <summary>
  /// Having no JsonProperty, this is not part of the JSON and starts as true in every new instance.
  /// </summary>
  [SerializeField]
  private bool m_enabled = true;

  [JsonProperty("Position")]
  public Vector2I Position { get; set; }

  private LevelObjectData(Type type) {
    m_id = Guid.NewGuid().ToString();
    ObjectType = type;
  }

  /// <summary>
  /// Each new instance gets a fresh GUID; JSON loading then replaces it with the stored Id, since
  /// m_id is a JsonProperty.
  /// </summary>
  public LevelObjectData() {
    m_id = Guid.NewGuid().ToString();
  }

  protected virtual void OnDeserialised() { }

  public virtual void OnLevelObjectDataRemoved(List<string> removedIds) { }

  public virtual void OnPreRemoved(LevelData levelData) { }

  public struct TypeEnumComparer : IEqualityComparer<Type> {
    public bool Equals(Type a, Type b) {
      return a == b;
    }

    /// <summary>
    /// The hash is the enum's integer value, so distinct types never collide.
    /// </summary>
    public int GetHashCode(Type a) {
      return (int) a;
    }
  }
}
