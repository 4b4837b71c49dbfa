/*
 * Checks that a build config written as JSON into the Resources folder is read back at run time
 * through PlayerBuildConfig's static members, and that PlayerVersionDisplay shows it as text.
 * PlayerBuildConfig caches what it read in static fields, so the constructor clears them before
 * every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Unity.PlayerBuilder;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class UnityPlayerBuilderTests : EngineTest
    {
        /// <summary>
        /// The first test writes this file and deletes it in finally; the second test relies on it
        /// being absent.
        /// </summary>
        static readonly string resource = Path.Combine(AppContext.BaseDirectory, "Resources", "BuildConfig.json");

        /// <summary>PlayerBuildConfig reads its resource once per run: each test starts a new run of it.</summary>
        public UnityPlayerBuilderTests()
        {
            foreach (var field in new[] { "_instance", "_rawJson" })
            {
                // The fields are found by name, so renaming them in PlayerBuildConfig breaks both
                // tests.
                typeof(PlayerBuildConfig).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
            typeof(PlayerBuildConfig).GetField("_initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        }

        /// <summary>What the game's build step does: the array constructor, ToJson, the resource file.</summary>
        static void WriteBuildConfig(string[] dimensions, string[] variants)
        {
            var properties = new Dictionary<string, object> { { "buildNumber", 42 } };
            File.WriteAllText(resource, new PlayerBuildConfig(dimensions, variants, "1.4.2", properties).ToJson());
        }

        [Fact]
        public void TheBuildConfigIsReadAtRunTimeAndShownAsTheVersionText()
        {
            WriteBuildConfig(new[] { "store", "mode" }, new[] { "google", "release" });
            try
            {
                var text = new GameObject("Version").AddComponent<Text>();
                text.gameObject.AddComponent<PlayerVersionDisplay>().uiText = text;
                // One frame lets PlayerVersionDisplay fill the text.
                Host.Frame();

                // The variants joined by hyphens and then the version: google, release, 1.4.2.
                Assert.Equal("google-release-1.4.2", text.text);
                Assert.Equal("release", PlayerBuildConfig.GetVariant("mode"));
                // The buildNumber of 42 makes the round trip through JSON and comes back equal to
                // the int.
                Assert.Equal(42, PlayerBuildConfig.GetProperty("buildNumber"));
                Assert.Null(PlayerBuildConfig.GetProperty("missing"));
                Assert.Contains("\"_appVersion\":\"1.4.2\"", PlayerBuildConfig.rawJson);
                // An unknown dimension throws, while an unknown property gives null.
                Assert.Throws<KeyNotFoundException>(() => PlayerBuildConfig.GetVariant("platform"));
            }
            finally
            {
                File.Delete(resource);
            }
        }

        [Fact]
        public void WithoutTheResourceThereIsNoConfigAndTheVersionTextIsEmpty()
        {
            var text = new GameObject("Version").AddComponent<Text>();
            text.gameObject.AddComponent<PlayerVersionDisplay>().uiText = text;
            Host.Frame();

            Assert.False(PlayerBuildConfig.exists);
            Assert.Empty(PlayerBuildConfig.variants);
            Assert.Null(PlayerBuildConfig.appVersion);
            Assert.Null(PlayerBuildConfig.GetProperty("buildNumber"));
            // With no config, GetVariant returns null instead of throwing as it does for an
            // unknown dimension.
            Assert.Null(PlayerBuildConfig.GetVariant("mode"));
            Assert.Equal("", text.text);
        }
    }
}
