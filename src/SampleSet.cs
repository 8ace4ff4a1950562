/*
 * Singleton holding the game's audio clips assigned in the Inspector, with optional replacements
 * from a user sample set on disk. LoadUserDefinedSamples looks for "-sample_set <name>" on the
 * command line. LoadSampleSet parses that set's config file and starts InitSampleSet, which uses
 * reflection to find each private instance field tagged with JsonNameAttribute and loads that
 * field's config entry through LoadSamples, one field at a time. IsLoading stays true until every
 * tagged field has been processed, and a field is replaced only when its files all load.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Serialization;

public class SampleSet : Singleton<SampleSet>
{
    /// <summary>
    /// Names the config key whose files replace the tagged field.
    /// </summary>
    public class JsonNameAttribute : Attribute
    {
        public string Name { get; private set; }

        public JsonNameAttribute(string name)
        {
            Name = name;
        }
    }

    private void LoadSampleSet(string sampleSet)
    {
        // A relative path, so File.Exists resolves it against the process's current working
        // directory.
        string path = Path.Combine("SampleSets", sampleSet);
        string configFile = Path.Combine(path, "samplesetconfig.json");

        if (!File.Exists(configFile))
        {
            Logger.Warning("Tried to load sample set from {0} but it doesn't exist", configFile);
            return;
        }
        else
        {
            try
            {
                string configData = File.ReadAllText(configFile);
                JObject json = JObject.Parse(configData);
                // Only reading and parsing the config happen inside this try. Sample loading
                // continues later in a coroutine run by CoroutineManager.
                Singleton<CoroutineManager>.Instance.StartCoroutine(InitSampleSet(json, path));
            }
            catch (Exception ex)
            {
                // File failed to parse.
                Logger.Error("Failed loading sample set from {0}: {1}", configFile, ex.Message);
                return;
            }
        }
    }

    private IEnumerator InitSampleSet(JObject json, string path)
    {
        IsLoading = true;

        // NonPublic | Instance matches the private serialized clip fields. Public or static fields
        // are not scanned.
        FieldInfo[] fields = typeof(SampleSet).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);

        foreach (FieldInfo field in fields)
        {
            JsonNameAttribute[] customAttributes = (JsonNameAttribute[])field.GetCustomAttributes(typeof(JsonNameAttribute), false);

            if (customAttributes.Length == 1)
            {
                // Yielding on the nested coroutine makes the fields load one after another.
                yield return Singleton<CoroutineManager>.Instance.StartCoroutine(LoadSamples(field, customAttributes[0].Name, json, path));
            }
        }

        IsLoading = false;
    }

    private IEnumerator LoadSamples(FieldInfo field, string jsonName, JObject json, string basePath)
    {
        if (field.FieldType.IsArray)
        {
            // A missing key gives null, which leaves the Inspector clips in place.
            JArray sourceFiles = (JArray)json[jsonName];

            if (sourceFiles == null)
            {
                Logger.Info("No samples for {0} found in user-defined sample set {1}, not overriding", jsonName, basePath);
                yield break;
            }

            AudioClip[] userSounds = new AudioClip[sourceFiles.Count];

            for (int i = 0; i < sourceFiles.Count; ++i)
            {
                string path = Path.Combine(basePath, sourceFiles[i].ToString());
                path = Path.GetFullPath(path);

                // Each listed path is taken relative to the sample set folder, then made absolute
                // to build the file URL.
                if (File.Exists(path))
                {
                    var www = new WWW("file:///" + path);
                    // Yielding the WWW suspends this coroutine until the file has been read.
                    yield return www;

                    if (string.IsNullOrEmpty(www.error))
                    {
                        userSounds[i] = www.GetAudioClip();
                    }
                    www.Dispose();

                    if (userSounds[i] == null)
                    {
                        Logger.Error("Failed to load sample {0} from user-defined sample set {1}", path, basePath);
                        // One missing or unreadable file discards the whole array, so the field
                        // keeps all of its Inspector clips.
                        userSounds = null;
                        break;
                    }

                    // Names the clip after the set folder plus the file name without its
                    // extension, for example SampleSets/Mine/kick.
                    userSounds[i].name = Path.Combine(basePath, Path.GetFileNameWithoutExtension(path));
                }
                else
                {
                    Logger.Error("Sample {0} from user-defined sample set {1} does not exist", path, basePath);
                    userSounds = null;
                    break;
                }
            }

            AudioClip[] clips = (AudioClip[])field.GetValue(this);

            // The file count must equal the current array length. For example, a config listing 12
            // files for a 16-clip field is rejected and logged.
            if (userSounds != null && userSounds.Length == clips.Length)
            {
                Logger.Info("Overriding {1} from user-defined sample set {0}", basePath, jsonName);
                field.SetValue(this, userSounds);
            }
            else if (userSounds != null && userSounds.Length != clips.Length)
            {
                Logger.Error("Insufficint samples provided for {1} in user-defined sample set {0}", basePath, jsonName);
            }
            else
            {
                Logger.Error("Failed to load {1} from user-defined sample set {0}", basePath, jsonName);
            }
        }
        else
        {
            JToken sourceToken = json[jsonName];
            // A single-clip field expects one file name. A missing key or an empty string counts
            // as no override.
            string sourceFile = sourceToken != null ? sourceToken.ToString() : null;

            if (String.IsNullOrEmpty(sourceFile))
            {
                Logger.Info("No sample for {0} found in user-defined sample set {1}, not overriding", jsonName, basePath);
                yield break;
            }

            AudioClip userSound = null;

            string path = Path.Combine(basePath, sourceFile);
            path = Path.GetFullPath(path);

            if (File.Exists(path))
            {
                var www = new WWW("file:///" + path);
                yield return www;

                if (string.IsNullOrEmpty(www.error))
                {
                    userSound = www.GetAudioClip();
                }
                www.Dispose();

                if (userSound == null)
                {
                    Logger.Error("Failed to load sample {0} from user-defined sample set {1}", path, basePath);
                }
                else
                {
                    userSound.name = Path.Combine(basePath, Path.GetFileNameWithoutExtension(path));
                }
            }
            else
            {
                Logger.Error("Sample {0} from user-defined sample set {1} does not exist", path, basePath);
            }

            if (userSound != null)
            {
                Logger.Info("Overriding {1} from user-defined sample set {0}", basePath, jsonName);
                // Unlike the array case, any clip that loads replaces the field, with no count
                // check.
                field.SetValue(this, userSound);
            }
            else
            {
                Logger.Error("Failed to load {1} from user-defined sample set {0}", basePath, jsonName);
            }
        }
    }
    
    [Header("Sounds")]
    [SerializeField]
    [FormerlySerializedAs("m_notes")]
    [JsonName("NoteSounds")]
    private AudioClip[] m_crateNotes = new AudioClip[16];

    [SerializeField]
    [JsonName("GoalSounds")]
    private AudioClip[] m_targetNotes = new AudioClip[16];

    [SerializeField]
    [JsonName("ExtendedGoalSounds")]
    private AudioClip[] m_targetExtendedNotes = new AudioClip[16];

    [SerializeField]
    [JsonName("NoteInExtendedGoalSounds")]
    private AudioClip[] m_goalExtendedNotes = new AudioClip[16];

    [SerializeField]
    [JsonName("NoteInGoalSounds")]
    private AudioClip[] m_goalNotes = new AudioClip[16];

    [SerializeField]
    [JsonName("DrumSounds")]
    private AudioClip[] m_drums = new AudioClip[16];

    [SerializeField]
    [JsonName("BeatOffGoalSound")]
    private AudioClip m_beatOffTarget;

    [SerializeField]
    [JsonName("BeatGoalSound")]
    private AudioClip m_beatTarget;

    /// <summary>
    /// Has no JsonName, so a user sample set never replaces this clip.
    /// </summary>
    [SerializeField]
    private AudioClip m_failState;

    [SerializeField]
    private UnityEngine.Vector2 m_failStatePitchRange = new UnityEngine.Vector2(0.5f, 1.5f);

    /// <summary>
    /// Gets the crate notes.
    /// </summary>
    /// <value>The crate notes.</value>
    public AudioClip[] CrateNotes { get { return m_crateNotes; } }


    /// <summary>
    /// Gets the target notes.
    /// </summary>
    /// <value>The target notes.</value>
    public AudioClip[] TargetNotes { get { return m_targetNotes; } }


    /// <summary>
    /// Gets the target extended notes.
    /// </summary>
    /// <value>The target extended notes.</value>
    public AudioClip[] TargetExtendedNotes { get { return m_targetExtendedNotes; } }


    /// <summary>
    /// Gets the goal extended notes.
    /// </summary>
    /// <value>The goal extended notes.</value>
    public AudioClip[] GoalExtendedNotes { get { return m_goalExtendedNotes; } }


    /// <summary>
    /// Gets the goal notes.
    /// </summary>
    /// <value>The goal notes.</value>
    public AudioClip[] GoalNotes { get { return m_goalNotes; } }


    /// <summary>
    /// Gets the drums.
    /// </summary>
    /// <value>The drums.</value>
    public AudioClip[] Drums { get { return m_drums; } }


    /// <summary>
    /// Gets the beat off target.
    /// </summary>
    /// <value>The beat off target.</value>
    public AudioClip BeatOffTarget { get { return m_beatOffTarget; } }


    /// <summary>
    /// Gets the beat target.
    /// </summary>
    /// <value>The beat target.</value>
    public AudioClip BeatTarget { get { return m_beatTarget; } }

    [SerializeField]
    private AudioClip[] m_starClips;

    public AudioClip FailState { get { return m_failState; } }
    public AudioClip[] StarClips { get { return m_starClips; } }

    public Vector2 FailStatePitchRange { get { return m_failStatePitchRange; } }

    /// <summary>
    /// True if the sample set is still loading lazily in the background.
    /// </summary>
    public bool IsLoading
    {
        // Set by InitSampleSet around the reflective loading.
        get;
        private set;
    }

    /// <summary>
    /// Checks the command-line for a user-defined sample set and loads it.
    /// </summary>
    /// <returns></returns>
    public bool LoadUserDefinedSamples()
    {
        // Index 0 is the executable path, so the scan also sees it but never matches it.
        string[] argv = Environment.GetCommandLineArgs();
        for (int i = 0; i < argv.Length; ++i)
        {
            if (argv[i] == "-sample_set")
            {
                // The argument after the flag is the set name. For example, "-sample_set Mine"
                // loads SampleSets/Mine/samplesetconfig.json.
                ++i;
                if (i < argv.Length)
                {
                    LoadSampleSet(argv[i]);
                    // Returns true as soon as loading is attempted, even if the config is missing
                    // or later loading fails. Only the first occurrence of the flag is used.
                    return true;
                }
            }
        }

        // Reached when the flag is absent or is the last argument.
        return false;
    }
}
