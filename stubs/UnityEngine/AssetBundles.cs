// Stand-in for the Unity engine: asset bundles, their manifest, Hash128, Caching and WWW.
//
// The stand-in's bundle file is a format of its own, not Unity's: a zip archive whose entries are
// the bundle's assets under their lower-case names (paths such as "assets/ui/title.txt").
//  - An entry ending in ".prefab" is a prefab description in JSON, loaded as a prefab asset:
//    {"name": "Coin", "layer": 0, "components": [{"type": "Namespace.Class", "fields": {...}}],
//     "children": [ ...the same shape... ]}; "fields" is read with JsonUtility onto the component.
//  - The entry "assetbundlemanifest" (in a manifest bundle) is the manifest, in JSON:
//    {"bundles": [{"name": "levels", "hash": "<32 hex digits>", "dependencies": ["common"]}]}.
//  - Every other entry is a TextAsset with the entry's bytes.
// An asset's name is its file name without the extension. WWW serves file URLs and paths, finishes
// in the frame after it was made, and LoadFromCacheOrDownload keeps what it loaded for the run.
// Not Unity's code.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        readonly string _hex;

        Hash128(string hex)
        {
            _hex = hex;
        }

        public static Hash128 Parse(string hashString)
        {
            return new Hash128(hashString.ToLowerInvariant().PadLeft(32, '0'));
        }

        public static bool operator ==(Hash128 a, Hash128 b) { return a.ToString() == b.ToString(); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !(a == b); }
        public bool Equals(Hash128 other) { return this == other; }
        public override bool Equals(object other) { return other is Hash128 h && this == h; }
        public override int GetHashCode() { return ToString().GetHashCode(); }
        public override string ToString() { return _hex ?? new string('0', 32); }
    }

    public class AssetBundleManifest : Object
    {
        readonly List<string> _bundles = new List<string>();
        readonly Dictionary<string, Hash128> _hashes = new Dictionary<string, Hash128>();
        readonly Dictionary<string, string[]> _dependencies = new Dictionary<string, string[]>();

        internal AssetBundleManifest(JsonElement json)
        {
            foreach (var bundle in json.GetProperty("bundles").EnumerateArray())
            {
                var name = bundle.GetProperty("name").GetString();
                _bundles.Add(name);
                _hashes[name] = Hash128.Parse(bundle.GetProperty("hash").GetString());
                _dependencies[name] = bundle.TryGetProperty("dependencies", out var deps) ? deps.EnumerateArray().Select(d => d.GetString()).ToArray() : new string[0];
            }
        }

        public string[] GetAllAssetBundles()
        {
            return _bundles.ToArray();
        }

        public Hash128 GetAssetBundleHash(string assetBundleName)
        {
            return _hashes.TryGetValue(assetBundleName, out var hash) ? hash : default(Hash128);
        }

        /// <summary>Direct and indirect dependencies, nearest first.</summary>
        public string[] GetAllDependencies(string assetBundleName)
        {
            var result = new List<string>();
            var queue = new Queue<string>(new[] { assetBundleName });
            while (queue.Count > 0)
            {
                if (!_dependencies.TryGetValue(queue.Dequeue(), out var direct))
                {
                    continue;
                }
                foreach (var dependency in direct)
                {
                    if (dependency != assetBundleName && !result.Contains(dependency))
                    {
                        result.Add(dependency);
                        queue.Enqueue(dependency);
                    }
                }
            }
            return result.ToArray();
        }
    }

    public class AssetBundleRequest
    {
        readonly int _frame = Engine.frame;
        readonly Object _asset;

        internal AssetBundleRequest(Object asset)
        {
            _asset = asset;
        }

        /// <summary>The load finishes in the next frame.</summary>
        public bool isDone { get { return Engine.frame > _frame; } }
        public float progress { get { return isDone ? 1 : 0; } }
        public Object asset { get { return isDone ? _asset : null; } }
    }

    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> _entries = new Dictionary<string, byte[]>();
        readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>();

        internal AssetBundle(string name, byte[] data)
        {
            this.name = name;
            using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    using (var stream = entry.Open())
                    using (var bytes = new MemoryStream())
                    {
                        stream.CopyTo(bytes);
                        _entries[entry.FullName.ToLowerInvariant()] = bytes.ToArray();
                    }
                }
            }
        }

        /// <summary>Null, with an error logged, when the file is missing or is not a bundle.</summary>
        public static AssetBundle LoadFromFile(string path)
        {
            return Read(path, () => File.ReadAllBytes(path));
        }

        internal static AssetBundle Read(string path, Func<byte[]> data)
        {
            try
            {
                return new AssetBundle(Path.GetFileName(path), data());
            }
            catch (Exception e) when (e is IOException || e is InvalidDataException || e is UnauthorizedAccessException)
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
        }

        public string[] GetAllAssetNames()
        {
            return _entries.Keys.ToArray();
        }

        public bool Contains(string name)
        {
            return _entries.ContainsKey(name.ToLowerInvariant());
        }

        public T LoadAsset<T>(string name) where T : Object
        {
            return (T)LoadAsset(name, typeof(T));
        }

        /// <summary>Null when the bundle holds no asset of that name and type.</summary>
        public Object LoadAsset(string name, Type type)
        {
            var key = name.ToLowerInvariant();
            if (!_entries.ContainsKey(key))
            {
                return null;
            }
            if (!_assets.TryGetValue(key, out var asset))
            {
                asset = Make(key, _entries[key]);
                asset.name = Path.GetFileNameWithoutExtension(key);
                _assets[key] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            return new AssetBundleRequest(LoadAsset(name, type));
        }

        public Object[] LoadAllAssets()
        {
            return _entries.Keys.Select(key => LoadAsset(key, typeof(Object))).ToArray();
        }

        /// <summary>With unloadAllLoadedObjects the assets loaded from the bundle are destroyed too.</summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (var asset in _assets.Values)
                {
                    Engine.DestroyNow(asset);
                }
            }
            destroyed = true;
        }

        static Object Make(string key, byte[] bytes)
        {
            if (key == "assetbundlemanifest")
            {
                using (var json = JsonDocument.Parse(bytes))
                {
                    return new AssetBundleManifest(json.RootElement);
                }
            }
            if (key.EndsWith(".prefab"))
            {
                using (var json = JsonDocument.Parse(bytes))
                {
                    var prefab = MakePrefab(json.RootElement);
                    Engine.MakeAsset(prefab);
                    return prefab;
                }
            }
            return new TextAsset(bytes);
        }

        static GameObject MakePrefab(JsonElement json)
        {
            var go = new GameObject(json.GetProperty("name").GetString());
            if (json.TryGetProperty("layer", out var layer))
            {
                go.layer = layer.GetInt32();
            }
            if (json.TryGetProperty("children", out var children))
            {
                foreach (var child in children.EnumerateArray())
                {
                    MakePrefab(child).transform.SetParentSilently(go.transform);
                }
            }
            Engine.MakeAsset(go);
            if (json.TryGetProperty("components", out var components))
            {
                foreach (var component in components.EnumerateArray())
                {
                    var typeName = component.GetProperty("type").GetString();
                    var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null)
                        ?? throw new InvalidDataException("Unknown component type in prefab: " + typeName);
                    var added = go.AddComponent(type);
                    if (component.TryGetProperty("fields", out var fields))
                    {
                        Serializer.Overwrite(added, fields);
                    }
                }
            }
            return go;
        }
    }

    /// <summary>What WWW.LoadFromCacheOrDownload keeps, by URL and hash or version, for the run.</summary>
    public static class Caching
    {
        internal static readonly Dictionary<(string, string), byte[]> cache = new Dictionary<(string, string), byte[]>();

        public static bool IsVersionCached(string url, Hash128 hash) { return cache.ContainsKey((url, "hash " + hash)); }
        public static bool IsVersionCached(string url, int version) { return cache.ContainsKey((url, "version " + version)); }
    }

    /// <summary>Serves file URLs (file://...) and paths; the request finishes in the frame after it was made.</summary>
    public class WWW : IDisposable
    {
        readonly int _frame = Engine.frame;
        readonly string _url;
        readonly byte[] _data;
        readonly string _error;
        AssetBundle _assetBundle;

        public WWW(string url) : this(url, null)
        {
        }

        WWW(string url, string cacheVersion)
        {
            _url = url;
            if (cacheVersion != null && Caching.cache.TryGetValue((url, cacheVersion), out _data))
            {
                return;
            }
            var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (!File.Exists(path))
            {
                _error = "404 Not Found: " + url;
                return;
            }
            _data = File.ReadAllBytes(path);
            if (cacheVersion != null)
            {
                Caching.cache[(url, cacheVersion)] = _data;
            }
        }

        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash) { return new WWW(url, "hash " + hash); }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, "version " + version); }

        /// <summary>Nothing native is held here; the bundle read from the request stays usable.</summary>
        public void Dispose()
        {
        }

        public bool isDone { get { return Engine.frame > _frame; } }
        public float progress { get { return isDone ? 1 : 0; } }
        public string error { get { return isDone ? _error : null; } }

        public AssetBundle assetBundle
        {
            get
            {
                if (_assetBundle == null && _data != null)
                {
                    _assetBundle = AssetBundle.Read(_url, () => _data);
                }
                return _assetBundle;
            }
        }
    }
}
