using UnityEngine;

namespace MS.CommonUtils
{
    public static class GameObjectExtensions
    {
        /// <summary>Sets the layer on the object and on every object below it.</summary>
        public static void SetLayerRecursively(this GameObject gameObject, int layer)
        {
            gameObject.layer = layer;
            var transform = gameObject.transform;
            for (int i = 0; i < transform.childCount; i++)
            {
                transform.GetChild(i).gameObject.SetLayerRecursively(layer);
            }
        }
    }
}
