/*
 * Static wrappers over Unity's console log that format a message and tag it with a level prefix.
 * Debug calls exist only in DEBUG builds, and only Error goes to LogError.
 */
using System.Diagnostics;
using UnityEngine;

public static class Logger
{
    /// <summary>
    /// Conditional removes calls to this method, including evaluation of their arguments, when
    /// DEBUG is not defined.
    /// </summary>
    [Conditional("DEBUG")]
    public static void Debug(string message)
    {
        UnityEngine.Debug.Log(message);
    }

    [Conditional("DEBUG")]
    public static void Debug(string format, params object[] args)
    {
        string message = string.Format(format, args);
        UnityEngine.Debug.Log(message);
    }

    public static void Info(string format, params object[] args)
    {
        string message = string.Format(format, args);
        UnityEngine.Debug.Log("[INFO] " + message);
    }

    public static void Warning(string format, params object[] args)
    {
        string message = string.Format(format, args);
        UnityEngine.Debug.Log("[WARNING] " + message);
    }

    public static void Error(string format, params object[] args)
    {
        string message = string.Format(format, args);
        // LogError marks the entry as an error in the Unity console, unlike the Log calls above.
        UnityEngine.Debug.LogError("[ERROR] " + message);
    }
}
