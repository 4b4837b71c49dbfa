/*
 * Writes a set of asset bundles as zip archives with a manifest, then drives XAssets over them as
 * a game would. A group is built from the manifest by file URL and its bundles are loaded. Assets
 * are read by path and through pools, GUIDs are looked up, and a second build is reloaded. Run
 * sets the static folder first, and every WriteBundle and BuildVersion call writes into it. Wait
 * runs the host until a promise settles, so each asynchronous step finishes before the next line
 * reads its result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using MS.Task;
using Unity.XAssets;
using UnityEngine;
using UnityEngine.StandIn;

namespace Examples
{
    /// <summary>The game's component on the coin prefab.</summary>
    public class Coin : MonoBehaviour
    {
        /// <summary>
        /// Filled from the prefab JSON's fields: Coin(version * 5) makes it 5 for version 1.
        /// </summary>
        public int value;
    }

    /// <summary>
    /// `assets [bundle folder]`: the example first does the build step, writing the group "main" in the
    /// stand-in's bundle format into the folder (served by file URL), and the bundle shipped with the game,
    /// common, with its own manifest into StreamingAssets; then XAssets loads the group, serves its assets, and reloads a new version.
    /// </summary>
    static class AssetsExample
    {
        /// <summary>
        /// Set by Run before any bundle is written; WriteBundle combines every bundle name with it.
        /// </summary>
        static string folder;

        /// <summary>The build step: a bundle file and its hash.</summary>
        static string WriteBundle(string name, Dictionary<string, string> entries)
        {
            var path = Path.Combine(folder, name);
            using (var zip = ZipFile.Open(path + ".tmp", ZipArchiveMode.Create))
            {
                foreach (var entry in entries)
                {
                    var zipEntry = zip.CreateEntry(entry.Key);
                    // Every entry gets the same fixed time, so rebuilding unchanged content gives
                    // the same bytes and the same MD5; the ui bundles keep their hashes from
                    // version 1 to 2.
                    zipEntry.LastWriteTime = new DateTimeOffset(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);
                    using (var writer = new StreamWriter(zipEntry.Open()))
                    {
                        writer.Write(entry.Value);
                    }
                }
            }
            // ZipFile.Open in Create mode does not write over an existing file, so the archive is
            // written beside it and then moved over the previous version's file.
            File.Move(path + ".tmp", path, true);
            // The hash is the lowercase hex of the finished file's MD5, the form the manifest
            // stores and Hash128.Parse reads later.
            return Convert.ToHexString(MD5.HashData(File.ReadAllBytes(path))).ToLowerInvariant();
        }

        /// <summary>A GUID cache entry as the build writes it: the serializer's name header, then its JSON.</summary>
        static string GuidCache(string bundle, string guid, string assetPath)
        {
            var cache = new AssetGUIDCache(bundle);
            cache.Add(guid, assetPath);
            var serializer = new AssetGUIDSerializerJSON();
            // The header is one char whose code is the name's length, then the name, then the
            // serialized cache as UTF-8 text; a four-character name is preceded by the char with
            // code 4.
            return (char)serializer.Name.Length + serializer.Name + Encoding.UTF8.GetString(serializer.Serialize(cache));
        }

        static string Coin(int value)
        {
            // Coin(5) describes a GameObject named Coin with an Examples.Coin component whose
            // value is 5 and one child, Sparkle.
            return "{\"name\":\"Coin\",\"components\":[{\"type\":\"Examples.Coin\",\"fields\":{\"value\":" + value + "}}],\"children\":[{\"name\":\"Sparkle\"}]}";
        }

        static string Manifest(IEnumerable<KeyValuePair<string, string>> hashes)
        {
            // Each bundle is listed with its name and hash, and every bundle except common lists
            // common as its one dependency, so ui.hd, ui.sd and levels depend on it.
            return "{\"bundles\":[" + string.Join(",", hashes.Select(h => "{\"name\":\"" + h.Key + "\",\"hash\":\"" + h.Value + "\",\"dependencies\":[" + (h.Key == "common" ? "" : "\"common\"") + "]}")) + "]}";
        }

        /// <summary>Builds every bundle of a version and its manifest; gives the hashes.</summary>
        static Dictionary<string, string> BuildVersion(int version)
        {
            // Only levels and common change with the version: the level text, the GUID
            // guid-level-v1 or v2, and the coin value, 5 then 10.
            var hashes = new Dictionary<string, string>
            {
                { "ui.hd", WriteBundle("ui.hd", new Dictionary<string, string> { { "assets/ui/title.txt", "Title (HD)" } }) },
                { "ui.sd", WriteBundle("ui.sd", new Dictionary<string, string> { { "assets/ui/title.txt", "Title (SD)" }, { "ui.sd_guidCache.bytes", GuidCache("ui.sd", "guid-title", "assets/ui/title.txt") } }) },
                { "levels", WriteBundle("levels", new Dictionary<string, string> { { "assets/levels/level.txt", "level map, version " + version }, { "levels_guidCache.bytes", GuidCache("levels", "guid-level-v" + version, "assets/levels/level.txt") } }) },
                { "common", WriteBundle("common", new Dictionary<string, string> { { "assets/common/coin.prefab", Coin(version * 5) }, { "assets/common/config.json", "{\"lives\": 3}" } }) },
            };
            // The manifest bundle is named main after the group and is written last, because it
            // needs the other bundles' hashes.
            WriteBundle("main", new Dictionary<string, string> { { "assetbundlemanifest", Manifest(hashes) } });
            // Only the first 8 hex digits of each hash are printed.
            Console.WriteLine("build version {0}: {1}", version, string.Join(", ", hashes.Select(h => h.Key + " " + h.Value.Substring(0, 8))));
            return hashes;
        }

        static object Wait(Promise promise)
        {
            Host.RunUntil(() => promise.state != Promise.State.Pending);
            // A rejection is not thrown: Wait returns a string starting "rejected: ", so the casts
            // of its result to TextAsset and ReloadReport need those promises to resolve.
            return promise.state == Promise.State.Resolved ? promise.result : "rejected: " + promise.result;
        }

        public static void Run(string[] args)
        {
            folder = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "xassets-example");
            Directory.CreateDirectory(folder);
            // The trailing slash makes url + name the file URL of that bundle in the folder.
            var url = new Uri(Path.GetFullPath(folder) + "/").AbsoluteUri;
            Console.WriteLine("== The build step: bundles into {0}, the internal ones into StreamingAssets", url);
            var v1 = BuildVersion(1);
            Directory.CreateDirectory(Application.streamingAssetsPath);
            // Only common ships inside the game; its manifest lists common alone, with no
            // dependencies, and is stored in StreamingAssets under the name main.
            File.Copy(Path.Combine(folder, "common"), Path.Combine(Application.streamingAssetsPath, "common"), true);
            WriteBundle("main.internal", new Dictionary<string, string> { { "assetbundlemanifest", Manifest(v1.Where(h => h.Key == "common")) } });
            File.Move(Path.Combine(folder, "main.internal"), Path.Combine(Application.streamingAssetsPath, "main"), true);

            Console.WriteLine("== Group main, manifest version 1, variants sd over hd");
            var group = XAssets.CreateGroup("main");
            group.ConfigManifestDownloadURL(new[] { url + "main" });
            group.ConfigManifestVersion(1);
            group.ConfigVariants(new[] { "sd", "hd" });
            // Build reads the manifest from the configured URL at version 1; variants are given
            // with sd first.
            Wait(group.Build());
            Console.WriteLine("bundles: " + string.Join(", ", group.GetAllBundleNames()));
            // Bundle URLs can be set only after Build, since the names come from
            // GetAllBundleNames.
            foreach (var name in group.GetAllBundleNames())
            {
                group.ConfigAssetBundleDownloadURL(name, new[] { url + name });
            }
            // The check is printed before and after loading so the two answers can be compared.
            Console.WriteLine("CheckIfDownloadRequiredAsync = " + Wait(group.CheckIfDownloadRequiredAsync()));
            Wait(group.LoadAllAssetBundlesAsync().OnProgress(p => Console.WriteLine("  progress " + p)));
            Console.WriteLine("loaded: " + string.Join(", ", group.GetAssetBundleNamesLoaded()));
            Console.WriteLine("CheckIfDownloadRequiredAsync = " + Wait(group.CheckIfDownloadRequiredAsync()));

            Console.WriteLine("== The internal group");
            Console.WriteLine("InternalAssetBundleInfos names main: " + InternalAssetBundleInfos.Get().HasGroup("main"));
            foreach (var name in group.GetAllBundleNames())
            {
                // For each bundle, whether its URL with the version 1 hash is in the cache.
                Console.WriteLine("  {0}: downloaded into the cache {1}", name, Caching.IsVersionCached(url + name, Hash128.Parse(v1[name])));
            }

            Console.WriteLine("== Assets");
            Console.WriteLine("ContainsAsset(\"Assets/UI/Title.txt\") = " + XAssets.ContainsAsset("Assets/UI/Title.txt"));
            // The path differs in case from the entry assets/ui/title.txt.
            Console.WriteLine("Load<TextAsset>(\"ASSETS/ui/TITLE.txt\").text = " + XAssets.Load<TextAsset>("ASSETS/ui/TITLE.txt").text);
            Console.WriteLine("LoadPromise(\"assets/levels/level.txt\") = " + ((TextAsset)Wait(XAssets.LoadPromise("assets/levels/level.txt", typeof(TextAsset)))).text);
            Console.WriteLine("Load<TextAsset>(\"assets/none.txt\") = " + (XAssets.Load<TextAsset>("assets/none.txt") == null ? "null" : "found"));
            // Catch turns the rejection into a string, so Wait returns that string.
            Console.WriteLine("LoadPromise(\"assets/none.txt\") = " + Wait(XAssets.LoadPromise("assets/none.txt", typeof(TextAsset)).Catch(err => "rejected: " + err)));

            Console.WriteLine("== Pools");
            var coins = new XAssetsPool<GameObject>("assets/common/coin.prefab");
            var coin = coins.Request();
            coins.Release(coin);
            // Arguments are evaluated left to right, so name and activeSelf are read while the
            // coin is released, before the second Request takes it out again.
            Console.WriteLine("XAssetsPool<GameObject>: {0}, released active {1}, next Request the same {2}", coin.name, coin.activeSelf, coins.Request() == coin);
            var texts = new XAssetsPool<TextAsset>("assets/common/config.json");
            var config = texts.Request();
            texts.Release(config);
            Console.WriteLine("XAssetsPool<TextAsset>: {0}, next Request the same {1}", config.text, texts.Request() == config);
            var components = new ComponentAssetsPool<Coin>("assets/common/coin.prefab");
            var component = components.Request();
            components.Release(component);
            Console.WriteLine("ComponentAssetsPool<Coin>: value {0}, released active {1}, next Request the same {2}", component.value, component.gameObject.activeSelf, components.Request() == component);

            Console.WriteLine("== GUID caches");
            Console.WriteLine("GUIDToPath(\"guid-title\") = " + AssetPaths.GUIDToPath("guid-title"));
            // guid-title comes from ui.sd's GUID cache, guid-level-v1 from the version 1 levels
            // bundle's.
            Console.WriteLine("GUIDToPath(\"guid-level-v1\") = " + AssetPaths.GUIDToPath("guid-level-v1"));

            Console.WriteLine("== Version 2 changes common and levels, which depends on it");
            // The rebuild overwrites the files behind the same URLs, and the manifest version is
            // raised before Build reads it again.
            BuildVersion(2);
            group.ConfigManifestVersion(2);
            Wait(group.Build());
            Console.WriteLine("dirty: " + string.Join(", ", group.GetDirtyAssetbundleNames()));
            var report = (AssetBundleGroup.ReloadReport)Wait(group.ReloadAllDirtyBundles());
            Console.WriteLine("reload report of {0}: {1}", report.manifestName, string.Join(", ", report.items.Select(i => i.assetbundleName)));
            Console.WriteLine("level now: " + XAssets.Load<TextAsset>("assets/levels/level.txt").text);
            // After the reload the version 1 GUID may be gone, so a null result prints as "null".
            Console.WriteLine("GUIDToPath(\"guid-level-v1\") = {0}, GUIDToPath(\"guid-level-v2\") = {1}", AssetPaths.GUIDToPath("guid-level-v1") ?? "null", AssetPaths.GUIDToPath("guid-level-v2"));
        }
    }
}
