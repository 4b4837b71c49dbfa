// Stand-in for the Unity engine: Resources.Load from the Resources folders of the packages and the
// program, merged in the output folder (TextAsset from text files, AudioClip from .wav files, a
// ScriptableObject from JSON), TextAsset, and PlayerPrefs, kept for the run. Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
        {
        }

        internal TextAsset(byte[] bytes)
        {
            _bytes = bytes;
        }

        public string text { get { return Encoding.UTF8.GetString(_bytes); } }
        public byte[] bytes { get { return _bytes; } }
    }

    public static class Resources
    {
        static readonly string[] textExtensions = { ".txt", ".json", ".yaml", ".csv", ".bytes", ".xml" };
        internal static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        static string root { get { return Path.Combine(AppContext.BaseDirectory, "Resources"); } }

        /// <summary>The same path and type give the same object, as in Unity; a missing resource gives null.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue((path, typeof(T)), out var asset) || !asset)
            {
                asset = LoadFile(path, typeof(T));
                if (asset)
                {
                    asset.name = Path.GetFileName(path);
                    loaded[(path, typeof(T))] = asset;
                }
            }
            return (T)asset;
        }

        static Object LoadFile(string path, Type type)
        {
            var file = Path.Combine(root, path);
            if (type == typeof(TextAsset))
            {
                foreach (var extension in textExtensions)
                {
                    if (File.Exists(file + extension))
                    {
                        return new TextAsset(File.ReadAllBytes(file + extension));
                    }
                }
            }
            else if (type == typeof(AudioClip) && File.Exists(file + ".wav"))
            {
                return new AudioClip();
            }
            else if (typeof(ScriptableObject).IsAssignableFrom(type) && File.Exists(file + ".json"))
            {
                var so = ScriptableObject.CreateInstance(type);
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file + ".json"), so);
                return so;
            }
            return null;
        }
    }

    /// <summary>Values are kept for the run; the host's Reset clears them.</summary>
    public static class PlayerPrefs
    {
        internal static readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue) { return values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static void SetInt(string key, int value) { values[key] = value; }
        public static string GetString(string key, string defaultValue) { return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void SetString(string key, string value) { values[key] = value; }
        public static void DeleteKey(string key) { values.Remove(key); }
    }
}
