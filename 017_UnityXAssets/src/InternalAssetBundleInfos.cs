    /*
     * Holds the set of asset group names as a process-wide singleton. The static constructor loads
     * it once from a Resources TextAsset parsed as JSON, or creates an empty one with a warning
     * when that asset is missing. Unity serialization does not store HashSet, so the serialization
     * callbacks copy the set into a serialized list before saving and rebuild the set from that
     * list after loading.
     */
    using System.Collections.Generic;
    using UnityEngine;

    namespace Unity.XAssets
    {
        [System.Serializable]
        public class InternalAssetBundleInfos : ISerializationCallbackReceiver
        {
            private static InternalAssetBundleInfos _instance;
            static InternalAssetBundleInfos()
            {
                var asset = Resources.Load<TextAsset>("_InternalAssetBundleInfos");
                if (asset)
                {
                    _instance = JsonUtility.FromJson<InternalAssetBundleInfos>(asset.text);
                }
                else
                {
                    Debug.LogWarning("Missing _InternalAssetBundleInfos in Project, create default instead!");
                    _instance = new InternalAssetBundleInfos();
                }
            }

            public static InternalAssetBundleInfos Get()
            {
                return _instance;
            }

            private HashSet<string> _assetsGroupNames = new HashSet<string>();

            [SerializeField]
            private List<string> _assetGroupNamesList = new List<string>();

            public void AddGroup(string groupName)
            {
                // Adding a name that is already present leaves the set unchanged.
                _assetsGroupNames.Add(groupName);
            }

            public bool RemoveGroup(string groupName)
            {
                // Returns false when the name was not present.
                return _assetsGroupNames.Remove(groupName);
            }

            public bool HasGroup(string groupName)
            {
                return _assetsGroupNames.Contains(groupName);
            }

            public void Clear()
            {
                // Only the set is cleared; the serialized list catches up at the next
                // OnBeforeSerialize.
                _assetsGroupNames.Clear();
            }

            public void OnBeforeSerialize()
            {
                // Clearing first keeps the list an exact copy of the set instead of appending to
                // earlier contents.
                _assetGroupNamesList.Clear();
                foreach (var str in _assetsGroupNames)
                {
                    _assetGroupNamesList.Add(str);
                }
            }

            public void OnAfterDeserialize()
            {
                _assetsGroupNames.Clear();
                foreach (var str in _assetGroupNamesList)
                {
                    _assetsGroupNames.Add(str);
                }
            }

        }
    }
