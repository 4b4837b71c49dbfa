/*
 * A closable, scrollable text box at a fixed rect that shows the picked log's message and stack
 * trace. Setting enable always raises onStateUpdate, even when the value is unchanged, and the
 * owning GUI resizes the list from it. Draw does nothing while the panel is disabled.
 */
using System;
using UnityEngine;

namespace MS.ULog
{
    public partial class ULogRuntimeGUI
    {
        public class LogDetailPanel
        {
            public event System.Action<bool> onStateUpdate;

            private Rect _position;
            private GUISkin _skin;
            private Styles _images;
            private bool _enable;
            private Vector2 _scrollPosition;

            public LogDetailPanel(Rect position, GUISkin skin, Styles images)
            {
                _position = position;
                _skin = skin;
                _images = images;
            }

            public bool enable
            {
                get => _enable;
                set
                {
                    _enable = value;
                    onStateUpdate?.Invoke(value);
                }
            }

            public string text { get; set; }

            private void DrawCloseButton()
            {
                // The rect is in scroll-view content coordinates, so the close button sits at the
                // panel's bottom-right, (824, 170) when 854x200, and scrolls with the text.
                if (GUI.Button(new Rect(_position.width - ToolBarHeight, _position.height - ToolBarHeight, ToolBarHeight, ToolBarHeight), _images.imageClose, GUIStyle.none))
                {
                    enable = false;
                }
            }

            public void Draw()
            {
                if (enable)
                {
                    GUILayout.BeginArea(_position, _skin.box);
                    _scrollPosition = GUILayout.BeginScrollView(_scrollPosition);
                    DrawCloseButton();
                    // No label is drawn before any row has been picked and text is still null.
                    if (text != null)
                    {
                        GUILayout.Label(text);
                    }
                    GUILayout.EndScrollView();
                    GUILayout.EndArea();
                }
            }
        }

    }
}
