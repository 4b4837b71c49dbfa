/*
 * Provides named loggers that write to the Unity console, each with its own log, warning and error
 * switches and an optional output template. GetLogger keeps one Logger per name in a shared static
 * map. On a cache miss it makes sure a config is loaded and copies the config's enable flags and
 * template into the new Logger. The config is YAML read from a Resources text asset. A separate
 * helper scales IMGUI drawing from an 854x480 reference resolution to the real screen, keeping
 * saved GUI matrices as a stack.
 */
using System;
using System.Collections.Generic;
using YamlDotNet.Serialization;

using UnityEngine;
using GlobExpressions;
using System.Text;

namespace MS.ULog
{
    public class ULogSystem
    {
        public class Logger
        {
            /// <summary>
            /// Substituted for %c in the template.
            /// </summary>
            string _typeName;

            /// <summary>
            /// Starts with every severity enabled; GetLogger then overwrites all three flags from
            /// the config.
            /// </summary>
            internal Logger(string type)
            {
                _typeName = type;
                isLogEnable = true;
                isWarnEnable = true;
                isErrorEnable = true;
            }

            public bool isLogEnable { get; set; }
            public bool isWarnEnable { get; set; }
            public bool isErrorEnable { get; set; }

            /// <summary>
            /// Template tokens are %c (logger name), %d (HH:mm:ss local time) and %m (message);
            /// null means the message is written unchanged.
            /// </summary>
            public string outputFormat { get; set; }

            static string TS_FORMAT = "HH:mm:ss";
            static string timestamp
            {
                get 
                {
                    return DateTime.Now.ToString(TS_FORMAT);
                }
            }

            /// <summary>
            /// Walks the template one character at a time. For example, "[%d] %c: %m" with name
            /// "Foo" and message "hi" gives "[12:03:45] Foo: hi". A % followed by any other
            /// character drops both characters, so "%%" prints nothing.
            /// </summary>
            string FormatMessage(object message)
            {
                if (outputFormat == null)
                {
                    return message.ToString();
                }

                int ptr = 0;
                var formatted = new StringBuilder();

                while (ptr < outputFormat.Length)
                {
                    if (outputFormat[ptr] == '%')
                    {
                        // A template ending in a lone % stops here, and that % is dropped.
                        ptr++;
                        if (ptr >= outputFormat.Length)
                            break;

                        char ch = outputFormat[ptr];
                        string str = null;
                        switch (ch)
                        {
                            case 'c':
                                str = _typeName;
                                break;
                            case 'd':
                                str = timestamp;
                                break;
                            case 'm':
                                str = message.ToString();
                                break;
                            default:
                                break;
                        }
                        if (str != null)
                            formatted.Append(str);
                    }
                    else
                    {
                        formatted.Append(outputFormat[ptr]);
                    }

                    // Advances past either the literal character or the token code just handled.
                    ptr++;
                }

                return formatted.ToString();
            }

            public void Log(object message)
            {
                if (!isLogEnable)
                {
                    return;
                }

                Debug.Log(FormatMessage(message));
            }

            /// <summary>
            /// Checks the flag before string.Format, so a disabled logger skips the formatting
            /// cost. The arguments are filled in first and the whole result is then placed at %m.
            /// </summary>
            public void LogFormat(string message, params object[] args)
            {
                if (!isLogEnable)
                {
                    return;
                }

                message = string.Format(message, args);
                Debug.Log(FormatMessage(message));
            }

            public void Warn(object message)
            {
                if (!isWarnEnable)
                {
                    return;
                }

                Debug.LogWarning(FormatMessage(message));
            }

            public void WarnFormat(string message, params object[] args)
            {
                if (!isWarnEnable)
                {
                    return;
                }

                message = string.Format(message, args);
                Debug.LogWarning(FormatMessage(message));
            }

            public void Error(object message)
            {
                if (!isErrorEnable)
                {
                    return;
                }

                Debug.LogError(FormatMessage(message));
            }

            public void ErrorFormat(string message, params object[] args)
            {
                if (!isErrorEnable)
                {
                    return;
                }

                message = string.Format(message, args);
                Debug.LogError(FormatMessage(message));
            }

        }

        internal class ClassPatterns
        {
            public int level { get; set; }
            public string[] patterns { get; set; }
        }


        /// <summary>
        /// Sets when one severity is enabled, as groups of glob patterns, each group carrying a
        /// level.
        /// </summary>
        internal class DebugLevelConfig
        {
            public List<ClassPatterns> classes { get; set; }
            public int debugLevel { get; set; }

            /// <summary>
            /// Only groups whose level is at least debugLevel are consulted, and the first matching
            /// glob enables the name. For example, with debugLevel 2, a level-1 group ["*"] and a
            /// level-3 group ["Game.*"], "Game.Player" is enabled and "UI.Menu" is not.
            /// </summary>
            public bool IsEnable(string className)
            {
                foreach (var c in classes)
                {
                    if (c.level >= debugLevel)
                    {
                        foreach (string p in c.patterns)
                        {
                            if (Glob.IsMatch(className, p, GlobOptions.None))
                            {
                                return true;
                            }
                        }
                    }

                }

                return false;
            }
        }

        /// <summary>
        /// Filled by YamlDotNet's default deserializer, which matches YAML keys to these property
        /// names. A missing log, warn or error section disables that severity for every logger.
        /// </summary>
        [System.Serializable]
        internal class Config
        {
            public string outputFormat { get; set; }
            public DebugLevelConfig log { get; set; }
            public DebugLevelConfig warn { get; set; }
            public DebugLevelConfig error { get; set; }

            public bool IsLogEnable(string className)
            {
                if (log == null) return false;
                return log.IsEnable(className);
            }
            public bool IsWarnEnable(string className)
            {
                if (warn == null) return false;
                return warn.IsEnable(className);
            }
            public bool IsErrorEnable(string className)
            {
                if (error == null) return false;
                return error.IsEnable(className);
            }
        }

        /// <summary>
        /// Stays null until some load succeeds. After that, EnsureLogConfig no longer reloads.
        /// </summary>
        static Config _config;
        static string _configFileName;
        /// <summary>
        /// Entries are never removed, so a logger's flags and template are fixed when the name is
        /// first requested.
        /// </summary>
        static Dictionary<string, Logger> _loggerMap;


        static ULogSystem()
        {
            _loggerMap = new Dictionary<string, ULogSystem.Logger>();
        }

        /// <summary>
        /// Keeps the name so EnsureLogConfig can retry it before falling back to the built-in
        /// resource names.
        /// </summary>
        public static void Initialize(string configFileName)
        {
            _configFileName = configFileName;
            ReloadConfig(configFileName);
        }

        /// <summary>
        /// The name is a Resources path without extension. Returns true only when the asset is
        /// found and parses. On success it replaces _config, but loggers already cached keep their
        /// old settings. On failure the previous _config is left as it was.
        /// </summary>
        public static bool ReloadConfig(string configFileName)
        {
            if(string.IsNullOrEmpty(configFileName))
                return false;
            
            var textAsset = Resources.Load<TextAsset>(configFileName);
            if (textAsset)
            {
                var yml = textAsset.text;

                try {
                    var deserializer = new DeserializerBuilder().Build();
                    _config = deserializer.Deserialize<Config>(yml);

                    Debug.Log("ULogSystem.LoadConfig = " + configFileName);
                    return true;
                }catch(Exception ex) {
                    Debug.LogException(ex);
                    return false;
                }
            }

            Debug.LogWarningFormat("Reload config failed : {0}", configFileName);
            return false;
        }

        /// <summary>
        /// Tries the fixed resource name first, then the default one, but only when nothing has
        /// been loaded yet.
        /// </summary>
        static void ReloadConfigDefault()
        {
            ReloadConfig("ULogSystemConfig");

            if(_config == null)
            {
                UnityEngine.Debug.LogWarning("No ULogSystemConfig found! Use Default Instead");
                ReloadConfig("ULogSystemConfigDefault");
            }
        }

        static void EnsureLogConfig()
        {
            if(_config != null)
                return;
            
            if(false == ReloadConfig(_configFileName))
            {
                ReloadConfigDefault();
            }
        }

        /// <summary>
        /// A cached name returns at once without touching the config. A new name loads the config
        /// if needed, then evaluates the three severities against the name.
        /// </summary>
        public static Logger GetLogger(string typeName)
        {
            if(_loggerMap.ContainsKey(typeName))
            {
                return _loggerMap[typeName];
            }
            EnsureLogConfig();

            var logger = new Logger(typeName);
            logger.isLogEnable = _config.IsLogEnable(typeName);
            logger.isWarnEnable = _config.IsWarnEnable(typeName);
            logger.isErrorEnable = _config.IsErrorEnable(typeName);
            logger.outputFormat = _config.outputFormat;
            _loggerMap.Add(typeName, logger);

            return logger;
        }

        public static Logger GetLogger(System.Type classType)
        {
            // Uses the namespace-qualified name, e.g. "MS.ULog.ULogSystem", so config patterns
            // must match full names.
            return GetLogger(classType.FullName);
        }
    }


    class ULogUtil
    {
        /// <summary>
        /// Reference resolution that GUI coordinates inside a Begin/End pair are written against.
        /// </summary>
        static Vector2 _resolutionScreenSize = new Vector2(854f, 480f);
        public static Vector2 resolutionScreenSize { get { return _resolutionScreenSize; } }

        static Vector2 _screenFitScaleFactor = new Vector2(0f, 0f);

        static List<Matrix4x4> _originalMatrixs = new List<Matrix4x4>();

        /// <summary>
        /// 需要按分辨率计算坐标的GUI绘制放在Begin和End中间
        /// </summary>
        public static void BeginGUIPixelPerfect()
        {
            // Per-axis scale from the reference size to the screen. For example, a 1708x960 screen
            // gives (2, 2).
            _screenFitScaleFactor = new Vector2(Screen.width / _resolutionScreenSize.x, Screen.height / _resolutionScreenSize.y);
            Matrix4x4 lastMatrix = GUI.matrix;

            // Pushes the current matrix so nested pairs restore correctly. Every Begin must be
            // followed by exactly one End.
            _originalMatrixs.Add(lastMatrix);

            // Replaces the matrix rather than multiplying onto it, so an outer transform is not
            // combined with the scaling.
            GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, new Vector3(_screenFitScaleFactor.x, _screenFitScaleFactor.y, 1));
        }

        public static void EndGUIPixelPerfect()
        {
            // Pops the most recently saved matrix, undoing the latest Begin.
            GUI.matrix = _originalMatrixs[_originalMatrixs.Count - 1];
            _originalMatrixs.RemoveAt(_originalMatrixs.Count - 1);
        }
    }
}
