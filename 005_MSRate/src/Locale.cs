/*
 * Loads a per-language table of key/value strings from a CSV text resource and serves lookups by
 * key. Default loads the device-language table, falls back to English, and caches whichever loads
 * first. The indexer returns the key itself for any entry the table lacks.
 */
using System.Collections.Generic;
using UnityEngine;
using MS.LitCSV;

namespace MS.Rate
{
    class Locale
    {
        private Locale(Dictionary<string, string> dict)
        {
            _dict = dict;
        }

        public string this[string key]
        {
            get
            {
                if (_dict.ContainsKey(key))
                {
                    return _dict[key];
                }
                else
                {
                    return key;
                }
            }
        }

        public static Locale Default
        {
            get
            {
                if (_default == null)
                {
                    _default = Load(Application.systemLanguage);
                    // If English is also missing, null is returned and nothing is cached, so the
                    // next access tries both loads again.
                    if (_default == null)
                    {
                        _default = Load(SystemLanguage.English);
                    }
                }
                return _default;
            }
        }

        private static Locale Load(SystemLanguage language)
        {
            // The path is the enum name plus a fixed suffix, e.g. SystemLanguage.English loads the
            // TextAsset "English/Localizable".
            TextAsset textAsset = Resources.Load<TextAsset>(language.ToString() + "/Localizable");
            if (textAsset == null)
            {
                return null;
            }

            Dictionary<string, string> dictionary = new Dictionary<string, string>();

            CSVReader readCSV = CSVReader.ReadText(textAsset.text);
            for (int row = 0; row < readCSV.lineCount; row++)
            {
                Line line = readCSV.GetLine(row);
                // Rows with fewer than two cells are skipped, as are rows with an empty first
                // cell, and cells after the second are ignored.
                if (line.cellCount >= 2)
                {
                    string key = line.GetCell(0);
                    string value = line.GetCell(1);
                    if (!string.IsNullOrEmpty(key))
                    {
                        value = value.Replace("%@", Application.productName);
                        // Add throws on a key already present, so each key may appear only once
                        // per file.
                        dictionary.Add(key, value);
                    }
                }
            }

            return new Locale(dictionary);
        }

        private Dictionary<string, string> _dict = new Dictionary<string, string>();
        private static Locale _default;
    }
}
