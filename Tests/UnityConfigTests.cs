/*
 * Checks how a flavored YAML config is loaded and read. The config has a default flavor and
 * partial flavors, each keyed by one variant per dimension, where null matches any variant.
 * GetFlavorReader merges every flavor that matches the chosen variants, with the most specific
 * flavor winning. Placeholders in braces are filled from the env dictionary or from the flavor
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityConfig;
using Xunit;

namespace Tests
{
    public class UnityConfigTests : EngineTest
    {
        /// <summary>
        /// For google+debug all three flavors match; for google+release only the first one does.
        /// </summary>
        const string Yaml = @"
flavorDimensions: [store, mode]
defaultFlavor:
  properties:
    name: ""{appName}""
    host: api
    label: ""{flavor.properties.name}-{flavor.variantNames[1]}""
    features: {ads: on}
    channels: [web]
flavors:
  - variantNames: [google, null]
    properties: {host: play, channels: [play]}
  - variantNames: [null, debug]
    properties: {host: dev, features: {logs: on}}
  - variantNames: [google, debug]
    properties: {host: google-dev}
";

        /// <summary>
        /// The file is deleted in finally even when loading throws; the tests read flavors after it
        /// is gone, so everything they check comes from what LoadFlavoredConfig read here.
        /// </summary>
        static BaseFlavoredConfig Load(string yaml, Dictionary<string, string> env = null)
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, yaml);
            try
            {
                return FlavorUtil.LoadFlavoredConfig<BaseFlavoredConfig>(path, env);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void FlavoredConfigIsLoadedWithEnvAndReadForTheChosenVariants()
        {
            var config = Load(Yaml, new Dictionary<string, string> { { "appName", "Demo" } });

            // Null entries in variantNames are not counted, so each dimension reports one variant.
            Assert.Equal(new[] { "google" }, config.GetVariants("store"));
            Assert.Equal(new[] { "debug" }, config.GetVariants("mode"));
            var reader = config.GetFlavorReader(new[] { "google", "debug" });
            // The name resolves through {appName} to Demo, and variantNames[1] is debug, which
            // gives Demo-debug.
            Assert.Equal("Demo-debug", reader.GetProperty<string>("label"));
            Assert.Equal("googleDebug", reader.camelCaseVariantName);
            // A missing key gives null instead of throwing and is logged as a warning.
            Assert.Null(reader.GetProperty<string>("missing"));
            Assert.Contains("Warning: Unexist key:missing", logs);
        }

        [Fact]
        public void MoreSpecificFlavorsWinWhileMapsMergeAndListsAppend()
        {
            var properties = Load(Yaml).GetFlavorReader(new[] { "google", "debug" }).GetAllProperties();

            // All four sources set host; the flavor that names both variants wins.
            Assert.Equal("google-dev", properties["host"]);
            var features = (Dictionary<object, object>)properties["features"];
            Assert.Equal("on", features["logs"]);
            Assert.Equal("on", features["ads"]);
            // ads comes from the default and logs from the [null, debug] flavor; the list puts
            // play from the google flavor ahead of web from the default.
            Assert.Equal(new List<object> { "play", "web" }, properties["channels"]);
            Assert.Equal("play", Load(Yaml).GetFlavorReader(new[] { "google", "release" }).GetProperty<string>("host"));
            // An empty host in the default does not hide the google flavor's value.
            Assert.Equal("play", Load(Yaml.Replace("host: api", "host:")).GetFlavorReader(new[] { "google", "release" }).GetProperty<string>("host"));
        }

        [Fact]
        public void EmptyValuesAndListsWithNullsMergePlaceholdersIndexMapListsAndListsReadTyped()
        {
            var reader = Load(Yaml.Replace("    channels: [web]\n", "    channels: [web]\n    a: {b: [x, y]}\n    cell: \"{flavor.properties.a.b[1]}\"\n    empty:\n    tags: [x, null]\n"))
                .GetFlavorReader(new[] { "google", "debug" });

            Assert.Equal("y", reader.GetProperty<string>("cell"));
            Assert.Null(reader.GetProperty<string>("empty"));
            Assert.Equal(new List<string> { "x", null }, reader.GetProperty<List<string>>("tags"));
            Assert.Equal(new List<string> { "play", "web" }, reader.GetProperty<List<string>>("channels"));
        }

        [Fact]
        public void AKeyThatIsAMapInOneFlavorAndTextInAnotherFailsTheMerge()
        {
            var config = Load(Yaml.Replace("{host: play,", "{features: plain, host: play,"));

            // Load itself succeeds; the text-versus-map clash on features only surfaces when the
            // reader merges the flavors.
            var error = Assert.Throws<Exception>(() => config.GetFlavorReader(new[] { "google", "release" }));
            Assert.Equal("Type mismatch, merger failed!", error.Message);
        }
    }
}
