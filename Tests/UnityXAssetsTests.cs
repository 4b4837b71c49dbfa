/*
 * Checks the asset bundle system end to end on bundles built here as zip files, where each entry
 * is an asset path and its text. A manifest bundle lists bundle names, hashes and dependencies. A
 * group reads its manifest, picks one variant per bundle, loads the bundles from their URLs and
 * serves assets by path through XAssets. After a manifest version change, the group reloads the
 * bundles whose hash changed. Every asynchronous step goes through Wait, and files live in a temp
 * folder that Dispose removes.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MS.Task;
using Unity.XAssets;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UnityXAssetsTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("xassets").FullName;

        public override void Dispose()
        {
            Directory.Delete(folder, true);
            base.Dispose();
        }

        /// <summary>
        /// The prefab in the pool test names this class as Tests.UnityXAssetsTests+Gem, the runtime
        /// name of a nested type, and sets value to 7.
        /// </summary>
        public class Gem : MonoBehaviour
        {
            public int value;
        }

        /// <summary>The build step: a bundle in the stand-in's format; gives its hash.</summary>
        string Bundle(string name, params (string, string)[] entries)
        {
            var path = Path.Combine(folder, name);
            // Create mode fails on an existing file, so a bundle can be rebuilt under the same
            // name only after this delete.
            File.Delete(path);
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var (entry, text) in entries)
                {
                    var zipEntry = zip.CreateEntry(entry);
                    // A fixed entry time keeps the zip bytes, and so the hash, from depending on
                    // when the test ran.
                    zipEntry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (var writer = new StreamWriter(zipEntry.Open()))
                    {
                        writer.Write(text);
                    }
                }
            }
            // The hash is the MD5 of the whole zip as upper-case hex; the reload tests change an
            // entry's text to get a new hash.
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path)));
        }

        /// <summary>A manifest bundle; each bundle is (name, hash, dependencies).</summary>
        void Manifest(string name, params (string, string, string[])[] bundles)
        {
            // Each bundle becomes an object with name, hash and a dependencies array; the manifest
            // is itself a bundle with a single entry named assetbundlemanifest.
            var json = string.Join(",", bundles.Select(b => "{\"name\":\"" + b.Item1 + "\",\"hash\":\"" + b.Item2 + "\",\"dependencies\":[" + string.Join(",", b.Item3.Select(d => "\"" + d + "\"")) + "]}"));
            Bundle(name, ("assetbundlemanifest", "{\"bundles\":[" + json + "]}"));
        }

        static object Wait(Promise promise)
        {
            // A false from RunUntil means the promise stayed pending, and a rejected promise fails
            // the second assert, so Wait returns only the results of resolved promises.
            Assert.True(Host.RunUntil(() => promise.state != Promise.State.Pending));
            Assert.Equal(Promise.State.Resolved, promise.state);
            return promise.result;
        }

        CrossAssetBundleGroup Group(string name, int version)
        {
            var group = XAssets.CreateGroup(name);
            // The manifest URL is a file URI while LoadAll gives bundles plain paths, and both
            // forms load.
            group.ConfigManifestDownloadURL(new[] { new Uri(Path.Combine(folder, name)).AbsoluteUri });
            group.ConfigManifestVersion(version);
            return group;
        }

        void LoadAll(CrossAssetBundleGroup group)
        {
            // Build must come first: the bundle names, and so their download URLs, are known only
            // once the manifest has been read.
            Wait(group.Build());
            foreach (var bundle in group.GetAllBundleNames())
            {
                group.ConfigAssetBundleDownloadURL(bundle, new[] { Path.Combine(folder, bundle) });
            }
            Wait(group.LoadAllAssetBundlesAsync());
        }

        [Fact]
        public void AGroupLoadsItsChosenVariantsServesAssetsAndReloadsWhatChanged()
        {
            var hd = Bundle("job.hd", ("assets/job/title.txt", "HD"));
            var sd = Bundle("job.sd", ("assets/job/title.txt", "SD"));
            var data = Bundle("jobdata", ("assets/job/data.txt", "v1"));
            Manifest("jobgroup", ("job.hd", hd, new string[0]), ("job.sd", sd, new[] { "jobdata" }), ("jobdata", data, new string[0]));
            var group = Group("jobgroup", 1);
            // sd comes before hd, so job.sd is picked over job.hd and brings in its dependency
            // jobdata.
            group.ConfigVariants(new[] { "sd", "hd" });
            Wait(group.Build());
            Assert.Equal(new[] { "job.sd", "jobdata" }, group.GetAllBundleNames());
            foreach (var bundle in group.GetAllBundleNames())
            {
                group.ConfigAssetBundleDownloadURL(bundle, new[] { new Uri(Path.Combine(folder, bundle)).AbsoluteUri });
            }
            // Before loading a download is needed; after loading the same check reports none.
            Assert.Equal(true, Wait(group.CheckIfDownloadRequiredAsync()));
            Wait(group.LoadAllAssetBundlesAsync());
            Assert.Equal(false, Wait(group.CheckIfDownloadRequiredAsync()));

            // Asset paths are matched without regard to case.
            Assert.True(XAssets.ContainsAsset("Assets/Job/Title.TXT"));
            Assert.Equal("SD", XAssets.Load<TextAsset>("ASSETS/job/title.txt").text);
            Assert.Equal("v1", ((TextAsset)Wait(XAssets.LoadPromise("assets/job/data.txt", typeof(TextAsset)))).text);
            Assert.Null(XAssets.Load<TextAsset>("assets/job/none.txt"));

            // New contents give job.sd and jobdata new hashes, while job.hd keeps its old one.
            sd = Bundle("job.sd", ("assets/job/title.txt", "SD 2"));
            data = Bundle("jobdata", ("assets/job/data.txt", "v2"));
            Manifest("jobgroup", ("job.hd", hd, new string[0]), ("job.sd", sd, new[] { "jobdata" }), ("jobdata", data, new string[0]));
            group.ConfigManifestVersion(2);
            Wait(group.Build());
            // Version 2 makes Build read the manifest again, and only the two changed bundles come
            // back dirty.
            Assert.Equal(new[] { "job.sd", "jobdata" }, group.GetDirtyAssetbundleNames());
            var report = (AssetBundleGroup.ReloadReport)Wait(group.ReloadAllDirtyBundles());

            // jobdata is reloaded before job.sd, which depends on it.
            Assert.Equal(new[] { "jobdata", "job.sd" }, report.items.Select(i => i.assetbundleName));
            Assert.Equal("SD 2", XAssets.Load<TextAsset>("assets/job/title.txt").text);
        }

        [Fact]
        public void EachBundleTakesTheFirstFallbackVariantItHasElseItsFirst()
        {
            // Only the manifest is read here, so the listed bundles need no files and their hashes
            // are never checked.
            Manifest("variants", ("ui.hd", "1", new string[0]), ("ui.sd", "2", new string[0]), ("icons.sd", "3", new string[0]), ("sound", "4", new string[0]));
            var bundle = AssetBundle.LoadFromFile(Path.Combine(folder, "variants"));
            var manifest = bundle.LoadAsset<AssetBundleManifest>("assetbundlemanifest");

            // With [sd, hd], ui has both and takes sd, icons has only sd, and sound has no variant
            // and is kept as it is.
            Assert.Equal(new[] { "ui.sd", "icons.sd", "sound" }, new AssetBundleGroup.AssetBundleManifestWrapper(manifest, new[] { "sd", "hd" }).GenerateBundleVariantNames());
            // With [hd], ui takes hd; icons has no hd and falls back to its first variant, sd.
            Assert.Equal(new[] { "ui.hd", "icons.sd", "sound" }, new AssetBundleGroup.AssetBundleManifestWrapper(manifest, new[] { "hd" }).GenerateBundleVariantNames());
            // With no list, each bundle takes its first listed variant, which for ui is hd.
            Assert.Equal(new[] { "ui.hd", "icons.sd", "sound" }, new AssetBundleGroup.AssetBundleManifestWrapper(manifest, null).GenerateBundleVariantNames());

            Manifest("folders", ("ui/menu.hd", "1", new string[0]), ("ui/menu.sd", "2", new string[0]), ("level1/common", "3", new string[0]), ("level2/common", "4", new string[0]));
            manifest = AssetBundle.LoadFromFile(Path.Combine(folder, "folders")).LoadAsset<AssetBundleManifest>("assetbundlemanifest");
            // A folder part is not taken for a variant: level1/common and level2/common stay two
            // bundles, while ui/menu still picks sd.
            Assert.Equal(new[] { "ui/menu.sd", "level1/common", "level2/common" }, new AssetBundleGroup.AssetBundleManifestWrapper(manifest, new[] { "sd", "hd" }).GenerateBundleVariantNames());
        }

        [Fact]
        public void ABundleOfTheGroupShippedWithTheGameLoadsFromStreamingAssetsWithoutADownload()
        {
            var hash = Bundle("shipped_data", ("assets/shipped/data.txt", "shipped"));
            Manifest("shipped", ("shipped_data", hash, new string[0]));
            Directory.CreateDirectory(Application.streamingAssetsPath);
            var manifest = Path.Combine(Application.streamingAssetsPath, "shipped");
            var bundle = Path.Combine(Application.streamingAssetsPath, "shipped_data");
            // The manifest is copied so its download URL still works, but the bundle is moved, so
            // it can only come from streaming assets.
            File.Copy(Path.Combine(folder, "shipped"), manifest, true);
            File.Move(Path.Combine(folder, "shipped_data"), bundle, true);
            try
            {
                var group = Group("shipped", 1);
                Wait(group.Build());
                group.ConfigAssetBundleDownloadURL("shipped_data", new[] { Path.Combine(folder, "shipped_data") });
                // The shipped copy has the very bytes whose hash the manifest lists, and no
                // download is reported.
                Assert.Equal(false, Wait(group.CheckIfDownloadRequiredAsync()));
                Wait(group.LoadAllAssetBundlesAsync());

                Assert.Equal("shipped", XAssets.Load<TextAsset>("assets/shipped/data.txt").text);
            }
            finally
            {
                // Streaming assets lie outside the temp folder, so Dispose would not remove these
                // files.
                File.Delete(manifest);
                File.Delete(bundle);
            }
        }

        [Fact]
        public void DirtyBundlesReloadAfterTheBundlesTheyDependOn()
        {
            void Version(int v)
            {
                // Each call rebuilds the chain a depends on b depends on c, with contents tagged
                // by v, so every hash changes between versions.
                var a = Bundle("chain_a", ("assets/chain/a.txt", "a" + v));
                var b = Bundle("chain_b", ("assets/chain/b.txt", "b" + v));
                var c = Bundle("chain_c", ("assets/chain/c.txt", "c" + v));
                Manifest("chain", ("chain_a", a, new[] { "chain_b" }), ("chain_b", b, new[] { "chain_c" }), ("chain_c", c, new string[0]));
            }
            Version(1);
            var group = Group("chain", 1);
            LoadAll(group);
            Version(2);
            group.ConfigManifestVersion(2);
            Wait(group.Build());

            var report = (AssetBundleGroup.ReloadReport)Wait(group.ReloadAllDirtyBundles());

            // All three bundles are dirty, and the reload runs from the deepest dependency up: c,
            // then b, then a.
            Assert.Equal(new[] { "chain_c", "chain_b", "chain_a" }, report.items.Select(i => i.assetbundleName));
        }

        [Fact]
        public void AGuidCacheSurvivesSerializeAndDeserializeAndLeavesWithItsBundle()
        {
            var cache = new AssetGUIDCache("guids");
            cache.Add("g1", "assets/one.txt");
            cache.Add("g2", "assets/two.txt");
            var serializer = new AssetGUIDSerializerJSON();
            // The file holds one char with the serializer name's length, then the name, then the
            // serialized cache; Deserialize reads this back without being told which serializer
            // wrote it.
            var file = (char)serializer.Name.Length + serializer.Name + Encoding.UTF8.GetString(serializer.Serialize(cache));

            var back = AssetGUIDCacheDeserializer.Deserialize(Encoding.UTF8.GetBytes(file));
            Assert.Equal("guids", back.assetbundleName);
            Assert.Equal(cache.dict, back.dict);

            // Inside a bundle, the cache is the entry named after the bundle plus
            // _guidCache.bytes; loading the bundle registers its GUIDs with AssetPaths, and
            // unloading removes them.
            Bundle("guids", ("assets/one.txt", "1"), ("guids_guidCache.bytes", file));
            var loader = new AssetBundleLoader("guids", default(Hash128), new[] { Path.Combine(folder, "guids") });
            Wait(loader.LoadAsync());
            Assert.Equal("assets/two.txt", AssetPaths.GUIDToPath("g2"));
            loader.Unload(true);
            Assert.Null(AssetPaths.GUIDToPath("g2"));
        }

        [Fact]
        public void PoolsInstantiatePrefabsForObjectsAndComponentsAndHandOutOtherAssetsAsLoaded()
        {
            Bundle("pools", ("assets/pools/gem.prefab", "{\"name\":\"Gem\",\"components\":[{\"type\":\"Tests.UnityXAssetsTests+Gem\",\"fields\":{\"value\":7}}]}"), ("assets/pools/note.txt", "note"));
            var loader = new AssetBundleLoader("pools", default(Hash128), new[] { Path.Combine(folder, "pools") });
            Wait(loader.LoadAsync());
            try
            {
                var objects = new XAssetsPool<GameObject>("assets/pools/gem.prefab");
                var gems = new XAssetsPool<Gem>("assets/pools/gem.prefab");
                var notes = new XAssetsPool<TextAsset>("assets/pools/note.txt");
                // The GameObject and component pools instantiate the prefab, so first and gem are
                // separate objects; the TextAsset pool hands out the loaded asset itself every
                // time.
                var first = objects.Request();
                var gem = gems.Request();
                var note = notes.Request();
                Assert.True(first.activeInHierarchy);
                Assert.Equal(7, gem.value);
                Assert.NotSame(first, gem.gameObject);
                Assert.Same(note, notes.Request());

                // Release deactivates instead of destroying, and the next Request returns the same
                // instance, active again.
                objects.Release(first);
                gems.Release(gem);
                Assert.False(first.activeSelf);
                Assert.False(gem.gameObject.activeSelf);
                Assert.Same(first, objects.Request());
                Assert.Same(gem, gems.Request());
                Assert.True(gem.gameObject.activeSelf);

                // ComponentAssetsPool reuses a released component in the same way.
                var components = new ComponentAssetsPool<Gem>("assets/pools/gem.prefab");
                var pooled = components.Request();
                components.Release(pooled);
                Assert.Same(pooled, components.Request());
            }
            finally
            {
                // Unloading in finally drops this bundle's assets even when an assert fails.
                loader.Unload(true);
            }
        }
    }
}
