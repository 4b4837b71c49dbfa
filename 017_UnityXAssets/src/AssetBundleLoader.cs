/*
 * Loads one AssetBundle per instance from an ordered list of URLs, or from the streaming assets
 * folder when no URL is given, and keeps static indexes of what is loaded that every instance
 * shares. Each loader is either in hash mode or in version mode. The desired hash or version
 * chooses between reading a local file, a cached download or a plain download, and it is copied
 * into the running pair once a load succeeds. A successful _LoadAsync registers the loader in
 * _enabledLoaders, maps each of its asset names to the bundle name, and pushes the bundle's GUID
 * table into AssetPaths; Unload reverses all three. The static _S methods find an asset's loaded
 * bundle through these maps, so they only see bundles that are loaded at the time of the call.
 */
using LitJson;
using MS.Task;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Unity.XAssets
{
    #region helper

    public class AssetBundleLoader
    {
        //assetName => assetbundleName
        static Dictionary<string, string> _assetsNameToBundleName = new Dictionary<string, string>();
        /// <summary>
        /// Loaders whose bundle is currently loaded, keyed by bundle name. It is shared by every
        /// instance and is filled and emptied alongside the asset name map.
        /// </summary>
        static Dictionary<string, AssetBundleLoader> _enabledLoaders = new Dictionary<string, AssetBundleLoader>();
        /// <summary>
        /// Turns on the trace logs in LoadAsync and _LoadAsync; error logs are written regardless
        /// of this flag.
        /// </summary>
        public static bool isDebugOn = true;

        /// <summary>
        /// When two bundles list the same asset name, the bundle cached last wins. For example,
        /// a.png mapped first to ui and then to ui.hd stays on ui.hd.
        /// </summary>
        static void CacheAssetNamesToBundleName(string[] assetnames, string bundleName)
        {
            foreach (var path in assetnames)
            {
                if (!_assetsNameToBundleName.ContainsKey(path))
                {
                    _assetsNameToBundleName.Add(path, bundleName);
                }
                else
                {
                    _assetsNameToBundleName[path] = bundleName;
                }
            }
        }

        /// <summary>
        /// The path is lowercased before the lookup. Returns null when no loaded bundle lists the
        /// asset.
        /// </summary>
        public static string FindAssetBundleName(string assetPath)
        {
            assetPath = assetPath.ToLower();

            string bundleName = null;
            _assetsNameToBundleName.TryGetValue(assetPath, out bundleName);
            return bundleName;
        }

        /// <summary>
        /// An entry is removed only while it still points at bundleName. In the example above,
        /// unloading ui leaves a.png mapped to ui.hd.
        /// </summary>
        static void UncacheAssetNames(string[] assetnames, string bundleName)
        {
            foreach (string name in assetnames)
            {
                string bdName = null;
                _assetsNameToBundleName.TryGetValue(name, out bdName);

                if (bdName == bundleName)
                {
                    _assetsNameToBundleName.Remove(name);
                }
            }
        }

        /// <summary>
        /// Hosts every coroutine the loaders start. The single runner object is created on first
        /// use and marked DontDestroyOnLoad, so loads in progress survive scene changes.
        /// </summary>
        public class CoroutineRunner : MonoBehaviour
        {
            static CoroutineRunner _instance;
            public static Coroutine Run(IEnumerator it)
            {
                if (_instance == null)
                {
                    _instance = new GameObject("CoroutineRunner").AddComponent<CoroutineRunner>();
                    DontDestroyOnLoad(_instance.gameObject);
                }
                return _instance.StartCoroutine(it);
            }
        }

        /// <summary>
        /// True only for assets of bundles loaded right now, because the name map is filled on load
        /// and emptied on unload.
        /// </summary>
        public static bool ContainsAsset_S(string assetPath)
        {
            return _assetsNameToBundleName.ContainsKey(assetPath.ToLower());
        }

        /// <summary>
        /// An unknown path returns null with a warning. Otherwise the path and type go to the
        /// owning loader's synchronous LoadAsset.
        /// </summary>
        public static UnityEngine.Object LoadAsset_S(string assetPath, System.Type type)
        {
            var bundleName = FindAssetBundleName(assetPath);
            if (bundleName == null)
            {
                Debug.LogWarningFormat("Can not find assetPath in cache:{0}", assetPath);
                return null;
            }
            // The name map and _enabledLoaders are updated together in _LoadAsync and Unload, so a
            // bundle name found here has a registered loader.
            return _enabledLoaders[bundleName].LoadAsset(assetPath, type);
        }

        /// <summary>
        /// Uses the same lookup as LoadAsset_S, but an unknown path rejects the promise instead of
        /// returning null, and the asset is loaded through a coroutine.
        /// </summary>
        public static Promise LoadAssetPromise_S(string assetPath, System.Type type)
        {
            var bundleName = FindAssetBundleName(assetPath);
            if (bundleName == null)
            {
                return Promise.Reject("unknown assetbundle for :" + assetPath);
            }
            return _enabledLoaders[bundleName].LoadAssetPromise(assetPath.ToLower(), type);
        }
        #endregion

        /// <summary>
        /// Candidate sources, tried in order by _LoadAsync. FixUrl replaces a null or empty array
        /// with the single streaming assets path.
        /// </summary>
        string[] _urls;
        string _bundleName;
        string _variantName;
        /// <summary>
        /// The desired hash and version describe what the next load should fetch; _isHashMode
        /// decides which of them is passed to the cache.
        /// </summary>
        Hash128 _desiredHash;
        /// <summary>
        /// Null whenever no bundle is loaded. Most members check it before touching the bundle.
        /// </summary>
        AssetBundle _raw;
        bool _isHashMode;
        /// <summary>
        /// The running hash and version record what the current _raw was loaded with. Unload resets
        /// them to the default hash and -1.
        /// </summary>
        Hash128 _runningHash;
        int _runningVersion;
        /// <summary>
        /// A value of -1 makes version mode download with a plain WWW request and no cache. The
        /// hash constructors leave it at -1.
        /// </summary>
        int _desiredVersion = -1;
        /// <summary>
        /// Set by FixUrl when no URL was supplied and the streaming assets path is used instead.
        /// </summary>
        bool _isStreamingAssetsURL;
        /// <summary>
        /// Hash of the copy shipped in streaming assets, if there is one. When the desired hash
        /// equals it, the loader reads that file instead of downloading.
        /// </summary>
        Hash128? _internalHash;
        const string EVENT_CONTAINS = "AssetBundle.Contains";

        public AssetBundleLoader(string bundleName, Hash128 hash, string[] urls) : this(bundleName, hash, urls, null)
        {
        }

        /// <summary>
        /// Hash mode constructor. The public overload passes no internal hash, so only an empty URL
        /// list can make such a loader internal.
        /// </summary>
        internal AssetBundleLoader(string bundleName, Hash128 hash, string[] urls, Hash128? internalHash)
        {
            _bundleName = bundleName;
            _urls = urls;
            _desiredHash = hash;
            _isHashMode = true;
            _internalHash = internalHash;
            FixUrl();
        }

        /// <summary>
        /// Version mode constructor. A version of -1 selects an uncached download in _LoadAsync.
        /// </summary>
        public AssetBundleLoader(string bundleName, int version, string[] urls)
        {
            _bundleName = bundleName;
            _urls = urls;
            _desiredVersion = version;
            _isHashMode = false;
            FixUrl();
        }

        /// <summary>
        /// Derived once from the bundle name's extension without its dot, then cached. For example,
        /// ui.hd gives hd and ui gives an empty string.
        /// </summary>
        public string variant
        {
            get
            {
                if (_variantName == null)
                {
                    var extension = Path.GetExtension(_bundleName);
                    if (!string.IsNullOrEmpty(extension))
                    {
                        _variantName = extension.Substring(1);
                    }
                    else
                    {
                        _variantName = "";
                    }
                }
                return _variantName;
            }
        }

        /// <summary>
        /// Goes through FixUrl again, so passing null or an empty array switches the loader back to
        /// the streaming assets file.
        /// </summary>
        public void UpdateUrl(string[] url)
        {
            _urls = url;
            FixUrl();
        }

        /// <summary>
        /// Only changes the desired hash and switches to hash mode. The loaded bundle stays as it
        /// is until a reload, and IsLoadedVersionDirty turns true if the new hash differs from the
        /// running one.
        /// </summary>
        public void UpdateHash(Hash128 hash)
        {
            _desiredHash = hash;
            _isHashMode = true;
        }

        /// <summary>
        /// Switches to version mode without reloading. _desiredHash keeps its old value and still
        /// takes part in IsLoadedVersionDirty.
        /// </summary>
        public void UpdateVersion(int version)
        {
            _desiredVersion = version;
            _isHashMode = false;
        }

        string streamingAssetsPath
        {
            get
            {
                return Application.streamingAssetsPath;
            }
        }

        string assetsPathInternal
        {
            get
            {
                return streamingAssetsPath + "/" + _bundleName;
            }
        }

        /// <summary>
        /// Must run after every change to _urls, because it keeps _isStreamingAssetsURL in step
        /// with the array.
        /// </summary>
        void FixUrl()
        {
            if (_urls == null || _urls.Length == 0)
            {
                _urls = new string[] { assetsPathInternal };
                _isStreamingAssetsURL = true;
            }
            else
            {
                _isStreamingAssetsURL = false;
            }
        }

        /// <summary>
        /// True when the bundle is read from streaming assets: either no URL was given, or the
        /// loader is in hash mode and the desired hash equals _internalHash. A null _internalHash
        /// never matches, so a version mode loader with URLs is never internal.
        /// </summary>
        public bool isInternal
        {
            get
            {
                if (_isStreamingAssetsURL)
                {
                    return true;
                }
                if (_isHashMode)
                {
                    if (_desiredHash == _internalHash)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool isLoaded
        {
            get
            {
                return _raw != null;
            }
        }

        /// <summary>
        /// Needs a loaded bundle; unlike LoadAllAssets it has no isLoaded check. _LoadAsync and
        /// Unload both call it while _raw is set.
        /// </summary>
        public string[] GetAllAssetNames()
        {
            return _raw.GetAllAssetNames();
        }

        public UnityEngine.Object[] LoadAllAssets()
        {
            if (!isLoaded)
                throw new System.Exception("you should call AssetBundleLoader.Load() first!");
            return _raw.LoadAllAssets();
        }

        [System.Flags]
        public enum ReloadOptions
        {
            DirtyOnly = 1,
            UncachedOnly = 2,
            DirtyOrUncached = DirtyOnly | UncachedOnly,
        }

        /// <summary>
        /// The two flags are tested separately and either one can request the reload. For example,
        /// DirtyOrUncached still reloads a bundle whose version is current but missing from the
        /// cache. With no reason to reload, the promise resolves with null and the loaded bundle is
        /// kept. Unload on an unloaded bundle only logs, so this also works as a first load.
        /// </summary>
        public Promise ReloadAsync(ReloadOptions options, bool unloadAll)
        {
            bool needReload = false;
            if ((options & ReloadOptions.DirtyOnly) == ReloadOptions.DirtyOnly)
            {
                if (IsLoadedVersionDirty())
                {
                    needReload = true;
                }
            }
            if ((options & ReloadOptions.UncachedOnly) == ReloadOptions.UncachedOnly)
            {
                if (!IsVersionCached())
                {
                    needReload = true;
                }
            }

            if (needReload)
            {
                Unload(unloadAll);
                return LoadAsync();
            }
            return Promise.Resolve(null);
        }

        /// <summary>
        /// Rejects at once if a bundle is already loaded. Otherwise it runs _LoadAsync on the
        /// shared coroutine runner and maps its callbacks onto the promise.
        /// </summary>
        public Promise LoadAsync()
        {
            if (_raw != null)
            {
                return Promise.Reject("Already load " + _bundleName);
            }
            if (isDebugOn)
            {
                Debug.LogFormat("[{0}]Load AssetBundle ==> {1}", Time.realtimeSinceStartup, _bundleName);
            }
            return new Promise(resolver =>
            {
                CoroutineRunner.Run(_LoadAsync(
                    pgs =>
                    {
                        // Progress arrives as a value from 0 to 1 and is floored to a whole
                        // percent, so 0.456 becomes 45.
                        resolver.UpdateProgress(Mathf.FloorToInt((100 * pgs)));
                    },
                    err =>
                    {
                        // _LoadAsync passes null on success and a message on failure.
                        if (string.IsNullOrEmpty(err))
                        {
                            resolver.Resolve(null);
                        }
                        else
                        {
                            resolver.Reject(err);
                        }
                    }
                ));
            });
        }

        public Promise LoadPromise()
        {
            return LoadAsync();
        }

        /// <summary>
        /// Throws rather than returning false when nothing is loaded. The path is passed to the
        /// bundle without lowercasing.
        /// </summary>
        public bool ContainsAsset(string assetPath)
        {
            if (_raw == null)
            {
                throw new System.Exception("bundle should be loaded first :" + _bundleName);
            }
            return _raw.Contains(assetPath);
        }

        /// <summary>
        /// Unlike LoadAsset(string, Type), the path is passed to the bundle unchanged, not
        /// lowercased.
        /// </summary>
        public T LoadAsset<T>(string assetPath) where T : UnityEngine.Object
        {
            if (isLoaded == false)
            {
                throw new System.Exception("assetbundle should be load first! :" + name);
            }
            return _raw.LoadAsset<T>(assetPath);
        }

        public UnityEngine.Object LoadAsset(string assetPath, System.Type type)
        {
            if (_raw == null)
            {
                throw new System.Exception("AssetBundle has not been loaded : " + name);
            }

            // Lowercased in the same way as FindAssetBundleName, so the mixed-case path that
            // LoadAsset_S forwards reaches the bundle in lowercase.
            assetPath = assetPath.ToLower();
            return _raw.LoadAsset(assetPath, type);
        }

        /// <summary>
        /// A bundle not loaded rejects here. The try only covers starting the coroutine; an
        /// exception thrown inside _LoadAssetAsync happens later, while the coroutine runs, so it
        /// is not caught here.
        /// </summary>
        public Promise LoadAssetPromise(string assetPath, System.Type type)
        {
            if (_raw == null)
            {
                return Promise.Reject("AssetBundle has not been loaded : " + name);
            }
            return new Promise((resolver) =>
            {
                try
                {
                    // Progress is reported as a floored percent, as in LoadAsync, and the promise
                    // resolves with the object the request returns.
                    CoroutineRunner.Run(_LoadAssetAsync(assetPath, type, (res) =>
                    {
                        resolver.Resolve(res);
                    }, pgs => { resolver.UpdateProgress((Mathf.FloorToInt(pgs * 100))); }));
                }
                catch (System.Exception e)
                {
                    resolver.Reject(e);
                }
            });
        }

        /// <summary>
        /// Polls the request once per frame and reports progress before each yield, then hands
        /// req.asset to onDone. A request that is already done reports no progress at all.
        /// </summary>
        IEnumerator _LoadAssetAsync(string assetPath, System.Type type, System.Action<UnityEngine.Object> onDone, System.Action<float> onProgress = null)
        {
            if (_raw == null)
            {
                throw new System.Exception("AssetBundle has not been loaded : " + name);
            }
            AssetBundleRequest req = _raw.LoadAssetAsync(assetPath, type);
            while (!req.isDone)
            {
                if (onProgress != null)
                {
                    onProgress(req.progress);
                }
                yield return null;
            }
            onDone(req.asset);
        }

        /// <summary>
        /// In hash mode, a desired hash equal to the internal hash counts as cached without asking
        /// Unity's cache, because that bundle is read from streaming assets. Otherwise
        /// Caching.IsVersionCached is asked with the hash, or with the int version, where -1 is
        /// passed as it is.
        /// </summary>
        bool IsVersionCached(string url)
        {
            if (_isHashMode)
            {
                if (_desiredHash == _internalHash)
                {
                    return true;
                }
                return Caching.IsVersionCached(url, _desiredHash);
            }
            return Caching.IsVersionCached(url, _desiredVersion);
        }

        /// <summary>
        /// True as soon as any URL has the desired version cached. An empty list would give false,
        /// but FixUrl always leaves at least one entry.
        /// </summary>
        public bool IsVersionCached()
        {
            foreach (var url in _urls)
            {
                if (IsVersionCached(url))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares both pairs whatever the mode. A load copies desired into running, so this reads
        /// false, and UpdateHash, UpdateVersion or Unload can make it true again. Before any load
        /// _runningVersion is 0, so a loader whose desired version is -1 already reads as dirty.
        /// </summary>
        public bool IsLoadedVersionDirty()
        {
            return _desiredVersion != _runningVersion || _desiredHash != _runningHash;
        }

        public int runningVersion
        {
            get
            {
                return _runningVersion;
            }
        }

        public int desiredVersion
        {
            get
            {
                return _desiredVersion;
            }
        }

        public string name
        {
            get
            {
                return _bundleName;
            }
        }

        /// <summary>
        /// Tries each URL in order and stops at the first that yields a bundle. Each failed source
        /// is logged and skipped, and the callback gets an error string only when every source has
        /// failed.
        /// </summary>
        IEnumerator _LoadAsync(System.Action<float> onProgress, System.Action<string> callback)
        {
            string bundleName = _bundleName;
            AssetBundle loadedBundle = null;
            System.Action<float> reportProgress = (pgs) =>
            {
                if (onProgress != null)
                {
                    onProgress(pgs);
                }
            };
            string[] urls = _urls;
            for (int i = 0; i < urls.Length; i++)
            {
                string url = urls[i];
                // needUpdate only feeds the debug log below. The choice between cache and download
                // is made by the WWW call.
                bool needUpdate = !IsVersionCached(url);
                if (isDebugOn)
                {
                    Debug.LogFormat("Load {0} from {1}, needUpdate = {2}", bundleName, url, needUpdate);
                }
                // An internal loader reads the streaming assets file synchronously with
                // LoadFromFile, so url is only logged.
                if (isInternal)
                {
                    loadedBundle = AssetBundle.LoadFromFile(assetsPathInternal);
                }
                else
                {
                    WWW requestObject;
                    // Hash mode, and any version other than -1, go through Unity's cache, which
                    // downloads only when that hash or version is missing. Version -1 always
                    // downloads with a plain request.
                    if (_isHashMode)
                    {
                        //https://answers.unity.com/questions/1123990/www-loadfromcacheordownload-with-hash128.html
                        requestObject = WWW.LoadFromCacheOrDownload(url, _desiredHash);
                    }
                    else
                    {
                        if (_desiredVersion == -1)
                        {
                            requestObject = new WWW(url);
                        }
                        else
                        {
                            requestObject = WWW.LoadFromCacheOrDownload(url, _desiredVersion);
                        }
                    }
                    while (requestObject.isDone == false)
                    {
                        reportProgress(requestObject.progress);
                        yield return null;
                    }

                    // A request error frees the request and moves on to the next URL.
                    if (string.IsNullOrEmpty(requestObject.error) == false)
                    {
                        Debug.LogErrorFormat("Load failed! {0},\n{1}", url, requestObject.error);
                        requestObject.Dispose();
                        continue;
                    }

                    // Reading assetBundle can throw for data that is not a valid bundle. The
                    // exception is logged, loadedBundle stays null, and the check below moves on
                    // to the next URL.
                    try
                    {
                        loadedBundle = requestObject.assetBundle;
                    }
                    catch (System.Exception e)
                    {
                        Debug.LogException(e);
                    }

                    //请求完成后，需要断开对对象的引用，否则会发生Unload Assetbundle对象时会连带Unload此对象
                    //这句话很重要，在开启AB加载文件校验时，这行代码替换LoadFromCacheOrDownload接口加载过程中Unload(true)
                    requestObject.Dispose();
                    requestObject = null;
                }
                //当载入AssetBundle失败时，说明当前版本配置的url还不能使用，需要继续请求其它配置的URL地址
                if (loadedBundle == null)
                {
                    Debug.LogError("load assetbundle failed:" + url);
                    continue;
                }
                if (isDebugOn)
                {
                    Debug.LogFormat("load completed from :{0},hash = {1},version = {2}", url, _desiredHash, _desiredVersion);
                }
                // On success the running pair takes the desired values, so IsLoadedVersionDirty
                // turns false. _enabledLoaders.Add throws if another loader with the same bundle
                // name is already registered.
                _raw = loadedBundle;
                _runningHash = _desiredHash;
                _runningVersion = _desiredVersion;
                _enabledLoaders.Add(this.name, this);
                // Asset names and GUIDs are registered only after _raw is set, because both are
                // read from the loaded bundle.
                CacheAssetNamesToBundleName(GetAllAssetNames(), this.name);
                CacheGUIDs();
                break;
            }
            // A null argument means success, and LoadAsync resolves on it.
            callback(loadedBundle == null ? "load assetbundle fail" : null);
        }

        AssetGUIDCache _guidCache;

        void CacheGUIDs()
        {
            // A bundle may carry its own GUID table as a TextAsset named after the bundle plus
            // _guidCache.bytes, for example ui_guidCache.bytes for bundle ui; a bundle without one
            // adds nothing. The table is kept so UncacheGUIDs can remove exactly those GUIDs.
            // AssetPaths.AddCache throws on a GUID that is already registered.
            var guidCacheName = _bundleName + "_guidCache.bytes";
            if (_raw.Contains(guidCacheName))
            {
                var guidcache = AssetGUIDCacheDeserializer.Deserialize(_raw.LoadAsset<TextAsset>(guidCacheName).bytes);
                AssetPaths.AddCache(guidcache);
                _guidCache = guidcache;
            }
        }

        /// <summary>
        /// Removes this bundle's GUIDs from the shared AssetPaths map and drops the table, so a
        /// second call does nothing.
        /// </summary>
        void UncacheGUIDs()
        {
            if (_guidCache != null)
            {
                foreach (var guid in _guidCache.GUIDs)
                {
                    AssetPaths.Remove(guid);
                }
                _guidCache = null;
            }
        }

        /// <summary>
        /// Order matters: asset names are read from _raw and the GUIDs are removed before the
        /// bundle is unloaded and _raw is cleared. unloadAll goes to AssetBundle.Unload, so true
        /// also destroys assets already loaded from the bundle. The running pair is reset to -1 and
        /// the default hash.
        /// </summary>
        public void Unload(bool unloadAll)
        {
            if (_raw == null)
            {
                Debug.Log("Try to unload assetbundle,but raw is null");
                return;
            }
            UncacheAssetNames(GetAllAssetNames(), this.name);
            UncacheGUIDs();
            _enabledLoaders.Remove(this.name);
            _raw.Unload(unloadAll);
            _raw = null;
            _runningVersion = -1;
            _runningHash = default(Hash128);
        }

        AssetBundle raw
        {
            get
            {
                return _raw;
            }
        }
    }
}
