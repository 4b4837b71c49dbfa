/*
 * Keeps one GUID-to-path map for the whole process. Each loaded bundle adds its own AssetGUIDCache
 * table, built by the deserializers, to this map. A bundle's table is merged into AssetPaths on
 * load and its GUIDs are removed on unload, so GUIDToPath only resolves GUIDs of bundles loaded at
 * that time.
 */
using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;

namespace Unity.XAssets
{
    public class AssetPaths
    {
        /// <summary>
        /// 模拟模式设置
        /// Editor:编辑器模式，加载路径为asset.path
        /// AssetBundle:加载Assetbundle中的资源
        /// </summary>
        public enum SimulateMode
        {
            Editor,
            AssetBundle
        }
        static Dictionary<string, string> _guidToPath = new Dictionary<string, string>();

        /// <summary>
        /// Uses Dictionary.Add, so a GUID already present from another cache throws
        /// ArgumentException, and the entries added before it stay in the map.
        /// </summary>
        public static void AddCache(AssetGUIDCache cache)
        {
            var iterator = cache.Enumerator;
            while (iterator.MoveNext())
            {
                var kv = iterator.Current;
                _guidToPath.Add(kv.Key, kv.Value);
            }
        }

        /// <summary>
        /// Returns null for an unknown GUID.
        /// </summary>
        public static string GUIDToPath(string guid)
        {
            string path;
            if (_guidToPath.TryGetValue(guid, out path))
            {
                return path;
            }
            return null;
        }
        public static void Remove(string guid)
        {
            _guidToPath.Remove(guid);
        }
    }

    public class AssetGUIDCache
    {
        string _assetbundleName;
        Dictionary<string, string> _guidToPath = new Dictionary<string, string>();

        public AssetGUIDCache(string assetbundleName)
        {
            _assetbundleName = assetbundleName;
        }

        public string assetbundleName
        {
            get { return _assetbundleName; }
        }

        /// <summary>
        /// A duplicate GUID within one cache throws.
        /// </summary>
        public void Add(string guid, string path)
        {
            _guidToPath.Add(guid, path);
        }

        public string GUIDToPath(string guid)
        {
            string path = null;
            _guidToPath.TryGetValue(guid, out path);
            return path;
        }

        public int Count
        {
            get
            {
                return _guidToPath.Count;
            }
        }

        public Dictionary<string, string>.Enumerator Enumerator
        {
            get
            {
                return _guidToPath.GetEnumerator();
            }
        }

        public string[] GUIDs
        {
            get
            {
                return _guidToPath.Keys.ToArray();
            }
        }

        /// <summary>
        /// Returns a copy, so changes made to it do not reach the cache.
        /// </summary>
        public Dictionary<string, string> dict
        {
            get
            {
                return new Dictionary<string, string>(_guidToPath);
            }
        }
    }
}
