/*
 * Loads a flavored YAML config with an env dictionary and prints the variants of every flavor
 * dimension. It then prints the flavor chosen by the variants: its camel-case name, all its
 * properties and three typed lookups. Show renders property values for printing, walking nested
 * dictionaries and lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityConfig;

namespace Examples
{
    /// <summary>
    /// `config [flavors.yaml variant...]`: loads the flavored config with an env dictionary, lists the
    /// variants of each dimension and reads the flavor that the variants choose.
    /// </summary>
    static class Config
    {
        public static void Run(string[] args)
        {
            // The first argument names the config file; without one the example's flavors.yaml is
            // used.
            var path = args.Length > 0 ? args[0] : Program.Data("flavors.yaml");
            var env = new Dictionary<string, string> { { "appName", "Demo" } };
            var config = FlavorUtil.LoadFlavoredConfig<BaseFlavoredConfig>(path, env);
            Console.WriteLine("config: " + path + ", env: appName = Demo");
            foreach (var dimension in config.flavorDimensions)
            {
                Console.WriteLine("variants of {0}: {1}", dimension, string.Join(", ", config.GetVariants(dimension)));
            }

            // Arguments after the file are the variants, one per word; without them google and
            // debug are used.
            var variants = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "google", "debug" };
            var reader = config.GetFlavorReader(variants);
            Console.WriteLine("flavor {0}: camelCaseVariantName = {1}", string.Join(" ", variants), reader.camelCaseVariantName);
            foreach (var property in reader.GetAllProperties())
            {
                Console.WriteLine("  {0} = {1}", property.Key, Show(property.Value));
            }
            Console.WriteLine("GetProperty<string>(\"title\") = " + reader.GetProperty<string>("title"));
            Console.WriteLine("GetProperty<int>(\"timeout\") = " + reader.GetProperty<int>("timeout"));
            // A property that is not there prints as "null" through ??.
            Console.WriteLine("GetProperty<string>(\"missing\") = " + (reader.GetProperty<string>("missing") ?? "null"));
        }

        /// <summary>
        /// Recursive: a map holding a list, such as {a: [1, 2]}, prints as "{a: [1, 2]}"; null
        /// prints "null" and anything else its ToString.
        /// </summary>
        static string Show(object value)
        {
            if (value is IDictionary map)
            {
                return "{" + string.Join(", ", map.Keys.Cast<object>().Select(k => k + ": " + Show(map[k]))) + "}";
            }
            if (value is IList list)
            {
                return "[" + string.Join(", ", list.Cast<object>().Select(Show)) + "]";
            }
            return value == null ? "null" : value.ToString();
        }
    }
}
