/*
 * Walks up from a behaviour's parent transform and returns the first UIScene found on an ancestor,
 * or null; the behaviour's own GameObject is not checked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using XUI;

namespace XUI
{
    public static class XUIExtensions
    {
        public static UIScene GetScene(this MonoBehaviour behaviour)
        {
            for (var t = behaviour.transform.parent; t != null; t = t.parent)
            {
                var scene = t.GetComponent<UIScene>();
                if (scene != null)
                {
                    return scene;
                }
            }
            return null;
        }
    } 
}
