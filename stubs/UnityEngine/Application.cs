// Stand-in for the Unity engine: Application and Time, as a player of a project that keeps Unity's
// default settings would report them. Not Unity's code.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English,
        Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian,
        Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian,
        Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified,
        ChineseTraditional, Unknown,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        public static bool isPlaying { get { return true; } }
        /// <summary>A Linux player unless the host says otherwise.</summary>
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;

        /// <summary>The StreamingAssets folder of the player: in the program's output folder.</summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        /// <summary>Unity's defaults for a project named Games.</summary>
        public static string productName { get { return "Games"; } }
        public static string identifier { get { return "com.DefaultCompany.Games"; } }

        /// <summary>The language of the machine's culture; English where the culture names none, Unknown for
        /// a language that Unity does not name.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                var culture = CultureInfo.CurrentUICulture;
                while (!culture.IsNeutralCulture && !Equals(culture, CultureInfo.InvariantCulture))
                {
                    culture = culture.Parent;
                }
                if (Equals(culture, CultureInfo.InvariantCulture))
                {
                    return SystemLanguage.English;
                }
                return Enum.TryParse(culture.EnglishName.Split(' ')[0], out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>No browser or store is here: the URL is printed.</summary>
        public static void OpenURL(string url)
        {
            Console.WriteLine("Application.OpenURL: " + url);
        }

        /// <summary>Under the temporary folder, laid out as Unity lays it out under the user's config folder.</summary>
        public static string persistentDataPath
        {
            get { return Path.Combine(Path.GetTempPath(), "unity3d", "DefaultCompany", productName); }
        }
    }

    public static class Time
    {
        static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>Grows by each frame's delta, from 0 at the start of the run.</summary>
        public static float time { get; internal set; }
        public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
    }
}
