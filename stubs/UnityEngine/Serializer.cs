// Stand-in for the Unity engine: the rules of Unity's serializer that the packages rely on (which
// fields are serialized, the empty instances a new object gets, Instantiate's copies) and
// JsonUtility on top of them. Not Unity's code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json)
        {
            // Any type is created here, scripts and ScriptableObjects included, which Unity's
            // FromJson refuses.
            var result = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, result);
            return (T)result;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (var document = JsonDocument.Parse(json))
            {
                Serializer.Overwrite(objectToOverwrite, document.RootElement);
            }
        }
    }
}

namespace UnityEngine.StandIn
{
    internal static class Serializer
    {
        const BindingFlags Declared = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>Public or [SerializeField] fields of a type Unity serializes, base classes included.</summary>
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (var f in t.GetFields(Declared))
                {
                    if ((f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && (f.Attributes & FieldAttributes.NotSerialized) == 0 && IsSerializable(f.FieldType))
                    {
                        yield return f;
                    }
                }
            }
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            var element = ElementType(t);
            if (element != null)
            {
                return ElementType(element) == null && IsSerializable(element);
            }
            return IsSerializableClass(t) || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static bool IsSerializableClass(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0 && !t.IsAbstract && !t.IsInterface && !typeof(Delegate).IsAssignableFrom(t)
                && !typeof(Object).IsAssignableFrom(t) && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        /// <summary>The element type of an array or a List, else null.</summary>
        static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;
        }

        static object NewEmpty(Type t)
        {
            return t.IsArray ? Array.CreateInstance(t.GetElementType(), 0) : Activator.CreateInstance(t, true);
        }

        /// <summary>Null lists, arrays and serializable class fields (UnityEvents among them) become empty instances.</summary>
        internal static void InitDefaults(object target, int depth = 0)
        {
            // Nesting stops here after eight levels, fewer than the ten that Unity's serializer
            // allows.
            if (depth > 7)
            {
                return;
            }
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var value = f.GetValue(target);
                if (value == null && (ElementType(t) != null || IsSerializableClass(t)))
                {
                    value = NewEmpty(t);
                    f.SetValue(target, value);
                }
                if (value != null && IsSerializableClass(t))
                {
                    InitDefaults(value, depth + 1);
                }
            }
        }

        /// <summary>Instantiate's copy: references to objects of the copied hierarchy point at their copies.</summary>
        internal static void Copy(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (value is Object o)
            {
                return map.TryGetValue(o, out var copy) ? copy : o;
            }
            if (value is Array array)
            {
                var result = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    result.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return result;
            }
            var instance = Activator.CreateInstance(value.GetType(), true);
            if (value is IList list)
            {
                foreach (var item in list)
                {
                    ((IList)instance).Add(CopyValue(item, map));
                }
            }
            else
            {
                Copy(value, instance, map);
            }
            return instance;
        }

        internal static void Overwrite(object target, JsonElement json)
        {
            foreach (var f in Fields(target.GetType()))
            {
                if (json.TryGetProperty(f.Name, out var value))
                {
                    f.SetValue(target, Read(value, f.FieldType, f.GetValue(target)));
                }
            }
            if (target is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }

        /// <summary>Object references are not read: Unity writes them as instance IDs of the running editor.</summary>
        static object Read(JsonElement json, Type t, object existing)
        {
            if (typeof(Object).IsAssignableFrom(t))
            {
                return existing;
            }
            if (json.ValueKind == JsonValueKind.Null)
            {
                return null;
            }
            if (t == typeof(string))
            {
                return json.GetString();
            }
            if (t == typeof(bool))
            {
                return json.GetBoolean();
            }
            if (t.IsEnum)
            {
                return Enum.ToObject(t, json.GetInt64());
            }
            if (t.IsPrimitive)
            {
                return Convert.ChangeType(json.GetDecimal(), t, CultureInfo.InvariantCulture);
            }
            var element = ElementType(t);
            if (element != null)
            {
                var items = new List<object>();
                foreach (var item in json.EnumerateArray())
                {
                    items.Add(Read(item, element, null));
                }
                var result = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++)
                {
                    if (t.IsArray)
                    {
                        result[i] = items[i];
                    }
                    else
                    {
                        result.Add(items[i]);
                    }
                }
                return result;
            }
            var obj = existing ?? Activator.CreateInstance(t, true);
            Overwrite(obj, json);
            return obj;
        }
    }
}
