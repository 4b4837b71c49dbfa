using System;
using System.IO;
using MS.LitCSV.Examples;
using UnityEngine;
using UnityEngine.StandIn;

namespace Examples
{
    /// <summary>LitCSVExample on a GameObject, its two TextAsset fields set from the files; its Start logs every cell.</summary>
    static class LitCSV
    {
        public static void Run(string[] args)
        {
            var file1 = args.Length > 0 ? args[0] : Program.Data("quoted.csv");
            var file2 = args.Length > 1 ? args[1] : Program.Data("plain.csv");
            var example = new GameObject("LitCSVExample").AddComponent<LitCSVExample>();
            example.file1 = Asset(file1);
            example.file2 = Asset(file2);
            Host.Frame();
        }

        static TextAsset Asset(string path)
        {
            Console.WriteLine("file: " + path);
            return new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(path) };
        }
    }
}
