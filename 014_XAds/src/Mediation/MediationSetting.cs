/*
 * Settings asset holding the logging switch; the static property reads and writes the shared
 * Instance, on by default.
 */
using UnityEngine;

namespace XAds.Mediation {
    public class MediationSetting : BaseAdModuleSetting<MediationSetting> {
        public static bool logEnable {
            get { return Instance._logEnable; }
            set { Instance._logEnable = value; }
        }

        [SerializeField]
        private bool _logEnable = true;
    }
}
