using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MS.Task;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Unity.XAssets
{
    /// <summary>
    /// Keeps one loader for the group's manifest and one loader per bundle name, with names and
    /// hashes taken from the manifest. BuildIfDirty must finish before the bundle queries and loads
    /// work, because _bundleLoaders stays null until then. A second manifest, found through
    /// InternalAssetBundleInfos, supplies internal hashes to the bundle loaders.
    /// </summary>
    public class AssetBundleGroup
    {
        /// <summary>
        /// Created with version -1. Only ConfigManifestLocation and ConfigManifestVersion change
        /// its URLs and version after that.
        /// </summary>
        private AssetBundleLoader _manifestLoader;
        /// <summary>
        /// Null until _ReGenerateBundleLoaders first runs. Keys are the variant-resolved names from
        /// GenerateBundleVariantNames, so at most one variant of each bundle has a loader.
        /// </summary>
        private Dictionary<string, AssetBundleLoader> _bundleLoaders;
        private AssetBundleManifestWrapper _manifestWrapper;
        private AssetBundleManifestWrapper _internalManifestWrapper;
        /// <summary>
        /// Set once the internal manifest bundle has loaded, even if the manifest asset was then
        /// missing, so that lookup is not tried again.
        /// </summary>
        private bool _internalManifestChecked;
        /// <summary>
        /// Starts true so the first BuildIfDirty always builds loaders, even if the manifest turns
        /// out not to be dirty.
        /// </summary>
        private bool _isVariantsDirty = true;
        /// <summary>
        /// Stays 0 until a manifest loads; it is then set to the loader's desiredVersion.
        /// </summary>
        private int _loadedManifestVersion;
        private string[] _variantsFallback;

        public AssetBundleGroup(string manifestName, string[] urls)
        {
            _manifestLoader = new AssetBundleLoader(manifestName, -1, urls);
        }

        public void ConfigManifestLocation(string[] urls, int version)
        {
            _manifestLoader.UpdateUrl(urls);
            _manifestLoader.UpdateVersion(version);
        }

        public void ConfigManifestVersion(int version)
        {
            _manifestLoader.UpdateVersion(version);
        }

        public void ConfigAssetBundleURL(string assetbundleName, string[] urls)
        {
            // The name is used as given, without the lower-casing the query methods apply, and the
            // manifest must already be loaded.
            _AssertLoader(assetbundleName).UpdateUrl(urls);
        }
        public void ConfigVariantsFallback(string[] variantsFallback)
        {
            _variantsFallback = variantsFallback;
            // Flags a rebuild without touching the manifest, so the next BuildIfDirty picks
            // loaders with the new fallback order.
            _isVariantsDirty = true;
        }
        public void ClearLocationConfigs()
        {
            // Null URLs and version -1 put the manifest loader back to the state the constructor
            // gives it. Bundle loaders keep their hashes and lose only their URLs.
            ConfigManifestLocation(null, -1);
            if (_bundleLoaders != null)
            {
                foreach (var kvp in _bundleLoaders)
                {
                    kvp.Value.UpdateUrl(null);
                }
            }
        }

        public bool isVariantsDirty { get { return _isVariantsDirty; } }

        public bool isManifestInternal { get { return _manifestLoader.isInternal; } }

        public int manifestRunningVersion
        {
            get { return _loadedManifestVersion; }
        }

        public int manifestDesiredVersion
        {
            get { return _manifestLoader.desiredVersion; }
        }
        private void _AssertManifestLoaded()
        {
            if (isManifestLoaded == false)
                throw new Exception("Manifest does not load:" + manifestName);
        }

        private void _AssertLoadersExists()
        {
            if (_bundleLoaders == null)
                throw new Exception("AssetbundleGroup.RebuildAssetbundleLoadersIfDirty should be called first to generate assetbundle loaders");
        }

        private AssetBundleLoader _AssertLoader(string assetbundleName)
        {
            _AssertManifestLoaded();
            if (_bundleLoaders.ContainsKey(assetbundleName))
                return _bundleLoaders[assetbundleName];
            else
                throw new Exception(string.Format("{0} do not exist in group:{1}", assetbundleName, manifestName));
        }

        /// <summary>
        /// Example: desired version 5 with version 4 loaded gives true, so BuildIfDirty reloads the
        /// manifest.
        /// </summary>
        public bool isManifestLoadedVersionDirty
        {
            //return true when manifest is not loaded
            get { return !isManifestLoaded || (_manifestLoader.desiredVersion != _loadedManifestVersion); }
        }

        public bool isManifestVersionCached
        {
            get
            {
                return _manifestLoader.IsVersionCached();
            }
        }
        /// <summary>
        /// A manifest that is internal, or whose desired version is already cached, needs no
        /// download.
        /// </summary>
        public bool shouldManifestDownload
        {
            get
            {
                return !isManifestInternal && !isManifestVersionCached;
            }
        }
        public bool isLoadersBuild
        {
            get { return _bundleLoaders != null; }
        }

        public List<string> loadedBundleNames
        {
            get
            {
                _AssertLoadersExists();
                return _bundleLoaders.Values.Where(arg => arg.isLoaded).Select(arg => arg.name).ToList();
            }
        }

        public string[] allAssetbundleNames
        {
            get
            {
                _AssertLoadersExists();
                return _bundleLoaders.Keys.ToArray();
            }
        }
        public bool ContainsAssetBundle(string name)
        {
            name = name.ToLower();
            _AssertLoadersExists();
            return _bundleLoaders.ContainsKey(name.ToLower());
        }

        public bool IsAssetBundleCached(string name)
        {
            name = name.ToLower();
            _AssertLoadersExists();
            return _AssertLoader(name).IsVersionCached();
        }

        public bool IsAssetBundleDirty(string name)
        {
            name = name.ToLower();
            _AssertLoadersExists();
            return _AssertLoader(name).IsLoadedVersionDirty();
        }

        public bool IsAssetBundleLoaded(string name)
        {
            name = name.ToLower();
            return _AssertLoader(name).isLoaded;
        }

        public Promise LoadAssetBundleAsync(string name)
        {
            name = name.ToLower();
            return _AssertLoader(name).LoadAsync();
        }

        /// <summary>
        /// Chain order matters: the internal manifest loads first so its hashes exist when loaders
        /// are created. Then the main manifest reloads only if its version changed, and the loaders
        /// are regenerated last. Resolves true only when the main manifest was reloaded.
        /// </summary>
        public Promise BuildIfDirty()
        {
            return _LoadInternalManifestIfNeed()
                .Then(value => _ReloadMainManifestIfDirty())
                .Then(value =>
                {
                    // The value is the bool resolved by _ReloadMainManifestIfDirty.
                    var isDirty = (bool)value;
                    if (isVariantsDirty || isDirty)
                    {
                        _ReGenerateBundleLoaders();
                    }
                    return value;
                });
        }

        private Promise _LoadInternalManifestIfNeed()
        {
            // Skips the load when a wrapper already exists, when a load was already done, or when
            // the group has no internal entry; it then resolves with the current wrapper, which
            // may be null.
            if (_internalManifestWrapper != null ||
               _internalManifestChecked ||
               !InternalAssetBundleInfos.Get().HasGroup(manifestName))
            {
                return Promise.Resolve(_internalManifestWrapper);
            }
            else
            {
                // A throwaway loader with null URLs and version -1. Only its manifest asset is
                // kept.
                var internalManifestLoader = new AssetBundleLoader(manifestName, -1, null);
                return internalManifestLoader.LoadPromise()
                    .Then(value =>
                    {
                        _internalManifestChecked = true;
                        var manifest = internalManifestLoader.LoadAsset("assetbundlemanifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                        // The bundle is unloaded right after the manifest asset is read. The
                        // wrapper keeps only the manifest object.
                        internalManifestLoader.Unload(false);
                        if (manifest == null)
                        {
                            return Promise.Reject("Load manifest failed! : " + manifestName);
                        }
                        _internalManifestWrapper = new AssetBundleManifestWrapper(manifest, _variantsFallback);
                        return _internalManifestWrapper;
                    });
            }
        }

        private Promise _ReloadMainManifestIfDirty()
        {
            if (!isManifestLoadedVersionDirty)
            {
                // Resolving false means BuildIfDirty regenerates loaders only when the variants
                // are dirty.
                return Promise.Resolve(false);
            }
            return _manifestLoader.LoadPromise().Then(value =>
            {
                var manifest = _manifestLoader.LoadAsset("assetbundlemanifest", typeof(AssetBundleManifest)) as AssetBundleManifest;
                _manifestLoader.Unload(false);
                if (manifest == null)
                {
                    return Promise.Reject("Load manifest failed! : " + manifestName);
                }
                _manifestWrapper = new AssetBundleManifestWrapper(manifest, _variantsFallback);
                // The version is recorded only after the manifest was read. If the read fails,
                // isManifestLoadedVersionDirty stays true and the next BuildIfDirty tries again.
                _loadedManifestVersion = _manifestLoader.desiredVersion;
                return true;
            });
        }

        /// <summary>
        /// Null when there is no internal manifest; new loaders then get no internal hash.
        /// </summary>
        private Hash128? GetInternalAssetBundleHash(string bundleName)
        {
            if (_internalManifestWrapper == null)
            {
                return null;
            }
            return _internalManifestWrapper.GetAssetBundleHash(bundleName);
        }
        private void _ReGenerateBundleLoaders()
        {
            if (_bundleLoaders == null)
                _bundleLoaders = new Dictionary<string, AssetBundleLoader>();
            // The wrapper reads the fallback when it generates names, so the latest fallback must
            // be set before generating them.
            manifest.UpdateVariantsFallback(_variantsFallback);
            var allVariantBundleNames = manifest.GenerateBundleVariantNames();

            // Example: switching the fallback from ["hd"] to ["sd"] turns "ui.hd" into "ui.sd".
            // The "ui.hd" loader is unloaded with true and removed, and a new "ui.sd" loader is
            // added below.
            var removedNames = _bundleLoaders.Keys.Except(allVariantBundleNames).ToList();
            for (int i = 0; i < removedNames.Count; i++)
            {
                var name = removedNames[i];
                _bundleLoaders[name].Unload(true);
                _bundleLoaders.Remove(name);
            }

            for (int i = 0; i < allVariantBundleNames.Length; i++)
            {
                var bundleName = allVariantBundleNames[i];
                if (!_bundleLoaders.ContainsKey(bundleName))
                {
                    // New loaders get the main manifest hash and, if there is one, the internal
                    // manifest hash.
                    var loader = new AssetBundleLoader(bundleName, manifest.GetAssetBundleHash(bundleName), null, GetInternalAssetBundleHash(bundleName));
                    _bundleLoaders.Add(bundleName, loader);
                }
                else
                {
                    // Existing loaders keep their URLs and loaded state; only the hash they
                    // compare against changes.
                    _bundleLoaders[bundleName].UpdateHash(manifest.GetAssetBundleHash(bundleName));
                }
            }
            // Cleared only after every name has a loader, so an exception above leaves the rebuild
            // pending.
            _isVariantsDirty = false;
        }

        AssetBundleManifestWrapper manifest
        {
            get { return _manifestWrapper; }
        }

        public bool isManifestLoaded
        {
            get { return _manifestWrapper != null; }
        }

        public string manifestName
        {
            get { return _manifestLoader.name; }
        }

        /// <summary>
        /// Loaders that are already loaded are skipped. Each remaining load is wrapped as a task
        /// that creates its promise only when Promise.Sequence reaches it.
        /// </summary>
        public Promise LoadAllAssetbundlesAsync()
        {
            _AssertManifestLoaded();
            var promises = new List<Promise.PromiseTask>();
            foreach (var b in _bundleLoaders.Values)
            {
                if (!b.isLoaded)
                {
                    // Copies the loop variable so each lambda captures its own loader.
                    AssetBundleLoader pLoader = b;
                    promises.Add(new Promise.PromiseTask(() => pLoader.LoadPromise()));
                }
            }

            return Promise.Sequence(promises);
        }
        public void LoadAllAssets()
        {
            _AssertLoadersExists();
            foreach (var kvp in _bundleLoaders)
            {
                var loader = kvp.Value;
                loader.LoadAllAssets();
            }
        }

        public Object[] LoadAllAssets(string name)
        {
            name = name.ToLower();
            return _AssertLoader(name).LoadAllAssets();
        }

        /// <summary>
        /// Returns true when the group has no bundles.
        /// </summary>
        public bool IsAllAssetBundlesCached()
        {
            _AssertLoadersExists();
            foreach (var b in _bundleLoaders.Values)
            {
                if (!b.IsVersionCached())
                    return false;
            }
            return true;
        }

        //resolves true if the manifest or any bundle is not cached
        public Promise CheckIfDownloadRequiredAsync()
        {
            if (shouldManifestDownload)
            {
                return Promise.Resolve(true);
            }
            // Builds first so the cache check runs against loaders for the current manifest and
            // variants.
            return BuildIfDirty().Then(_ =>
            {
                return !IsAllAssetBundlesCached();
            });
        }

        public bool hasAssetBundlesToDownload
        {
            get
            {
                _AssertLoadersExists();
                foreach (var kvp in _bundleLoaders)
                {
                    var loader = kvp.Value;
                    // Internal bundles are not counted here, unlike in IsAllAssetBundlesCached.
                    if (!loader.IsVersionCached() && !loader.isInternal)
                        return true;
                }
                return false;
            }
        }

        public bool hasAnyAssetBundlesDirty
        {
            get
            {
                _AssertLoadersExists();
                return _bundleLoaders.Any(arg => arg.Value.IsLoadedVersionDirty());
            }
        }

        public AssetBundleLoader[] GetDirtyLoaders()
        {
            return GetLoadersByReloadOption(AssetBundleLoader.ReloadOptions.DirtyOnly);
        }

        public AssetBundleLoader[] GetUncachedLoaders()
        {
            return GetLoadersByReloadOption(AssetBundleLoader.ReloadOptions.UncachedOnly);
        }

        /// <summary>
        /// The options act as flags, and a loader is picked if any selected condition holds.
        /// Example: DirtyOnly | UncachedOnly returns loaders that are dirty or not cached.
        /// </summary>
        public AssetBundleLoader[] GetLoadersByReloadOption(AssetBundleLoader.ReloadOptions options)
        {
            _AssertLoadersExists();
            return _bundleLoaders.Values.Where(arg =>
            {
                if ((options & AssetBundleLoader.ReloadOptions.DirtyOnly) == AssetBundleLoader.ReloadOptions.DirtyOnly &&
                    arg.IsLoadedVersionDirty())
                    return true;
                if ((options & AssetBundleLoader.ReloadOptions.UncachedOnly) == AssetBundleLoader.ReloadOptions.UncachedOnly &&
                    !arg.IsVersionCached())
                    return true;

                return false;
            }).ToArray();
        }

        public Promise ReloadDirtyAssetBundles(bool unloadAll)
        {
            return ReloadAssetBundles(AssetBundleLoader.ReloadOptions.DirtyOnly, unloadAll);
        }

        public Promise ReloadAssetBundles(AssetBundleLoader.ReloadOptions options, bool unloadAll)
        {
            return _ReloadAssetBundles(options, unloadAll);
        }

        /// <summary>
        /// Depth-first walk of the manifest's dependencies, limited to bundles in allBundles. Each
        /// dependency comes after its own dependencies, and checkedNames stops cycles. Example: A
        /// needs B and B needs C, so A gives [C, B].
        /// </summary>
        private List<AssetBundleLoader> _GetDependBundles(AssetBundleLoader current, Dictionary<string, AssetBundleLoader> allBundles, HashSet<string> checkedNames)
        {
            checkedNames.Add(current.name);
            List<AssetBundleLoader> result = new List<AssetBundleLoader>();
            foreach (var dependentAssetBundle in manifest.manifest.GetAllDependencies(current.name))
            {
                if (allBundles.ContainsKey(dependentAssetBundle) && !checkedNames.Contains(dependentAssetBundle))
                {
                    var newBundle = allBundles[dependentAssetBundle];
                    var dep = _GetDependBundles(newBundle, allBundles, checkedNames);
                    result.AddRange(dep);
                    result.Add(newBundle);
                }
            }

            // Removes repeats, keeping the first position of each.
            return result.Distinct().ToList();
        }
        /// <summary>
        /// Orders the bundles so that each one comes after the selected bundles it depends on.
        /// Example: input [A, B, C] with A needing B gives [B, A, C]. B is skipped on its own turn
        /// because it was already emitted as A's dependency.
        /// </summary>
        private AssetBundleLoader[] _SortDirtyBundles(AssetBundleLoader[] bundles)
        {
            List<AssetBundleLoader> result = new List<AssetBundleLoader>();
            HashSet<AssetBundleLoader> loaded = new HashSet<AssetBundleLoader>();
            Dictionary<string, AssetBundleLoader> bundleDict = new Dictionary<string, AssetBundleLoader>();
            foreach (var loader in bundles)
            {
                // Add throws on a duplicate name, so each input loader must have a distinct name.
                bundleDict.Add(loader.name, loader);
            }
            foreach (var bundle in bundles)
            {
                if (!loaded.Contains(bundle))
                {
                    var r = _GetDependBundles(bundle, bundleDict, new HashSet<string>());
                    foreach (var child in r)
                    {
                        loaded.Add(child);
                        result.Add(child);
                    }
                    result.Add(bundle);
                }
            }
            // A bundle that first appears on its own and later as another bundle's dependency is
            // kept at its first position.
            return result.Distinct().ToArray();
        }
        private Promise _ReloadAssetBundles(AssetBundleLoader.ReloadOptions options, bool unloadAll)
        {
            var dirtyBundles = GetLoadersByReloadOption(options);
            dirtyBundles = _SortDirtyBundles(dirtyBundles);
            var report = new ReloadReport() { manifestName = this.manifestName };
            var promises = new List<Promise.PromiseTask>();
            foreach (var loader in dirtyBundles)
            {
                // Each reload starts only after the previous one finishes, in dependency order. A
                // bundle is recorded in the report only after its reload resolves.
                promises.Add(new Promise.PromiseTask(() => loader.ReloadAsync(options, unloadAll).Then(value =>
                {
                    report.items.Add(new ReloadReportItem() { assetbundleName = loader.name });
                    return value;
                })));
            }
            return Promise.Sequence(promises).Then(value =>
            {
                return report;
            }).Catch(e =>
            {
                return report;
            });
        }


        /// <summary>
        /// One entry per bundle that reloaded.
        /// </summary>
        public class ReloadReportItem
        {
            public string assetbundleName;
        }

        public class ReloadReport
        {
            public string manifestName;
            public int itemCount { get { return items.Count; } }
            /// <summary>
            /// The index must be in the range 0 to itemCount - 1.
            /// </summary>
            public ReloadReportItem GetItem(int index)
            {
                return items[index];
            }

            public List<ReloadReportItem> items = new List<ReloadReportItem>();
        }

        /// <summary>
        /// Pairs a loaded AssetBundleManifest with the variant fallback order used to pick one
        /// variant per bundle.
        /// </summary>
        public class AssetBundleManifestWrapper
        {
            private string[] _variantsFallback;
            private string[] _bundleVariantNames;

            public AssetBundleManifestWrapper(AssetBundleManifest manifest, string[] variants)
            {
                this.manifest = manifest;
                _variantsFallback = variants;
                // Computed once with the fallback given here; later fallback changes affect only
                // new calls to GenerateBundleVariantNames.
                _bundleVariantNames = GenerateBundleVariantNames();
            }
            /// <summary>
            /// Only stores the new order; names are recomputed on the next
            /// GenerateBundleVariantNames call.
            /// </summary>
            public void UpdateVariantsFallback(string[] variantsFallback)
            {
                _variantsFallback = variantsFallback;
            }
            public AssetBundleManifest manifest { get; private set; }
            public Hash128 GetAssetBundleHash(string fullname)
            {
                return manifest.GetAssetBundleHash(fullname);
            }

            public string[] GenerateBundleVariantNames()
            {
                // Bundles are grouped by the whole name less its variant extension. In each group,
                // the first fallback variant present wins, otherwise the first name in manifest
                // order. Example: "ui.hd" and "ui.sd" with fallback ["sd", "hd"] give "ui.sd".
                // With no fallback list they give "ui.hd".
                return manifest.GetAllAssetBundles().GroupBy(arg => Path.ChangeExtension(arg, null)).Select(
                    group =>
                    {
                        // A bundle without a variant extension forms its own group. No
                        // "key.variant" match can exist for it, so it is returned unchanged.
                        if (_variantsFallback != null)
                        {
                            foreach (var variant in _variantsFallback)
                            {
                                var match = group.Key + "." + variant;
                                if (group.Contains(match))
                                    return match;
                            }
                        }
                        return group.First();
                    }
                ).ToArray();
            }
        }
    }
}
