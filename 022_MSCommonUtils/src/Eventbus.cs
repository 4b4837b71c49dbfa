using System.Collections.Generic;
using UnityEngine.Events;

namespace MS.CommonUtils
{
    /// <summary>
    /// Handlers by key. Emit calls the handlers that were registered when it began, in the order they
    /// were added, so a handler may add or remove handlers while it runs.
    /// </summary>
    public class Eventbus<TKey, TEvent>
    {
        private readonly Dictionary<TKey, List<UnityAction<TEvent>>> _handlers = new Dictionary<TKey, List<UnityAction<TEvent>>>();

        public void On(TKey key, UnityAction<TEvent> handler)
        {
            if (!_handlers.TryGetValue(key, out var list))
            {
                list = new List<UnityAction<TEvent>>();
                _handlers.Add(key, list);
            }
            list.Add(handler);
        }

        public void Off(TKey key, UnityAction<TEvent> handler)
        {
            if (_handlers.TryGetValue(key, out var list))
            {
                list.Remove(handler);
            }
        }

        public void Emit(TKey key, TEvent eventData)
        {
            if (!_handlers.TryGetValue(key, out var list))
            {
                return;
            }
            foreach (var handler in list.ToArray())
            {
                handler(eventData);
            }
        }
    }
}
