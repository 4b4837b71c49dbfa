/*
 * Lazily loads a settings asset of type T from a Resources folder by T's simple class name and
 * caches it; with no such asset, an in-memory default instance is created instead.
 */
using UnityEngine;

namespace XAds.Mediation {
    public class BaseAdModuleSetting<T> : ScriptableObject where T : ScriptableObject {
        private static T _instance;

        public static T Instance {
            get {
                var typeName = typeof(T).Name;
                if (_instance == null) {
                    _instance = Resources.Load<T>(typeName);
                }
                if (_instance == null) {
                    _instance = CreateInstance<T>();
                }
                return _instance;
            }
        }
    }
}
