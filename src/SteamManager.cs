using UnityEngine;

/// <summary>
/// Simple singleton for the steam api.
/// </summary>
public class SteamManager : Singleton< SteamManager >
{
    /// <summary>
    /// Set in the inspector.
    /// </summary>
    [SerializeField] private uint m_appId;
}
