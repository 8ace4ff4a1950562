using UnityEngine;

/// <summary>
/// A colour theme pack; its colours are the ColourSet on the same object.
/// </summary>
[RequireComponent(typeof(ColourSet))]
public class ThemePack : Pack
{
    private ColourSet m_colourSet;

    public ColourSet ColourSet { get { return m_colourSet; } }

    private void Awake()
    {
        m_colourSet = GetComponent<ColourSet>();
    }
}
