using System.Collections.Generic;
using UnityEngine;

namespace MS.CommonUtils
{
    /// <summary>
    /// Keeps released items for reuse, last released first. It makes no item itself: a caller asks
    /// Count first and creates one when the pool is empty.
    /// </summary>
    public class ObjectPool<T>
    {
        private readonly Stack<T> _items = new Stack<T>();

        public int Count { get { return _items.Count; } }

        public T Request()
        {
            return _items.Pop();
        }

        public void Release(T item)
        {
            _items.Push(item);
        }
    }

    /// <summary>
    /// Shared pool of lists: a requested list is empty, a released one is cleared and kept.
    /// </summary>
    public static class ListPool<T>
    {
        private static readonly ObjectPool<List<T>> _pool = new ObjectPool<List<T>>();

        public static List<T> Request()
        {
            return _pool.Count == 0 ? new List<T>() : _pool.Request();
        }

        public static void Release(List<T> list)
        {
            list.Clear();
            _pool.Release(list);
        }
    }

    /// <summary>
    /// Pool of scene components. A released component's GameObject is deactivated and stays where it
    /// is in the hierarchy; a requested one is activated again. Callers make a new component when
    /// Count is 0.
    /// </summary>
    public class ComponentPool<T> where T : Component
    {
        private readonly ObjectPool<T> _pool = new ObjectPool<T>();

        /// <summary>The name labels the pool for its callers; the pool makes no holder object.</summary>
        public ComponentPool(string name)
        {
        }

        public int Count { get { return _pool.Count; } }

        public virtual T Request()
        {
            var component = _pool.Request();
            component.gameObject.SetActive(true);
            return component;
        }

        public void Release(T component)
        {
            component.gameObject.SetActive(false);
            _pool.Release(component);
        }
    }
}
