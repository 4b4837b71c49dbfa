/*
 * Wraps Unity's console logging. Log and LogFormat print only while MediationSetting.logEnable is
 * true, and LogFormat prefixes "[XAds]" to the format string; Warn and Error always print.
 */
using UnityEngine;

namespace XAds.Mediation {
    public static class LogUtil {
        /// <summary>
        /// Read on every call, so toggling the setting takes effect at once; the first read loads
        /// the settings asset.
        /// </summary>
        public static bool isLogEnable => MediationSetting.logEnable;

        public static void Log(string msg) {
            if (!isLogEnable) {
                return;
            }

            Debug.Log(msg);
        }

        public static void LogFormat(string msg, params object[] ps) {
            if (!isLogEnable) {
                return;
            }

            Debug.LogFormat("[XAds]" + msg, ps);
        }

        public static void Warn(string msg) {
            Debug.LogWarning(msg);
        }

        public static void Error(string msg) {
            Debug.LogError(msg);
        }
    }
}
