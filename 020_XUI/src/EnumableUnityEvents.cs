using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace XUI
{
    /// <summary>
    /// A serializable set of UnityEvents keyed by enum value, so that each key's event can be wired in
    /// the inspector. EnsureEntry gives the key's event and makes it when missing.
    /// </summary>
    [Serializable]
    public class EnumableUnityEvents<TEnum> where TEnum : Enum
    {
        [Serializable]
        public class Entry
        {
            public TEnum key;
            public UnityEvent unityEvent = new UnityEvent();
        }

        [SerializeField]
        private List<Entry> _entries = new List<Entry>();

        public UnityEvent EnsureEntry(TEnum key)
        {
            foreach (var entry in _entries)
            {
                if (EqualityComparer<TEnum>.Default.Equals(entry.key, key))
                {
                    return entry.unityEvent;
                }
            }
            var added = new Entry { key = key };
            _entries.Add(added);
            return added.unityEvent;
        }
    }
}
