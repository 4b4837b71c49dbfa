/*
 * Keeps one saved page stack per scene name in a static dictionary. Saving overwrites any existing
 * entry, and lookups of an unknown name return null rather than throwing.
 */
using System.Collections.Generic;

namespace XUI {
    class UISceneStatManager {

        private static Dictionary<string, UIScene.PageStack> _sceneStateCache
            = new Dictionary<string, UIScene.PageStack>();

        public static void ReplaceStateSave(string sceneName, UIScene.PageStack state) {
            if (_sceneStateCache.ContainsKey(sceneName)) {
                _sceneStateCache[sceneName] = state;
            }
            else {
                _sceneStateCache.Add(sceneName, state);
            }
        }

        public static bool HasStateSave(string sceneName) {
            return _sceneStateCache.ContainsKey(sceneName);
        }

        /// <summary>
        /// Returns the stack and forgets it, so a second call for the same name gets null.
        /// </summary>
        public static UIScene.PageStack RemoveStackSaved(string sceneName) {
            if (!HasStateSave(sceneName)) {
                return null;
            }
            UIScene.PageStack value = _sceneStateCache[sceneName];
            _sceneStateCache.Remove(sceneName);
            return value;
        }

        /// <summary>
        /// Drops the saved stacks of all scenes at once.
        /// </summary>
        public static void ClearStateSave() {
            _sceneStateCache.Clear();
        }

        public static UIScene.PageStack GetStateSave(string sceneName) {
            if (!HasStateSave(sceneName)) {
                return null;
            }
            return _sceneStateCache[sceneName];
        }

    }

}
