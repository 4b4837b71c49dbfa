/*
 * Loads a YAML config that lists flavors, each tagged with one variant name per dimension, and
 * builds a reader over one chosen variant combination. CreateFlavorReader keeps the flavors whose
 * variant names match the request, with null acting as a wildcard. It orders them most specific
 * first, adds the default flavor last, and merges their property maps into one fresh Flavor held
 * by the FlavorReader. Scalars keep the first value seen, nested maps merge, and lists append.
 * Readers then look up keys in that merged map, replacing "{flavor....}" placeholders in string
 * values with other values from the same merged flavor. The usual order is LoadFlavoredConfig,
 * then GetFlavorReader, then GetProperty.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using UnityEngine;
using System.Linq;
using YamlDotNet.Serialization;

namespace UnityConfig
{
    /// <summary>
    /// Deserialization target for the whole config; the position of a dimension in flavorDimensions
    /// is the position of that dimension's name in every flavor's variantNames.
    /// </summary>
    public class BaseFlavoredConfig
    {
        public string[] flavorDimensions { get; set; }
        /// <summary>
        /// Appended after all matching flavors by CreateFlavorReader, so it takes part whatever
        /// variant is requested but only fills keys no matching flavor set.
        /// </summary>
        public Flavor defaultFlavor { get; set; }
        public Flavor[] flavors { get; set; }

        /// <summary>
        /// Collects the names that flavors use for one dimension, skipping flavors that leave it
        /// null, and removes duplicates; for example, flavors ["free",null], ["paid","debug"] and
        /// ["free","release"] with dimension at index 0 give "free" and "paid".
        /// </summary>
        public string[] GetVariants(string dimension)
        {
            // The dimension must appear in flavorDimensions and every flavor's variantNames must
            // reach that index, since the index is used unchecked below.
            int index = Array.IndexOf(flavorDimensions, dimension);
            List<string> variants = new List<string>();
            foreach (var flavor in flavors)
            {
                var variant = flavor.variantNames[index];
                if (variant != null)
                {
                    variants.Add(variant);
                }
            }
            return variants.Distinct().ToArray();
        }

        /// <summary>
        /// variantNames are given in flavorDimensions order; a null entry matches any name in that
        /// position.
        /// </summary>
        public FlavorReader GetFlavorReader(string[] variantNames)
        {
            return FlavorUtil.CreateFlavorReader(flavors, variantNames, defaultFlavor);
        }
    }

    /// <summary>
    /// One entry of the flavors list: its variant names and a raw YAML property map whose nested
    /// values are Dictionary&lt;object, object&gt;, List&lt;object&gt; or scalars.
    /// </summary>
    public class Flavor
    {
        /// <summary>
        /// Starts with an empty map so merging into a new Flavor works; a YAML file can still set
        /// properties to null, which MergeProperties checks for.
        /// </summary>
        public Flavor()
        {
            properties = new Dictionary<object, object>();
        }

        public Dictionary<object, object> properties { get; set; }
        public string[] variantNames { get; set; }
        /// <summary>
        /// A missing key or a null value gives default(T); other values go through
        /// FlavorUtil.Convert.
        /// </summary>
        public T GetProperty<T>(string key)
        {
            return FlavorUtil.Get<T>(properties, key);
        }

        /// <summary>
        /// Merges into this flavor in place; values already present here win for scalars, so
        /// callers merge the highest-priority flavor first.
        /// </summary>
        public void MergeProperties(Flavor flavor)
        {
            if (flavor.properties != null)
            {
                FlavorUtil.Merge(this.properties, flavor.properties);
            }
        }
    }

    /// <summary>
    /// Holds the result of merging the selected flavors once, in the constructor; every read works
    /// on that merged flavor and never on the source flavors.
    /// </summary>
    public class FlavorReader
    {
        string[] _variantNames;
        Flavor _mergedFlavor;
        /// <summary>
        /// The order of flavors is the priority order: an earlier flavor's scalar beats a later
        /// one's, and its list items come first.
        /// </summary>
        public FlavorReader(Flavor[] flavors, string[] variantNames)
        {
            // A fresh Flavor is the merge target, and Merge clones nested maps and lists it copies
            // in, so later merges do not change the source flavors' maps.
            _mergedFlavor = new Flavor()
            {
                properties = new Dictionary<object, object>(),
                variantNames = variantNames
            };
            foreach (var flavor in flavors)
            {
                _mergedFlavor.MergeProperties(flavor);
            }
            _variantNames = variantNames;
        }

        /// <summary>
        /// Reads a public property of the merged Flavor by reflection, such as "properties" or
        /// "variantNames", not an entry of the properties map; GetProperty&lt;T&gt; reads map
        /// entries.
        /// </summary>
        public T Get<T>(string key)
        {
            var flavor = _mergedFlavor;
            System.Object value = typeof(Flavor).GetProperty(key).GetValue(flavor, null);
            if (value != null)
            {
                if (typeof(T) == typeof(string))
                {
                    value = ReplaceDynamicValue((string)value);
                }
                return (T)value;
            }
            else
            {
                return default(T);
            }
        }

        /// <summary>
        /// Checks only top-level keys of the merged map, so a key set by any matching flavor or by
        /// the default flavor counts.
        /// </summary>
        public bool ContainsProperty(string key)
        {
            if (_mergedFlavor.properties.ContainsKey(key))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each top-level key is cast to string, so every key must be a string.
        /// </summary>
        public string[] GetAllPropertiesNames()
        {
            List<string> names = new List<string>();
            foreach (var key in _mergedFlavor.properties.Keys)
            {
                names.Add((string)key);
            }
            return names.Distinct().ToArray();

        }

        /// <summary>
        /// Copies the top-level entries into a string-keyed dictionary; the values are the same
        /// objects as in the merged map and their placeholders are not replaced.
        /// </summary>
        public Dictionary<string, object> GetAllProperties()
        {
            var allProperties = new Dictionary<string, object>();
            var flavor = _mergedFlavor;
            foreach (var key in flavor.properties.Keys)
            {
                var k = (string)key;
                if (!allProperties.ContainsKey(k))
                {
                    allProperties.Add(k, flavor.properties[key]);
                }
            }

            return allProperties;
        }

        /// <summary>
        /// Lists the text inside each pair of braces, shortest match first; "{flavor.a}-{b}" gives
        /// "flavor.a" and "b".
        /// </summary>
        public static string[] GetVars(string value)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"{(.+?)}");
            var match = regex.Match(value);

            var names = new List<string>();
            for (; match.Success; match = match.NextMatch())
            {
                if (match.Success)
                {
                    string name = match.Groups[1].ToString();
                    names.Add(name);
                }
            }
            return names.ToArray();
        }

        /// <returns>Is input a array.</returns>
        public static bool IsArray(string input, out string varName, out List<int> indexes)
        {
            // Group 1 is the name before the first bracket and group 3 repeats once per bracket;
            // each index is a single digit, so "hosts[2]" gives "hosts" and [2] while "hosts[12]"
            // does not match.
            var regex = new System.Text.RegularExpressions.Regex(@"([a-zA-Z0-9_].*?)(\[(\d)\])+");
            var match = regex.Match(input);
            if (match.Success)
            {
                varName = match.Groups[1].Value;
                indexes = new List<int>();
                // Group 3 holds one capture per bracket, in order, so "a[1][2]" gives 1 and 2.
                foreach (System.Text.RegularExpressions.Capture capture in match.Groups[3].Captures)
                {
                    indexes.Add(int.Parse(capture.Value));
                }
                return true;
            }
            else
            {
                varName = null;
                indexes = null;
                return false;
            }
        }

        /// <summary>
        /// Follows a dotted path from the merged Flavor, such as "flavor.properties.hosts[1]":
        /// "properties" is read as a Flavor property, "hosts" as a map key, then item 1 of that
        /// list.
        /// </summary>
        string GetByLongName(string varName, bool replaceDynamicVarNames = true)
        {
            string[] parts = varName.Split('.');

            var verifyStr = parts[0];
            // Every path must start with "flavor"; any other first segment logs an error and
            // yields null.
            if (verifyStr != "flavor")
            {
                Debug.LogError("Unknow var:" + verifyStr);
                return null;
            }

            int idx = 1;

            var flavor = _mergedFlavor;

            // refObj moves one step down the path per segment, starting at the merged Flavor.
            System.Object refObj = flavor;
            while (idx < parts.Length)
            {
                var name = parts[idx];
                List<int> indexes;
                if (IsArray(name, out var arrayName, out indexes))
                {
                    name = arrayName;
                }

                // Array
                if (indexes != null)
                {
                    // In the property map the name is a key, as below; elsewhere it is a property.
                    if (refObj is IDictionary map && map.Contains(name))
                    {
                        refObj = map[name];
                    }
                    else
                    {
                        var p = refObj.GetType().GetProperty(name);
                        if (p == null)
                        {
                            throw new Exception("Can not find prop:" + name);
                        }

                        refObj = p.GetValue(refObj, null);
                    }

                    // Arrays and YAML lists (List<object>) are both IList.
                    foreach (var index in indexes)
                    {
                        refObj = ((IList)refObj)[index];
                    }
                }
                // Dictionary
                else if (refObj.GetType().IsGenericType && refObj.GetType().GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    var dict = refObj as IDictionary;
                    if (dict.Contains(name))
                    {
                        refObj = dict[name];
                    }
                    else
                    {
                        throw new Exception("Can not find prop:" + name);
                    }
                }
                // Others
                else
                {
                    // Any other object is stepped into by its public property of that name, so a
                    // path into a Flavor uses "properties" or "variantNames".
                    var p = refObj.GetType().GetProperty(name);
                    if (p == null)
                    {
                        throw new Exception("Can not find prop:" + name);
                    }
                    refObj = p.GetValue(refObj, null);
                }

                ++idx;
            }

            // The value reached must be a string, or this cast throws.
            string value = (string)refObj;

            // ReplaceDynamicValue passes false, so a referenced value's own placeholders are left
            // as they are and a value that names itself cannot recurse.
            if (replaceDynamicVarNames)
            {
                return ReplaceDynamicValue(value);
            }
            else
            {
                return value;
            }
        }

        string ReplaceDynamicValue(string value)
        {
            var regex = new System.Text.RegularExpressions.Regex(@"{(.+?)}");

            value = regex.Replace(value, match =>
            {
                var varName = match.Groups[1].Value;
                var replaceValue = GetByLongName(varName, false);
                return replaceValue;
            });

            return value;
        }

        /// <summary>
        /// Reads a top-level key of the merged map; strings get placeholders replaced before
        /// conversion, and a missing key logs a warning and gives default(T).
        /// </summary>
        public T GetProperty<T>(string key)
        {
            if (_mergedFlavor.properties.ContainsKey(key))
            {
                var rawValue = _mergedFlavor.properties[key];
                if (typeof(T) == typeof(string) && rawValue != null)
                {
                    rawValue = ReplaceDynamicValue((string)rawValue);
                }

                return (T)FlavorUtil.Convert(rawValue, typeof(T));
            }
            else
            {
                Debug.LogWarning("Unexist key:" + key);
                return default(T);
            }
        }

        /// <summary>
        /// Returns a new array each time, so callers cannot change the reader's own names.
        /// </summary>
        public string[] variantNames { get { return _variantNames.ToArray(); } }
        /// <summary>
        /// Lowercases the first letter of the first name and uppercases the first letter of each
        /// later one: ["Paid","release"] gives "paidRelease"; every name must be a non-empty
        /// string.
        /// </summary>
        public string camelCaseVariantName
        {
            get
            {
                var builder = new System.Text.StringBuilder();
                int i = 0;
                foreach (var name in _variantNames)
                {
                    if (i == 0)
                    {
                        builder.Append(char.ToLower(name[0]));
                    }
                    else
                    {
                        builder.Append(char.ToUpper(name[0]));
                    }

                    builder.Append(name.Substring(1));
                    ++i;
                }

                return builder.ToString();
            }
        }
    }

    public static class FlavorUtil
    {
        /// <summary>
        /// Comparer for List.Sort that puts more specific flavors first. For equal lengths it
        /// counts, per position, where only one side is null; for ["free","debug"] against
        /// ["free",null] the counts are 0 and 1, so the result is -1 and the first sorts ahead.
        /// </summary>
        public static int SortFlavor(Flavor f1, Flavor f2)
        {
            if (f1.variantNames.Length == f2.variantNames.Length)
            {
                var names1 = f1.variantNames;
                var names2 = f2.variantNames;

                int f1NilCount = 0;
                int f2NilCount = 0;
                for (int i = 0; i < names1.Length; i++)
                {
                    if (names1[i] == null && names2[i] != null)
                    {
                        f1NilCount += 1;
                    }
                    else if (names1[i] != null && names2[i] == null)
                    {
                        f2NilCount += 1;
                    }
                }

                return f1NilCount - f2NilCount;
            }
            else
            {
                // Arrays of different length sort by length, shorter first.
                return f1.variantNames.Length - f2.variantNames.Length;
            }

        }

        /// <summary>
        /// Joins names with sp between them and none at the end: ["a","b"] with "-" gives "a-b".
        /// </summary>
        private static string ConcatStringArray(string[] names, string sp)
        {
            var builder = new System.Text.StringBuilder();
            int i = 0;
            foreach (var n in names)
            {
                builder.Append(n);
                if (i < names.Length - 1)
                {
                    builder.Append(sp);
                }
                ++i;
            }

            return builder.ToString();

        }


        /// <summary>
        /// Positions where either side is null count as matching, and positions past the shorter
        /// array are ignored; ["paid","release"] matches ["paid",null] but not ["free",null].
        /// </summary>
        public static bool IsVariantNamesMatch(string[] names1, string[] names2)
        {
            int length = Mathf.Min(names1.Length, names2.Length);
            for (int i = 0; i < length; i++)
            {
                var one = names1[i];
                var two = names2[i];
                if (one != null && two != null && one != two)
                {
                    return false;
                }
            }

            return true;
        }

        public static FlavorReader CreateFlavorReader(Flavor[] flavors, string[] variantNames, Flavor defaultFlavor = null)
        {
            List<Flavor> availableFlavors = null;

            if (flavors != null)
            {
                // Keeps only the flavors compatible with the requested names.
                availableFlavors = flavors.Where(flavor => { return FlavorUtil.IsVariantNamesMatch(variantNames, flavor.variantNames); }).ToList();

                // Most specific flavors come first so they win scalar conflicts in the merge;
                // List.Sort does not keep the order of flavors that compare equal.
                availableFlavors.Sort(SortFlavor);
            }
            else
            {
                availableFlavors = new List<Flavor>();
            }

            if (defaultFlavor != null)
            {
                // The default flavor goes last, so it only supplies keys and list items the
                // matching flavors did not.
                availableFlavors.Add(defaultFlavor);
            }

            return new FlavorReader(availableFlavors.ToArray(), variantNames);
        }

        /// <summary>
        /// A missing key or null value gives default(T); a failed conversion logs the value's type
        /// and the target type, then rethrows.
        /// </summary>
        public static T Get<T>(this Dictionary<object, object> dict, string key)
        {
            if (dict.ContainsKey(key))
            {
                var value = dict[key];
                if (value == null)
                {
                    return default(T);
                }

                try
                {
                    return (T)Convert(value, typeof(T));
                }
                catch (Exception e)
                {
                    Debug.LogError("Convert Failed:" + typeof(T) + ":" + value.GetType());
                    throw e;
                }
            }
            else
            {
                return default(T);
            }

        }

        /// <summary>
        /// A null array gives an empty string; otherwise it joins like ConcatStringArray.
        /// </summary>
        public static string Concat(this string[] args, string sp)
        {
            var builder = new System.Text.StringBuilder();
            int i = 0;

            if (args == null)
            {
                return builder.ToString();
            }

            foreach (var n in args)
            {
                builder.Append(n);
                if (i < args.Length - 1)
                {
                    builder.Append(sp);
                }
                ++i;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Turns raw YAML values into the requested type: List&lt;T&gt; and Dictionary&lt;K,V&gt;
        /// targets are rebuilt item by item, and anything else goes to Convert.ChangeType;
        /// List&lt;object&gt;{"1","2"} to List&lt;int&gt; gives 1 and 2.
        /// </summary>
        internal static object Convert(object value, Type targetType)
        {
            if (targetType.IsGenericType)
            {
                if (targetType.GetGenericTypeDefinition() == typeof(List<>))
                {
                    var elementType = targetType.GetGenericArguments()[0];
                    // A List<> target requires the raw value to be a List<object>, as YAML
                    // sequences are stored.
                    var valueList = (List<object>)value;

                    var list = (IList)Activator.CreateInstance(targetType);
                    foreach (var ele in valueList)
                    {
                        list.Add(Convert(ele, elementType));
                    }
                    return list;
                }
                else if (targetType.GetGenericTypeDefinition() == typeof(Dictionary<,>))
                {
                    var valueType = targetType.GetGenericArguments()[1];
                    var valueDict = (Dictionary<object, object>)value;

                    var dict = (IDictionary)Activator.CreateInstance(targetType);
                    foreach (var kv in valueDict)
                    {
                        // Keys are added unconverted; only the values are converted to the
                        // target's value type.
                        dict.Add(kv.Key, Convert(kv.Value, valueType));
                    }
                    return dict;
                }
            }

            return System.Convert.ChangeType(value, targetType);
        }


        /// <summary>
        /// Same as the object-keyed Get, but a null value is passed on to Convert rather than
        /// returned as default(T).
        /// </summary>
        public static T Get<T>(this Dictionary<string, object> dict, string key)
        {
            if (dict.ContainsKey(key))
            {
                var value = dict[key];
                try
                {
                    var targetType = typeof(T);
                    return (T)Convert(value, targetType);
                }
                catch (Exception e)
                {
                    Debug.LogError("Convert Failed:" + typeof(T) + ":" + value.GetType());
                    throw e;
                }
            }
            else
            {
                return default(T);
            }

        }


        /// <summary>
        /// Deep-copies nested lists and maps of exactly List&lt;object&gt; or Dictionary&lt;object,
        /// object&gt;; other items, including null, are shared, not copied.
        /// </summary>
        public static List<System.Object> Clone(List<System.Object> list)
        {
            List<System.Object> copied = new List<System.Object>();
            foreach (var e in list)
            {
                if (e == null)
                {
                    copied.Add(e);
                }
                else if (e.GetType() == typeof(Dictionary<object, object>))
                {
                    copied.Add(Clone((Dictionary<object, object>)e));
                }
                else if (e.GetType() == typeof(List<object>))
                {
                    copied.Add(Clone((List<object>)e));
                }
                else
                {
                    copied.Add(e);
                }
            }

            return copied;
        }

        /// <summary>
        /// Same deep copy for a map: nested maps and lists are cloned, scalar and null values are
        /// reused.
        /// </summary>
        public static Dictionary<object, object> Clone(Dictionary<object, object> dict)
        {
            Dictionary<object, object> copied = new Dictionary<object, object>();
            foreach (var kv in dict)
            {
                if (kv.Value != null)
                {
                    if (kv.Value.GetType() == typeof(Dictionary<object, object>))
                    {
                        copied.Add(kv.Key, Clone((Dictionary<object, object>)kv.Value));
                        continue;
                    }
                    else if (kv.Value.GetType() == typeof(List<object>))
                    {
                        copied.Add(kv.Key, Clone((List<object>)kv.Value));
                        continue;
                    }
                }
                copied.Add(kv.Key, kv.Value);

            }

            return copied;
        }

        /// <summary>
        /// Merge later edits the containers it stores in place, so a map or list copied into the
        /// target is cloned first to keep later merges from changing the source flavor.
        /// </summary>
        private static object CloneIfNeed(System.Object value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.GetType() == typeof(Dictionary<object, object>))
            {
                value = Clone((Dictionary<object, object>)value);
            }
            else if (value.GetType() == typeof(List<object>))
            {
                value = Clone((List<object>)value);
            }
            return value;
        }

        /// <summary>
        /// Appends every item of from after the existing items, cloning containers; duplicates are
        /// kept, so [a] merged with [b,c] becomes [a,b,c].
        /// </summary>
        public static void Merge(List<System.Object> to, List<System.Object> from)
        {
            foreach (var v in from)
            {
                var copied = CloneIfNeed(v);
                to.Add(copied);
            }
        }

        /// <summary>
        /// Merges from into to in place. Keys missing or null in to take from's cloned value;
        /// otherwise maps merge recursively, lists append, and scalars keep to's value, so {port:
        /// 80} merged with {port: 8080, host: x} gives {port: 80, host: x}.
        /// </summary>
        public static void Merge(Dictionary<object, object> to, Dictionary<object, object> from)
        {
            foreach (var kv in from)
            {
                System.Object value = kv.Value;

                if (to.ContainsKey(kv.Key) && to[kv.Key] != null)
                {
                    var v = to[kv.Key];
                    // A null value (a key with nothing after it) leaves the earlier value in
                    // place, as for any other scalar.
                    if (value == null)
                    {
                        continue;
                    }
                    // Both sides must have the same runtime type; a map against a list or string
                    // stops the whole merge with an exception.
                    if (v.GetType() != value.GetType())
                    {
                        throw new Exception("Type mismatch, merger failed!");
                    }

                    if (value.GetType() == typeof(Dictionary<object, object>))
                    {
                        Merge(v as Dictionary<object, object>, value as Dictionary<object, object>);
                    }
                    else if (value.GetType() == typeof(List<object>))
                    {
                        Merge(v as List<object>, value as List<object>);
                    }
                    // Scalars reach here and keep the value already in to.
                    continue;
                }

                // Reached when to has no value for the key or holds null there.
                value = CloneIfNeed(value);

                if (to.ContainsKey(kv.Key))
                {
                    to[kv.Key] = value;
                }
                else
                {
                    to.Add(kv.Key, value);
                }
            }
        }

        /// <summary>
        /// Returns the replacement text for a variable name, or null to leave the placeholder as
        /// written.
        /// </summary>
        public delegate string VarParser(string var);

        /// <param name="env">Variables substituted into the config text.</param>
        public static T LoadFlavoredConfig<T>(string configFilePath, Dictionary<string, string> env = null) where T : BaseFlavoredConfig
        {
            // A missing file gives null instead of throwing.
            if (!File.Exists(configFilePath))
            {
                return default(T);
            }

            var content = File.ReadAllText(configFilePath);
            // Substitution runs on the raw text before YAML parsing, so env values become part of
            // the YAML and can change its structure.
            if (env != null)
            {
                content = ReplaceEnvVars(content, (varName) =>
                {
                    if (env.ContainsKey(varName))
                    {
                        return env[varName];
                    }
                    else
                    {
                        return null;
                    }
                });
            }

            // Properties of type Dictionary<object, object> receive YAML mappings as nested
            // Dictionary<object, object> and sequences as List<object>, the shapes Merge, Clone
            // and Convert check for.
            var deserializer = new DeserializerBuilder().Build();
            var config = deserializer.Deserialize<T>(content);
            return config;
        }

        /// <summary>
        /// Placeholders whose names the parser does not know stay as written, so
        /// "{flavor.properties.host}" survives loading and is resolved later by FlavorReader.
        /// </summary>
        private static string ReplaceEnvVars(string content, VarParser parser)
        {
            // Names may hold only letters, digits, underscores and dots, so braces around other
            // text are left alone.
            var regex = new System.Text.RegularExpressions.Regex(@"{([a-zA-Z0-9_.]+)}");

            content = regex.Replace(content, match =>
            {
                var g = match.Groups[1];
                var v = parser.Invoke(g.Value);
                if (v != null)
                {
                    return v;
                }
                else
                {
                    return match.Value;
                }
            });

            return content;
        }

    }

}
