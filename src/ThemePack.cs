using UnityEngine;

/// <summary>
/// A colour theme pack; its colours are the ColourSet on the same object.
/// </summary>
[RequireComponent(typeof(ColourSet))]
public class ThemePack : Pack
{
    public ColourSet ColourSet { get { return GetComponent<ColourSet>(); } }
}
