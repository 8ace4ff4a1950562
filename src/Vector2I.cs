using System;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// A cell on the level grid: x is the column (0 on the left), y the row (0 at the top), so up is (0,-1).
/// A cell sits at world (x, -y).
/// </summary>
[Serializable]
[JsonObject(MemberSerialization.OptIn)]
public struct Vector2I : IEquatable<Vector2I>
{
    [JsonProperty("x")]
    public int x;
    [JsonProperty("y")]
    public int y;

    public static readonly Vector2I zero    = new Vector2I(0, 0);
    public static readonly Vector2I up      = new Vector2I(0, -1);
    public static readonly Vector2I down    = new Vector2I(0, 1);
    public static readonly Vector2I left    = new Vector2I(-1, 0);
    public static readonly Vector2I right   = new Vector2I(1, 0);

    public Vector2I(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public float Length { get { return Mathf.Sqrt(x * x + y * y); } }

    public static Vector2I operator +(Vector2I a, Vector2I b) { return new Vector2I(a.x + b.x, a.y + b.y); }

    public static Vector2I operator -(Vector2I a, Vector2I b) { return new Vector2I(a.x - b.x, a.y - b.y); }

    public int Dot(Vector2I other) { return x * other.x + y * other.y; }

    public Vector2 ToVector2() { return new Vector2(x, y); }

    /// <summary>
    /// The world position of the cell at depth z.
    /// </summary>
    public Vector3 ToWorld(float z) { return new Vector3(x, -y, z); }

    /// <summary>
    /// The nearest cell to a world position.
    /// </summary>
    public static Vector2I FromWorld(Vector3 position) { return new Vector2I(Mathf.RoundToInt(position.x), -Mathf.RoundToInt(position.y)); }

    public bool Equals(Vector2I other) { return x == other.x && y == other.y; }

    public override bool Equals(object obj) { return obj is Vector2I other && Equals(other); }

    public override int GetHashCode() { return x * 31 + y; }

    public override string ToString() { return string.Format("({0}, {1})", x, y); }
}
