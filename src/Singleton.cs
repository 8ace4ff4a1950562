using System;
using UnityEngine;

/// <summary>
/// A generic singleton MonoBehaviour.
/// </summary>
/// <typeparam name="T">The type of the derived class.</typeparam>
public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
    /// <summary>
    /// Singleton instance.
    /// </summary>
    public static T Instance { get; private set; }

    /// <summary>
    /// Check validity of singleton instance before awake.
    /// </summary>
    protected virtual void Awake()
    {
        // A second instance destroys its whole GameObject and leaves the first in place.
        if (Instance != null)
        {
            Debug.LogError(String.Format("{0} instance already exists", typeof(T).Name));
            Destroy(gameObject);
            return;
        }

        Instance = this as T;
    }

    /// <summary>
    /// Reset singleton instance.
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Clears Instance so a later instance can register; a second instance destroyed in Awake
        // leaves the first in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
