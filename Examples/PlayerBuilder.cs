/*
 * Reads the PlayerBuildConfig static properties loaded from the BuildConfig resource and prints
 * them. It then builds a config from parallel arrays and a property map, and round-trips it
 * through JSON. Last, it shows PlayerVersionDisplay writing into a Text, with and without the
 * variant.
 */
using System;
using System.Collections.Generic;
using Unity.PlayerBuilder;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// `playerbuilder`: the build config read at run time from the "BuildConfig" resource (the example
    /// ships one as its input, as the game's build step would write it) and shown as the version text.
    /// </summary>
    static class PlayerBuilder
    {
        public static void Run()
        {
            Console.WriteLine("== PlayerBuildConfig from the BuildConfig resource");
            Console.WriteLine("exists = {0}, variants = [{1}], appVersion = {2}", PlayerBuildConfig.exists, string.Join(", ", PlayerBuildConfig.variants), PlayerBuildConfig.appVersion);
            foreach (var dimension in new[] { "store", "mode" })
            {
                Console.WriteLine("GetVariant(\"{0}\") = {1}", dimension, PlayerBuildConfig.GetVariant(dimension));
            }
            Console.WriteLine("GetProperty(\"buildNumber\") = {0}", PlayerBuildConfig.GetProperty("buildNumber"));
            // A property that is not there prints as "null" through ??.
            Console.WriteLine("GetProperty(\"missing\") = {0}", PlayerBuildConfig.GetProperty("missing") ?? "null");
            Console.WriteLine("rawJson = " + PlayerBuildConfig.rawJson.Trim());

            Console.WriteLine("== A config made from arrays and a property map, as a build step makes it");
            // The dimension and variant arrays pair by position, store with apple and mode with
            // debug, next to appVersion 2.0.0 and two properties.
            var made = new PlayerBuildConfig(new[] { "store", "mode" }, new[] { "apple", "debug" }, "2.0.0",
                new Dictionary<string, object> { { "bundleId", "com.example.ios" }, { "buildNumber", 7 } });
            var json = made.ToJson();
            Console.WriteLine("ToJson = " + json);
            // The JSON is read into a new config and written again, so both lines can be compared.
            Console.WriteLine("read back, ToJson = " + new PlayerBuildConfig(json).ToJson());

            Console.WriteLine("== PlayerVersionDisplay");
            foreach (var showVariant in new[] { true, false })
            {
                var go = new GameObject("Version");
                var text = go.AddComponent<Text>();
                var display = go.AddComponent<PlayerVersionDisplay>();
                display.uiText = text;
                display.showVariant = showVariant;
                // Each pass uses a new GameObject, and a frame runs before its text is read.
                Host.Frame();
                Console.WriteLine("showVariant {0}: \"{1}\"", showVariant, text.text);
            }
        }
    }
}
