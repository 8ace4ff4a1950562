// Stand-in for UnityEngine.Resources and JsonUtility (no Unity on this machine). Resources.Load reads the
// data files the game ships in Resources/ (copied beside the program): a ScriptableObject from its
// serialized fields in JSON (as JsonUtility writes them), an animator controller from its state list, a
// text asset from any file. JsonUtility follows Unity's field rules (public or [SerializeField] fields,
// [Serializable] classes, lists and arrays; no properties, no object references), with Newtonsoft.Json
// doing the reading and writing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public sealed class Resources
    {
        private static readonly Dictionary<(string, Type), Object> s_loaded = new Dictionary<(string, Type), Object>();

        internal static void Reset() { s_loaded.Clear(); }

        /// <summary>The folder the game's data files are copied to.</summary>
        public static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type type)
        {
            if (s_loaded.TryGetValue((path, type), out Object cached) && cached != null)
            {
                return cached;
            }
            string file = Directory.Exists(Path.GetDirectoryName(Path.Combine(Root, path)))
                ? Directory.GetFiles(Path.GetDirectoryName(Path.Combine(Root, path)), Path.GetFileName(path) + ".*").FirstOrDefault()
                : null;
            if (file == null)
            {
                return null;
            }
            string name = Path.GetFileName(path);
            Object loaded = null;
            // Only ScriptableObject, RuntimeAnimatorController and TextAsset are built. Any other
            // type, such as a prefab, sprite or texture, gives null here even when a file matches,
            // while Unity loads those assets.
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                var asset = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
                loaded = asset;
            }
            else if (type == typeof(RuntimeAnimatorController))
            {
                loaded = RuntimeAnimatorController.Parse(name, File.ReadAllText(file));
            }
            else if (type == typeof(TextAsset))
            {
                loaded = new TextAsset { text = File.ReadAllText(file) };
            }
            if (loaded != null)
            {
                loaded.name = name;
                s_loaded[(path, type)] = loaded;
            }
            return loaded;
        }
    }

    public static class JsonUtility
    {
        private sealed class UnityFieldResolver : DefaultContractResolver
        {
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                contract.DefaultCreatorNonPublic = true;
                contract.DefaultCreator = () => Activator.CreateInstance(objectType, true);
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var properties = new List<JsonProperty>();
                foreach (FieldInfo field in Serialized.Fields(type))
                {
                    Type t = field.FieldType;
                    Type element = t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : t;
                    // A Dictionary or another [Serializable] framework type passes this check and
                    // is written. Unity's JsonUtility skips dictionaries.
                    if (typeof(Object).IsAssignableFrom(element) || !(element.IsPrimitive || element.IsEnum || element == typeof(string) || element.IsSerializable))
                    {
                        continue;
                    }
                    JsonProperty property = base.CreateProperty(field, MemberSerialization.Fields);
                    property.PropertyName = field.Name;
                    property.Readable = property.Writable = true;
                    property.Converter = null;
                    property.ItemConverter = null;
                    property.Ignored = false;
                    property.ValueProvider = element != t ? new CollectionValueProvider(field) : new ReflectionValueProvider(field);
                    properties.Add(property);
                }
                return properties;
            }
        }

        /// <summary>A list or array read as null is left empty, never null.</summary>
        private sealed class CollectionValueProvider : IValueProvider
        {
            private readonly FieldInfo m_field;

            public CollectionValueProvider(FieldInfo field) { m_field = field; }

            public object GetValue(object target) { return m_field.GetValue(target); }

            public void SetValue(object target, object value)
            {
                Type t = m_field.FieldType;
                m_field.SetValue(target, value ?? (t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t)));
            }
        }

        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static string ToJson(object obj) { return ToJson(obj, false); }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            // Only the top-level object gets OnBeforeSerialize, and likewise OnAfterDeserialize in
            // FromJsonOverwrite. Unity also calls these callbacks on nested serializable objects.
            var writer = new StringWriter();
            using (var json = new JsonTextWriter(writer) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
            {
                JsonSerializer.Create(s_settings).Serialize(json, obj);
            }
            return writer.ToString();
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            object result = Activator.CreateInstance(type, true);
            FromJsonOverwrite(json, result);
            return result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (!string.IsNullOrEmpty(json))
            {
                JsonConvert.PopulateObject(json, objectToOverwrite, s_settings);
            }
            (objectToOverwrite as ISerializationCallbackReceiver)?.OnAfterDeserialize();
        }
    }
}
