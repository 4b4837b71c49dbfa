/*
 * Draws three icon toggles, for Log, Warning and Error, all on at first, and keeps the set of
 * selected types. Each real change raises onStateUpdate with the type and its new state, and the
 * owning GUI forwards that to LogPanel.EnableLogType.
 */
using System.Collections.Generic;
using UnityEngine;

namespace MS.ULog
{
    public partial class ULogRuntimeGUI
    {
        public class LogTypeTabs
        {
            /// <summary>
            /// A plain delegate field rather than an event, so assigning it replaces any handlers
            /// already attached.
            /// </summary>
            public System.Action<LogType, bool> onStateUpdate;

            private LogType[] _types = new LogType[] { LogType.Log, LogType.Warning, LogType.Error };
            /// <summary>
            /// Keyed by the same three types as _types, so the lookup in Draw finds an icon for
            /// every tab.
            /// </summary>
            private Dictionary<LogType, Texture2D> _type2Icon;

            private HashSet<LogType> _selected = new HashSet<LogType>()
            {
                LogType.Log,
                LogType.Warning,
                LogType.Error
            };

            private GUISkin _skin;

            public LogTypeTabs(Styles images, GUISkin skin)
            {
                _type2Icon = new Dictionary<LogType, Texture2D>();
                _type2Icon.Add(LogType.Log, images.iconInfo);
                _type2Icon.Add(LogType.Warning, images.iconWarn);
                _type2Icon.Add(LogType.Error, images.iconError);

                _skin = skin;
            }

            public bool IsSelected(LogType type)
            {
                return _selected.Contains(type);
            }

            /// <summary>
            /// Raises onStateUpdate only when the selection actually changes; selecting a type that
            /// is already selected does nothing.
            /// </summary>
            public void Select(LogType type, bool select)
            {
                if (select && _selected.Contains(type) == false)
                {
                    _selected.Add(type);
                    onStateUpdate?.Invoke(type, select);
                    return;
                }

                if (select == false && _selected.Contains(type))
                {
                    _selected.Remove(type);
                    onStateUpdate?.Invoke(type, select);
                    return;
                }
            }

            public void Draw()
            {
                GUILayout.BeginHorizontal();
                foreach (var type in _types)
                {
                    // Resetting GUI.changed before each toggle makes the check afterwards reflect
                    // only that toggle.
                    GUI.changed = false;
                    var state = GUILayout.Toggle(IsSelected(type), _type2Icon[type], _skin.toggle, GUILayout.Width(ToolBarHeight), GUILayout.Height(ToolBarHeight));
                    if (GUI.changed)
                    {
                        Select(type, state);
                    }
                }
                GUILayout.EndHorizontal();
            }

        }
    }
}
