/*
 * Finds the MonoBehaviours on one GameObject that implement a given type and calls a supplied
 * function on each with one shared argument. Execute borrows a pooled list, fills it through
 * GetHandlers, runs the function on every entry and then returns the list to the pool.
 */
using UnityEngine;
using System.Collections.Generic;
using MS.CommonUtils;

namespace XUI
{
    public class EventDispatcher
    {
        public delegate void ExecuteFunction<T>(T handler, object param);

        /// <summary>
        /// Scratch buffer shared by every call so no list is allocated; its contents are replaced
        /// on each GetHandlers call.
        /// </summary>
        static List<MonoBehaviour> _temps = new List<MonoBehaviour>();
        public static void GetHandlers<T>(GameObject target, List<T> handlers)
        {
            _temps.Clear();
            handlers.Clear();

            target.GetComponents(_temps);
            foreach (var monoBehaviour in _temps)
            {
                if (monoBehaviour is T)
                {
                    T handler = (T)(object)monoBehaviour;
                    handlers.Add(handler);
                }
            }
        }

        public static void Execute<T>(GameObject target, object param, ExecuteFunction<T> executeFunc)
        {
            var handlers = ListPool<T>.Request();
            GetHandlers(target, handlers);
            foreach (var handler in handlers)
            {
                executeFunc(handler, param);
            }
            ListPool<T>.Release(handlers);
        }
    }
}
