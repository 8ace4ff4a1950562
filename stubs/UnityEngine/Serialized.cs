// Stand-in only: Unity's serialized-field rules, used where the engine copies or fills an object's
// inspector data: Instantiate's deep copy (references inside the copied hierarchy point at the copy)
// and the blank placeholders that stand in for the scene and prefab data that is not written.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Serialized
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_fields = new Dictionary<Type, FieldInfo[]>();

        /// <summary>Fields Unity serializes: public or [SerializeField], not static, readonly or [NonSerialized],
        /// declared anywhere below UnityEngine.Object.</summary>
        public static FieldInfo[] Fields(Type type)
        {
            if (!s_fields.TryGetValue(type, out FieldInfo[] fields))
            {
                var list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(Object) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        bool marked = f.IsPublic || f.IsDefined(typeof(SerializeField), true);
                        if (marked && !f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                        {
                            list.Add(f);
                        }
                    }
                }
                s_fields[type] = fields = list.ToArray();
            }
            return fields;
        }

        public static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !typeof(Object).IsAssignableFrom(type)
                && !typeof(Delegate).IsAssignableFrom(type) && type.IsSerializable;
        }

        /// <summary>Copies the serialized fields of one object onto another, remapping references through map.</summary>
        public static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in Fields(from.GetType()))
            {
                f.SetValue(to, Copy(f.GetValue(from), map, 0));
            }
        }

        private static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                // A null field of a serializable class stays null in the copy. Unity's serializer
                // gives such a field a new instance.
                case null:
                    return null;
                case Object obj:
                    return map.TryGetValue(obj, out Object mapped) ? mapped : obj;
                case string _:
                    return value;
                case Array array:
                    var arrayCopy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), map, depth + 1), i);
                    }
                    return arrayCopy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(Copy(item, map, depth + 1));
                    }
                    return listCopy;
            }
            Type type = value.GetType();
            // From depth 7 down, a class value is shared with the source, not copied, so the copy
            // and the original hold the same object. Unity's own serialization depth limit is ten
            // levels.
            if (depth < 7 && (IsSerializableClass(type) || (type.IsValueType && !type.IsPrimitive && !type.IsEnum && type.Assembly != typeof(Object).Assembly)))
            {
                object copy = type.IsValueType ? value : Activator.CreateInstance(type, true);
                foreach (FieldInfo f in Fields(type))
                {
                    f.SetValue(copy, Copy(f.GetValue(value), map, depth + 1));
                }
                return copy;
            }
            return value;
        }
    }

    /// <summary>Blank stand-ins for every serialized reference a component's inspector data would have set.</summary>
    internal static class Placeholders
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> s_keepEmpty =
            new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

        /// <summary>Fields the scene data leaves empty on purpose: they get no placeholder.</summary>
        public static void KeepEmpty(object target, string[] fieldNames)
        {
            s_keepEmpty.GetOrCreateValue(target).UnionWith(fieldNames);
        }

        public static void CopyKeepEmpty(object from, object to)
        {
            if (s_keepEmpty.TryGetValue(from, out HashSet<string> keep))
            {
                KeepEmpty(to, keep.ToArray());
            }
        }

        public static void Fill(object target, GameObject owner, int depth)
        {
            s_keepEmpty.TryGetValue(target, out HashSet<string> keep);
            foreach (FieldInfo f in Serialized.Fields(target.GetType()))
            {
                if (f.DeclaringType.Assembly == typeof(Object).Assembly || keep != null && keep.Contains(f.Name))
                {
                    continue;
                }
                object value = f.GetValue(target);
                if (value == null)
                {
                    object blank = Make(f.FieldType, f.Name, owner, depth);
                    if (blank != null)
                    {
                        f.SetValue(target, blank);
                    }
                }
                else if (value != null && Serialized.IsSerializableClass(f.FieldType) && depth < 6 && !(value is IList))
                {
                    Fill(value, owner, depth + 1);
                }
            }
        }

        private static object Make(Type type, string fieldName, GameObject owner, int depth)
        {
            if (type == typeof(string))
            {
                return "";
            }
            if (type.IsArray)
            {
                return Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(GameObject))
            {
                return Child(fieldName, owner);
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || IsSingleton(type))
                {
                    return null;
                }
                GameObject child = Child(fieldName, owner);
                return typeof(Transform).IsAssignableFrom(type) ? child.transform : child.AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.Assembly != typeof(Object).Assembly)
                {
                    return null;
                }
                var asset = (Object)Activator.CreateInstance(type, true);
                asset.name = fieldName;
                return asset;
            }
            if (Serialized.IsSerializableClass(type) && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null && depth < 6)
            {
                object blank = Activator.CreateInstance(type, true);
                Fill(blank, owner, depth + 1);
                return blank;
            }
            return null;
        }

        private static bool IsSingleton(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition().Name == "Singleton`1")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>A blank child object; a field named like a prefab gets an object outside the scene instead.</summary>
        private static GameObject Child(string fieldName, GameObject owner)
        {
            bool prefab = fieldName.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0;
            string name = fieldName.StartsWith("m_") ? fieldName.Substring(2) : fieldName;
            SceneData saved = Engine.BuildingScene;
            if (prefab)
            {
                Engine.BuildingScene = SceneData.Asset;
            }
            var child = new GameObject(name, owner.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            Engine.BuildingScene = saved;
            if (!prefab)
            {
                child.transform.SetParent(owner.transform, false);
            }
            return child;
        }
    }
}
