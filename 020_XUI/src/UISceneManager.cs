/*
 * Keeps a static registry of UIScene instances by name, plus a list of enabled scenes ordered by
 * canvas draw order, and offers lookup by name and by index. Scenes add and remove themselves from
 * their own lifecycle callbacks: registration in Awake and OnDestroy, and the active list in
 * OnEnable and OnDisable. Ordering compares canvas render mode, camera depth and sorting order,
 * and the last active scene's root counts as the top scene.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using ILogger = MS.ULog.ULogSystem.Logger;

namespace XUI
{
    public class UISceneManager
    {
        /// <summary>
        /// One entry per scene name; a later scene with a taken name is refused.
        /// </summary>
        private static Dictionary<string, UIScene> _scenes = new Dictionary<string, UIScene>();
        /// <summary>
        /// Ordered from lowest to highest drawn, so the last entry draws on top.
        /// </summary>
        private static List<UIScene> _activeScenes = new List<UIScene>();

        /// <summary>
        /// Scenes whose OnDisable ran and whose OnEnable has not run since.
        /// </summary>
        private static HashSet<UIScene> _disabledScenes = new HashSet<UIScene>();

        /// <summary>
        /// Fetched from ULogSystem on every access rather than cached.
        /// </summary>
        private static ILogger logger
        {
            get
            {
                return MS.ULog.ULogSystem.GetLogger(typeof(UISceneManager));
            }
        }

        public static UIScene[] scenes
        {
            get
            {
                return _scenes.Values.ToArray();
            }
        }

        public static UIScene[] activeScenes
        {
            get
            {
                return _activeScenes.ToArray();
            }
        }

        public static void RegisterScene(UIScene scene)
        {
            logger.Log("RegisterScene:" + scene.name);
            // A duplicate is logged and ignored, so the first scene keeps the name.
            if(_scenes.ContainsKey(scene.name))
            {
                logger.Error("Duplicate Registe Scene:" + scene.name);
                return;
            }
            _scenes.Add(scene.name, scene);
        }

        public static void UnregisterScene(UIScene scene)
        {
            logger.Log("UnRegisterScene:" + scene.name);
            // Only the registered instance is removed, not a refused duplicate of the same name.
            if (GetScene(scene.name) == scene)
            {
                _scenes.Remove(scene.name);
            }
        }

        internal static void Enable(UIScene scene)
        {
            //从禁用列表移除
            _disabledScenes.Remove(scene);
            //插入到排序好的位置
            for (int i = 0; i < _activeScenes.Count; i++)
            {
                var otherScene = _activeScenes[i];
                // Inserts before the first scene that draws above it; scenes that compare equal go
                // after existing ones. Example: orders [1, 3] with a new 3 give [1, 3, new 3].
                if (CompareSceneOrder(scene, otherScene) < 0)
                {
                    _activeScenes.Insert(i, scene);
                    return;
                }
            }
            _activeScenes.Add(scene);
        }

        internal static void Disable(UIScene scene)
        {
            //从活跃列表移除
            _activeScenes.Remove(scene);
            _disabledScenes.Add(scene);
        }

        public static UIScene GetScene(string sceneName)
        {
            if (!_scenes.ContainsKey(sceneName))
                return null;
            return _scenes[sceneName];
        }

        /// <summary>
        /// Sorts the whole list with the same comparison; List.Sort is not stable, so equal scenes
        /// may change places.
        /// </summary>
        static void ResortScenes()
        {
            _activeScenes.Sort((UIScene x, UIScene y) => 
            {
                return CompareSceneOrder(x,y);
            });
        }

        public static int activeSceneCount
        {
            get
            {
                return _activeScenes.Count;
            }
        }

        public static UIScene GetActiveSceneByIndex(int index)
        {
            return _activeScenes[index];
        }

        public static UIScene top
        {
            get
            {
                if (_activeScenes.Count == 0)
                    return null;
                // Reports the root scene of the last active scene, so a nested scene on top yields
                // its outermost ancestor.
                return _activeScenes.Last().rootScene;
            }
        }

        /// <summary>
        /// Negative when s1 draws below s2: overlay canvases come after camera canvases, a camera
        /// canvas comes after one without a camera, a higher camera depth comes later, and on a
        /// shared camera or with no camera the higher sortingOrder comes later.
        /// </summary>
        public static int CompareSceneOrder(UIScene s1, UIScene s2)
        {
            var c1 = s1.canvas;
            var c2 = s2.canvas;
            // Scenes under the same canvas compare equal.
            if (c1 == c2)
                return 0;
            if (c1.renderMode == RenderMode.ScreenSpaceOverlay && c2.renderMode != RenderMode.ScreenSpaceOverlay)
                return 1;
            if (c2.renderMode == RenderMode.ScreenSpaceOverlay && c1.renderMode != RenderMode.ScreenSpaceOverlay)
                return -1;
            var c1Camera = c1.worldCamera;
            var c2Camera = c2.worldCamera;
            if (c1Camera != null && c2Camera == null )
                return 1;
            if (c1Camera == null && c2Camera !=null )
                return -1;
            // Without cameras, a higher sortingOrder draws later: orders 5 and 2 give 3, so s1
            // comes after s2.
            if (c1Camera == null && c2Camera == null)
                return c1.sortingOrder - c2.sortingOrder;
            //两个不是一个想机，比较深度
            else if (c1Camera != c2Camera)
            {
                // Different cameras are ordered by camera depth alone, ignoring sortingOrder.
                return c1Camera.depth.CompareTo(c2Camera.depth);
            }

            return c1.sortingOrder - c2.sortingOrder;
        }
    }
}
