/*
 * Tracks which sorting callbacks belong to which Canvas and notifies them when that canvas's
 * sorting is marked changed. Two static maps are kept in step: each canvas maps to its set of
 * callbacks, and each callback maps back to its single canvas, so a callback is registered under
 * at most one canvas at a time. Register, Unregister and UnregisterCanvas maintain both maps, and
 * SetCanvasSortingDirty walks one canvas's set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CynoVik
{
    public interface ICanvasSortingCallback
    {
        void OnParentCanvasSortingChanged();
    }

    public class UISortingLayerManager
    {
        /// <summary>
        /// A canvas key is removed once its set becomes empty, so any key present here has at least
        /// one callback.
        /// </summary>
        private static Dictionary<Canvas, HashSet<ICanvasSortingCallback>> _dirtyMap = new Dictionary<Canvas, HashSet<ICanvasSortingCallback>>();
        private static Dictionary<ICanvasSortingCallback, Canvas> _callbackToCanvas = new Dictionary<ICanvasSortingCallback, Canvas>();

        public static void Register(Canvas canvas, ICanvasSortingCallback callback)
        {
            // Removing any earlier entry first keeps _callbackToCanvas.Add below from throwing on a
            // duplicate key.
            Unregister(callback);
            // Unity's null check also catches a destroyed canvas, which is then not stored.
            if (canvas == null)
            {
                return;
            }

            if(!_dirtyMap.ContainsKey(canvas))
            {
                _dirtyMap.Add(canvas, new HashSet<ICanvasSortingCallback>());
            }
            _dirtyMap[canvas].Add(callback);

            _callbackToCanvas.Add(callback, canvas);
        }

        public static void Unregister(ICanvasSortingCallback callback)
        {
            if(!_callbackToCanvas.ContainsKey(callback))
            {
                return;
            }

            var canvas = _callbackToCanvas[callback];

            _callbackToCanvas.Remove(callback);

            if(_dirtyMap.ContainsKey(canvas))
            {
                var callbacks = _dirtyMap[canvas];
                callbacks.Remove(callback);
                if(callbacks.Count == 0)
                {
                    _dirtyMap.Remove(canvas);
                }
            }
        }

        /// <summary>
        /// Drops a canvas and forgets every callback it held; those callbacks are not notified.
        /// </summary>
        public static void UnregisterCanvas(Canvas canvas)
        {
            if(!_dirtyMap.ContainsKey(canvas))
            {
                return;
            }

            var callbacks = _dirtyMap[canvas];
            foreach (var callback in callbacks)
            {
                _callbackToCanvas.Remove(callback);
            }

            _dirtyMap.Remove(canvas);
        }

        public static void SetCanvasSortingDirty(Canvas canvas)
        {
            // A canvas with no registered callbacks is ignored.
            if (!_dirtyMap.ContainsKey(canvas))
            {
                return;
            }

            // A copy is walked, so a callback may register or unregister during this loop.
            var callbacks = new List<ICanvasSortingCallback>(_dirtyMap[canvas]);
            foreach (var callback in callbacks)
            {
                callback.OnParentCanvasSortingChanged();
            }
        }
    }
}
