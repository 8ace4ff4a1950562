/*
 * A persistent string key/value store, kept as a list of name/value pairs and written as JSON with
 * Unity's JsonUtility. Load reads the file, or starts empty when the file is missing or
 * unreadable, and records the filename. Every Set and DeleteAll immediately rewrites the whole
 * file. The typed getters parse the stored string and return the caller's default when the key is
 * absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class Flags
{
    /// <summary>
    /// Private and not marked SerializeField, so JsonUtility skips it. Load sets it after
    /// deserialising, and Save needs it set.
    /// </summary>
    private string m_filename = null;

    [Serializable]
    private class Flag
    {
        public string Name;
        public string Value;
    }

    [SerializeField]
    private List<Flag> m_flags = new List<Flag>();

    public void Save()
    {
        // The true argument produces indented, human-readable JSON.
        string serialized = JsonUtility.ToJson(this, true);

        File.WriteAllText(m_filename, serialized);
    }

    public static Flags Load(string filename)
    {
        Flags flags = null;

        if (File.Exists(filename))
        {
            string data = File.ReadAllText(filename);

            try
            {
                flags = JsonUtility.FromJson<Flags>(data);

                // Guards against FromJson giving no object, so callers always receive a usable
                // instance.
                if (flags == null)
                {
                    flags = new Flags();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to load '{0}'", filename);
                Logger.Error("Exception: {0}", ex.Message);

                flags = new Flags();
            }
        }
        else
        {
            flags = new Flags();
        }

        flags.m_filename = filename;

        return flags;
    }
    
    public void DeleteAll()
    {
        m_flags.Clear();
        Save();
    }

    public bool HasKey(string name)
    {
        return GetFlag(name) != null;
    }

    public void Set(string name, string value)
    {
        Flag f = GetAddFlag(name);
        f.Value = value;
        Save();
    }

    public void Set(string name, int value)
    {
        Flag f = GetAddFlag(name);
        // Numbers are stored as text and parsed back by GetInt.
        f.Value = value.ToString();
        Save();
    }

    public void Set(string name, bool value)
    {
        Flag f = GetAddFlag(name);
        // bool.ToString writes "True" or "False", which bool.TryParse in GetBool accepts.
        f.Value = value.ToString();
        Save();
    }

    public string GetString(string name, string defaultValue)
    {
        Flag f = GetFlag(name);

        if (f != null)
        {
            return f.Value;
        }
        else
        {
            return defaultValue;
        }
    }

    public bool GetBool(string name, bool defaultValue)
    {
        Flag f = GetFlag(name);
        bool value = defaultValue;

        if (f != null)
        {
            // If the stored text does not parse, TryParse writes false into value, so the default
            // is not returned in that case.
            bool.TryParse(f.Value, out value);
        }

        return value;
    }

    public int GetInt(string name, int defaultValue)
    {
        Flag f = GetFlag(name);
        int value = defaultValue;

        if (f != null)
        {
            // As with GetBool, unparsable text yields 0 rather than the default.
            int.TryParse(f.Value, out value);
        }

        return value;
    }

    private Flag GetFlag(string name)
    {
        // A linear search where the first match wins. Names stay unique because GetAddFlag reuses
        // an existing entry.
        foreach (Flag f in m_flags)
        {
            if (f.Name == name)
            {
                return f;
            }
        }

        return null;
    }

    private Flag GetAddFlag(string name)
    {
        Flag f = GetFlag(name);

        if (f != null)
        {
            return f;
        }

        f = new Flag() {Name = name};
        m_flags.Add(f);

        return f;
    }
}
