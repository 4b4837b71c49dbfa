/*
 * Wraps one AssetBundleGroup per manifest name and adds per-manifest simulate mode handling plus
 * URL setup that can happen before the group knows its bundles. In EditorDirect mode most members
 * return at once with a fixed answer without touching the group: loaded, cached or contained read
 * true, dirty or needing download read false, arrays come back empty and promises are already
 * resolved. Bundle URLs set before the group's loaders are built, or for a name the group does not
 * list, wait in _delayAssignUrlMap. Build applies them once BuildIfDirty resolves. Other members
 * forward directly to the group.
 */
using System.Linq;
using MS.Task;
using System.Collections.Generic;
using MS.ULog;

namespace Unity.XAssets
{
    /// <summary>
    /// AssetBundle Group refer to the {AssetName}.manifest asset crossed AssetBundles builded by unity Building pipeline
    /// </summary>
    public class CrossAssetBundleGroup
    {
        /// <summary>
        /// Fetched from ULogSystem on every access rather than stored.
        /// </summary>
        static ULogSystem.Logger logger
        {
            get
            {
                return ULogSystem.GetLogger(typeof(CrossAssetBundleGroup));
            }
        }

        AssetBundleGroup _bundleGroup;
        /// <summary>
        /// The last variant list given to ConfigVariants, stored as an empty set when that list is
        /// null.
        /// </summary>
        HashSet<string> _variantsSet = new HashSet<string>();
        /// <summary>
        /// URLs keyed by bundle name, waiting for the group to list that bundle. A later call for
        /// the same name replaces the earlier one.
        /// </summary>
        Dictionary<string, string[]> _delayAssignUrlMap = new Dictionary<string, string[]>();
        public CrossAssetBundleGroup(string manifestName)
        {
            // ConfigManifestDownloadURL and ConfigManifestVersion set the manifest's location and
            // version afterwards.
            _bundleGroup = new AssetBundleGroup(manifestName, null);
        }

        public void ConfigManifestDownloadURL(string[] urls)
        {
            // Keeps the group's current desired manifest version and only replaces the URLs.
            _bundleGroup.ConfigManifestLocation(urls, _bundleGroup.manifestDesiredVersion);
        }

        public void ConfigManifestVersion(int version)
        {
            _bundleGroup.ConfigManifestVersion(version);
        }

        /// <summary>
        /// urls needs at least one entry, because urls[0] is logged before the simulate mode check.
        /// In EditorDirect the URLs are dropped, not stored.
        /// </summary>
        public void ConfigAssetBundleDownloadURL(string variantAssetbundleName, string[] urls)
        {
            logger.LogFormat("ConfigAssetBundleDownloadURL: {1} = {0}", urls[0], variantAssetbundleName);
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return;
            }

            // The URLs go straight to the group only if its loaders are built and it knows the
            // name; otherwise they wait for Build.
            if (_bundleGroup.isLoadersBuild && _bundleGroup.ContainsAssetBundle(variantAssetbundleName))
            {
                _bundleGroup.ConfigAssetBundleURL(variantAssetbundleName, urls);
            }
            else
            {
                if (_delayAssignUrlMap.ContainsKey(variantAssetbundleName))
                {
                    _delayAssignUrlMap[variantAssetbundleName] = urls;
                }
                else
                {
                    _delayAssignUrlMap.Add(variantAssetbundleName, urls);
                }
            }
        }

        /// <summary>
        /// Also clears the pending URLs, so a URL queued before the group was built is lost as
        /// well.
        /// </summary>
        public void ClearLocationConfigs()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return;
            }
            _bundleGroup.ClearLocationConfigs();
            _delayAssignUrlMap.Clear();
        }

        /// <summary>
        /// A null list is stored as an empty set but is still passed to the group as null.
        /// </summary>
        public void ConfigVariants(string[] variants)
        {
            if (variants != null)
            {
                _variantsSet = new HashSet<string>(variants);
            }
            else
            {
                _variantsSet = new HashSet<string>();
            }
            _bundleGroup.ConfigVariantsFallback(variants);
        }

        /// <summary>
        /// Once BuildIfDirty resolves, pending URLs are applied to the bundles the group now lists,
        /// and the build result is passed on unchanged.
        /// </summary>
        public MS.Task.Promise Build()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return MS.Task.Promise.Resolve(null);
            }
            return _bundleGroup.BuildIfDirty().Then(value =>
            {
                _AssignAssetBundleDownloadURLs();
                return value;
            });
        }

        public string manifestName
        {
            get { return _bundleGroup.manifestName; }
        }

        /// <summary>
        /// The manifest queries here and below treat EditorDirect as a manifest that is loaded,
        /// current, cached and internal and that needs no download.
        /// </summary>
        public bool isManifestLoaded
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return true;
                }
                return _bundleGroup.isManifestLoaded;
            }
        }

        public bool isManifestDirty
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return false;
                }
                return _bundleGroup.isManifestLoadedVersionDirty;
            }
        }

        public bool isManifestCached
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return true;
                }
                return _bundleGroup.isManifestVersionCached;
            }
        }

        public bool isManifestInternal
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return true;
                }
                return _bundleGroup.isManifestInternal;
            }
        }

        public bool shouldManifestDownload
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return false;
                }
                return _bundleGroup.shouldManifestDownload;
            }
        }

        /// <summary>
        /// AB需要下载不一定代表需要重新下载
        /// 1.必须经过检测CheckIfDownloadRequiredAsync后才准确
        /// 2.如果不主动调用CheckIfDownloadRequiredAsync，那么Manifest通常需要下载，而AB只需要下载镜像中不存在的
        /// </summary>
        public bool hasAssetBundlesToDownload
        {
            get
            {
                if (simulateMode == AssetSimulateMode.EditorDirect)
                {
                    return false;
                }
                return _bundleGroup.hasAssetBundlesToDownload;
            }
        }


        /// <summary>
        /// Read from XAssetsSetting on every access, so a change to the setting takes effect on the
        /// next call to any member.
        /// </summary>
        public AssetSimulateMode simulateMode
        {
            get
            {
                return XAssetsSetting.GetSimulateMode(manifestName);
            }
        }

        /// <summary>
        /// first check if manifest is required,if no,then check if use hash128
        /// then compare the hash128 value,if any asset bundle outdated,should download again!
        /// if hash128 is not used ,only manifest is required to check!
        /// </summary>
        public Promise CheckIfDownloadRequiredAsync()
        {
            // EditorDirect resolves with false, meaning there is nothing to download.
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(false);
            }

            return _bundleGroup.CheckIfDownloadRequiredAsync();
        }

        /// <summary>
        /// Only names the group lists are applied and removed. Entries for other names stay queued
        /// for a later Build.
        /// </summary>
        void _AssignAssetBundleDownloadURLs()
        {
            foreach (var assetbundle in _bundleGroup.allAssetbundleNames)
            {
                if (_delayAssignUrlMap.ContainsKey(assetbundle))
                {
                    _bundleGroup.ConfigAssetBundleURL(assetbundle, _delayAssignUrlMap[assetbundle]);
                    _delayAssignUrlMap.Remove(assetbundle);
                }
            }
        }

        public string[] GetAllBundleNames()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return new string[0];
            }
            return _bundleGroup.allAssetbundleNames;
        }

        public string[] GetAssetBundleNamesLoaded()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return new string[0];
            }
            // The loaded names are copied into a new array.
            return _bundleGroup.loadedBundleNames.ToArray();
        }

        /// <summary>
        /// 使用此接口必须保证已经加载了所有assetbundle!
        /// </summary>
        public bool ContainsAsset(string assetPath)
        {
            if(simulateMode == AssetSimulateMode.EditorDirect)
            {
                return true;
            }
            // The asset-to-bundle map in AssetBundleLoader is static and shared by every loader,
            // so the name found may belong to another manifest's bundle. The answer is then
            // whether this group also contains a bundle of that name.
            string assetBundleName = AssetBundleLoader.FindAssetBundleName(assetPath);
            return _bundleGroup.ContainsAssetBundle(assetBundleName);
        }
        public bool IsAssetBundleCached(string assetBundleName)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return true;
            }

            return _bundleGroup.IsAssetBundleCached(assetBundleName);
        }

        public bool IsAssetBundleDirty(string assetBundleName)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return false;
            }

            return _bundleGroup.IsAssetBundleDirty(assetBundleName);
        }

        public bool ContainsAssetBundle(string assetBundleName)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return true;
            }
            return _bundleGroup.ContainsAssetBundle(assetBundleName);
        }

        public string[] GetUncachedBundleNames()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return new string[0];
            }

            // The group returns loaders, and only their bundle names are passed on, here and in
            // GetDirtyAssetbundleNames.
            return _bundleGroup.GetUncachedLoaders().Select(loader => loader.name).ToArray();
        }

        public string[] GetDirtyAssetbundleNames()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return new string[0];
            }

            return _bundleGroup.GetDirtyLoaders().Select(loader => loader.name).ToArray();
        }

        public bool hasAnyAssetBundlesUncached
        {
            get
            {
                // Builds the full list of uncached names on every read. In EditorDirect the list
                // is empty, so this reads false.
                return GetUncachedBundleNames().Length != 0;
            }
        }

        public bool hasAnyAssetBundlesDirty
        {
            get
            {
                return GetDirtyAssetbundleNames().Length != 0;
            }
        }

        /// <summary>
        /// 异步加载Assetbundle,一般可以在热更新过程中下载资源
        /// </summary>
        public Promise LoadBundleAsync(string bundleName)
        {
            // Loads one bundle through the group. EditorDirect resolves with null at once.
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(null);
            }
            return _bundleGroup.LoadAssetBundleAsync(bundleName);
        }

        public Promise ReloadAllDirtyBundles()
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(null);
            }
            // Passes unloadAll as false, so assets already loaded from the old bundles stay in
            // memory.
            return _bundleGroup.ReloadDirtyAssetBundles(false);
        }

        /// <summary>
        /// Same as the two-argument overload with unloadAll set to false.
        /// </summary>
        public Promise ReloadBundles(AssetBundleLoader.ReloadOptions options)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(null);
            }
            return _bundleGroup.ReloadAssetBundles(options, false);
        }

        /// <summary>
        /// parameter
        /// unloadAll:
        /// Native objects and managed wrappers for all assets contained in the bundle will be destroyed, so if ever accessed later, they will be re-loaded from file.
        /// If false, only the internal Unity asset bundle object will be destroyed. Native objects and managed wrappers for all assets contained in the bundle will remain in memory, 
        /// and continue to function correctly.However, loading the same bundle from file will result in a second copy of the bundle to be loaded into memory
        /// </summary>
        public Promise ReloadBundles(AssetBundleLoader.ReloadOptions options, bool unloadAll)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(null);
            }
            return _bundleGroup.ReloadAssetBundles(options, unloadAll);
        }

        /// <summary>
        /// load all assetbundles async for background house keeping
        /// </summary>
        public Promise LoadAllAssetBundlesAsync()
        {
            // EditorDirect resolves with null without loading anything.
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                return Promise.Resolve(null);
            }
            return _bundleGroup.LoadAllAssetbundlesAsync();
        }

        public bool IsAssetBundleLoaded(string bundleName)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                // EditorDirect reports every name as loaded, including names no manifest lists.
                return true;
            }
            return _bundleGroup.IsAssetBundleLoaded(bundleName);
        }

        public UnityEngine.Object[] LoadAllAssets(string assetbundleName)
        {
            if (simulateMode == AssetSimulateMode.EditorDirect)
            {
                // EditorDirect returns an empty array instead of forwarding to the group.
                return new UnityEngine.Object[0];
            }
            return _bundleGroup.LoadAllAssets(assetbundleName);
        }
    }
}
