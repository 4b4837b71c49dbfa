    /*
     * Static entry point of the asset system. It keeps a registry of CrossAssetBundleGroup objects
     * keyed by name, plus load and lookup methods that forward asset paths to AssetBundleLoader's
     * static methods. A group must be created once with CreateGroup before GetGroup can find it,
     * and the registry is a plain static dictionary shared by all callers.
     */
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    namespace Unity.XAssets
    {
        public class XAssets
        {
            private static Dictionary<string, CrossAssetBundleGroup> _resGroupMap = new Dictionary<string, CrossAssetBundleGroup>();

            public static CrossAssetBundleGroup CreateGroup(string groupName)
            {
                // A second CreateGroup with the same name throws instead of replacing the existing
                // group.
                if (_resGroupMap.ContainsKey(groupName))
                {
                    throw new Exception("Already create group named:" + groupName);
                }
                _resGroupMap.Add(groupName, new CrossAssetBundleGroup(groupName));
                return _resGroupMap[groupName];
            }

            public static CrossAssetBundleGroup[] allGroups
            {
                get
                {
                    // Copies the values into a new array, so groups created later do not appear in
                    // an array already handed out.
                    return System.Linq.Enumerable.ToArray(_resGroupMap.Values);
                }
            }

            public static bool ContainsGroup(string manifestName)
            {
                return _resGroupMap.ContainsKey(manifestName);
            }

            public static  CrossAssetBundleGroup GetGroup(string manifest)
            {
                // The key is the group name given to CreateGroup; an unknown name yields null
                // rather than an exception.
                if (ContainsGroup(manifest))
                {
                    return _resGroupMap[manifest];
                }
                return null;
            }

            public static UnityEngine.Object Load(string fullPath, Type type)
            {
                return AssetBundleLoader.LoadAsset_S(fullPath, type);
            }

            public static T Load<T>(string fullPath) where T : UnityEngine.Object
            {
                // The explicit cast throws InvalidCastException if the loader returns an object of
                // another type; a null result passes through as null.
                return (T)AssetBundleLoader.LoadAsset_S(fullPath, typeof(T));
            }

            public static MS.Task.Promise LoadPromise(string fullPath, Type type)
            {
                return AssetBundleLoader.LoadAssetPromise_S(fullPath, type);
            }

            public static bool ContainsAsset(string fullPath)
            {
                return AssetBundleLoader.ContainsAsset_S(fullPath);
            }
            [RuntimeInitializeOnLoadMethod]
            static void Launch()
            {
            }
        }
    }
