    /*
     * A ScriptableObject, created from the asset menu, that describes how one asset bundle is
     * built: its group, bundle name, asset kind, build type, variants and GUID cache types. When
     * _mainBuildReference is set, the asset is a variant build. The assetsType, buildType,
     * assetbundleName, groupName and guidCacheTypes getters then return the main build's values
     * instead of its own fields, while variants and variantName always come from its own list.
     * OnValidate keeps that reference one level deep by rejecting the asset itself and any main
     * that is itself a variant.
     */
    using System.Collections.Generic;
    using UnityEngine;

    namespace Unity.XAssets.Build
    {
        [CreateAssetMenu(menuName = "AssetBundleBuildMeta",fileName = "_assetbundle_build_meta_")]
        public class AssetBundleBuildMeta : ScriptableObject
        {
            public enum AssetsType
            {
                Assets,
                Scenes,
            }
            public enum BuildType
            {
                Self,
                SubFolders
            }

            [SerializeField]
            private BuildType _buildType;
            [SerializeField]
            private string _groupName;
            [SerializeField]
            private string _assetbundleName;
            [SerializeField]
            private AssetsType _assetsType;
            [SerializeField]
            private List<string> _variants = new List<string>();
            [SerializeField]
            private string[] _guidCacheTypes;
            [SerializeField]
            private AssetBundleBuildMeta _mainBuildReference;

            public string[] variants
            {
                // ToArray returns a new array, so callers cannot change the serialized list
                // through it.
                get { return _variants.ToArray(); }
            }

            public string[] guidCacheTypes
            {
                get
                {
                    if (_mainBuildReference)
                    {
                        // Reads the main build's field directly rather than its property, and
                        // returns the stored array itself rather than a copy. OnValidate rejects a
                        // main that is itself a variant, so one hop is enough.
                        return _mainBuildReference._guidCacheTypes;
                    }
                    return _guidCacheTypes;
                }
            }

            public string variantName
            {
                get
                {
                    var buffer = new System.Text.StringBuilder();
                    int i = 0;
                    // Joins the variants with dots and adds no trailing dot, so ["hd", "cn"] gives
                    // "hd.cn", a single variant gives itself, and an empty list gives an empty
                    // string.
                    foreach (var str in _variants)
                    {
                        buffer.Append(str);
                        if (i < _variants.Count - 1)
                            buffer.Append('.');
                        i++;
                    }
                    return buffer.ToString();
                }
            }

            public bool isVariantBuild
            {
                get { return _mainBuildReference != null; }
            }

            public AssetBundleBuildMeta mainBuildMeta
            {
                get { return _mainBuildReference; }
            }
            /// <summary>
            /// Unity calls OnValidate in the editor when inspector values change. Each check logs a
            /// warning and clears the reference, which turns this asset back into a main build.
            /// </summary>
            void OnValidate()
            {
                if(_mainBuildReference == this)
                {
                    Debug.LogWarning("不能将自己设置为主Build");
                    _mainBuildReference = null;
                }
                if(_mainBuildReference != null && _mainBuildReference.isVariantBuild)
                {
                    _mainBuildReference = null;
                    Debug.LogWarning("不能将一个变种设置为主Build");
                }
            }

            public AssetsType assetsType
            {
                get
                {
                    if (_mainBuildReference)
                        return _mainBuildReference.assetsType;
                    return _assetsType;
                }
            }

            public BuildType buildType
            {
                get
                {
                    if (_mainBuildReference)
                        return _mainBuildReference.buildType;
                    return _buildType;
                }
            }

            public string assetbundleName
            {
                get
                {
                    if (_mainBuildReference)
                        return _mainBuildReference.assetbundleName;
                    return _assetbundleName;
                }
            }

            public string groupName
            {
                get
                {
                    if (_mainBuildReference)
                        return _mainBuildReference.groupName;
                    return _groupName;
                }
            }
        }
    }
