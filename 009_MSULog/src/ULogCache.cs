/*
 * Keeps Unity log messages in memory in three parallel lists: type, message and stack trace.
 * Turning on Enable subscribes OnReceiveLog to Unity's threaded log callback. Each incoming
 * message is appended, and once the cache holds more than its cap, one older entry is evicted
 * first; with keepErrorLog set, that eviction skips the oldest error-type entries. Readers walk
 * entries with Count and the Get methods, ToPlainText flattens the cache while holding the lock,
 * and SaveToFile writes that text to a fixed file. The warning and error flags stay set until
 * Clear.
 */
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.IO;

namespace MS.ULog
{
    internal class ULogCache
    {
        /// <summary>
        /// The three lists are always added to and removed from at the same index together, so
        /// index i in each describes the same message.
        /// </summary>
        private static List<string> _conditions = new List<string>();
        private static List<string> _stackTraces = new List<string>();
        private static List<LogType> _logTypes = new List<LogType>();
        /// <summary>
        /// Logs come from any thread, so adding, evicting, clearing and the text copy hold this
        /// lock.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>
        /// Reads the type list's length, which equals the other two because all three change in
        /// step.
        /// </summary>
        public static int Count
        {
            get { return _logTypes.Count; }
        }

        public static string GetCondition(int index)
        {
            return _conditions[index];
        }

        public static string GetStackTraces(int index)
        {
            return _stackTraces[index];
        }

        public static LogType GetLogType(int index)
        {
            return _logTypes[index];
        }

        /// <summary>
        /// Becomes true on the first Warning and stays true until Clear; the runtime GUI tints its
        /// console button with it.
        /// </summary>
        private static bool _hasWarning = false;

        public static bool hasError
        {
            get { return _hasError; }
        }

        /// <summary>
        /// Becomes true on the first Error, Assert or Exception and stays true until Clear.
        /// </summary>
        private static bool _hasError = false;

        public static bool hasWarning
        {
            get { return _hasWarning; }
        }

        public static void Clear()
        {
            lock (_lock)
            {
                _logTypes.Clear();
                _conditions.Clear();
                _stackTraces.Clear();
                _hasError = false;
                _hasWarning = false;
                // The list is empty, so the error-skipping scan starts again from the front.
                _nextToBeRemoveLogIndex = 0;
            }
        }

        /// <summary>
        /// When true, eviction passes over the oldest Error, Assert and Exception entries and
        /// removes the oldest other entry instead.
        /// </summary>
        public static bool keepErrorLog { get; set; }
        /// <summary>
        /// OnReceiveLog evicts only while Count is above this before adding, so the cache settles
        /// at 501 entries: at 501 one entry is removed, then the new one brings it back to 501.
        /// </summary>
        private static int _maxCacheCount = 500;
        /// <summary>
        /// Every entry before this index is an error-type entry being kept, so the scan for the
        /// next victim resumes here instead of at 0.
        /// </summary>
        private static int _nextToBeRemoveLogIndex = 0;

        /// <summary>
        /// Picks the index to evict. Example with keepErrorLog on, saved index 0 and types [Error,
        /// Error, Log, Warning]: the scan stops at 2 and returns 2. After removal the list is
        /// [Error, Error, Warning], and the saved index 2 now points at the Warning that slid into
        /// place.
        /// </summary>
        private static int CalculateToBeRemoveLogIndex()
        {
            if (!keepErrorLog)
            {
                _nextToBeRemoveLogIndex = 0;
            }
            else
            {
                while (_nextToBeRemoveLogIndex < _logTypes.Count)
                {
                    var logType = _logTypes[_nextToBeRemoveLogIndex];
                    if (logType != LogType.Exception && logType != LogType.Assert && logType != LogType.Error)
                    {
                        break;
                    }
                    _nextToBeRemoveLogIndex++;
                }
            }

            if (_nextToBeRemoveLogIndex >= _logTypes.Count)
            {
                // Every entry is an error: index 0 is removed, which shifts the other errors down
                // by one, so the scan resumes at the entry added next.
                _nextToBeRemoveLogIndex = _logTypes.Count - 1;
                return 0; // default will remove 0 index log
            }

            return _nextToBeRemoveLogIndex;
        }

        private static bool _enable = false;

        public static bool Enable
        {
            get => _enable;
            set
            {
                // Returning on an unchanged value keeps the handler from being subscribed twice,
                // which would store every message twice.
                if (_enable == value)
                {
                    return;
                }
                _enable = value;
                if (value)
                {
                    // The threaded callback can run off the main thread, so it takes the lock.
                    Application.logMessageReceivedThreaded += OnReceiveLog;
                }
                else
                {
                    Application.logMessageReceivedThreaded -= OnReceiveLog;
                }
            }
        }
        static void OnReceiveLog(string condition, string stackTrace, LogType type)
        {
            lock (_lock)
            {
                // Eviction runs before the add, under the same lock, so the three lists never
                // differ in length.
                if (_logTypes.Count > _maxCacheCount)
                {
                    var removeIndex = CalculateToBeRemoveLogIndex();
                    _logTypes.RemoveAt(removeIndex);
                    _conditions.RemoveAt(removeIndex);
                    _stackTraces.RemoveAt(removeIndex);
                }

                _logTypes.Add(type);
                _conditions.Add(condition);
                _stackTraces.Add(stackTrace);
                if (type == LogType.Warning)
                {
                    _hasWarning = true;
                }
                // Error, Assert and Exception entries all turn the console button red.
                if (type == LogType.Error || type == LogType.Assert || type == LogType.Exception)
                {
                    _hasError = true;
                }
            }
        }

        /// <summary>
        /// Each entry becomes three lines, for example "[Warning]", then the message, then the
        /// stack trace. Holding the lock stops a log from another thread changing the lists
        /// mid-copy.
        /// </summary>
        public static string ToPlainText()
        {
            var builder = new StringBuilder();
            lock (_lock)
            {
                for (var i = 0; i < Count; ++i)
                {
                    var logType = GetLogType(i);
                    var condition = GetCondition(i);
                    var stackTraces = GetStackTraces(i);

                    builder.AppendLine($"[{logType.ToString()}]");
                    builder.AppendLine(condition);
                    builder.AppendLine(stackTraces);
                }
            }

            return builder.ToString();
        }

        public static string LogFilePath => Application.persistentDataPath + "/logs/unity_debug.log";

        /// <summary>
        /// Returns true only when a file existed at the path and was deleted.
        /// </summary>
        public static bool DeleteLogFileIfExists()
        {
            var logPath = LogFilePath;
            if (File.Exists(logPath))
            {
                File.Delete(logPath);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the text first, creates the logs folder if it is missing, overwrites any earlier
        /// file and returns the path written.
        /// </summary>
        public static string SaveToFile()
        {
            var text = ToPlainText();
            var logPath = LogFilePath;
            var dir = Path.GetDirectoryName(logPath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            File.WriteAllText(logPath, text);
            return logPath;
        }
    }
}
