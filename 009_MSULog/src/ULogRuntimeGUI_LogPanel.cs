/*
 * A scrolling list of the cached logs that draws only rows near the visible window, with blank
 * spacers standing in for the rest. On each Layout event, CalculateRenderConfigs walks every
 * cached entry that passes the type filter and records the first and last rows to draw plus the
 * spacer heights. The other events of the same frame reuse that result, so the layout stays
 * consistent. Touch or mouse drags inside the panel move the scroll offset, and changing a type
 * filter jumps to the end. Clicking a row stores it as selected and raises onLogSelect with its
 * cache index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MS.ULog
{
    public partial class ULogRuntimeGUI
    {
        public class LogPanel
        {
            public event Action<int/*index*/> onLogSelect;

            /// <summary>
            /// preHeight and postHeight are the spacer heights above and below the drawn rows; the
            /// two indices are an inclusive range of cache indices.
            /// </summary>
            struct RenderConfig
            {
                public float preHeight;
                public float postHeight;
                public int renderStartIndex;
                public int renderEndIndex;
            }

            /// <summary>
            /// Every row is assumed to be 20 px tall; the spacer maths depends on DrawItem
            /// reserving exactly this height.
            /// </summary>
            private const float ItemHeight = 20f;
            private const float DivideLineHeight = 6f;
            private Rect _position;
            private Vector2 _scrollPosition;
            /// <summary>
            /// Drag y from the previous draw, so the scroll moves by each frame's change rather
            /// than the whole drag.
            /// </summary>
            private float _oldDrag;
            private Styles _images;
            private GUITouch _guiTouch;

            /// <summary>
            /// ShouldDraw folds Assert and Exception into Error, so these three keys cover every
            /// LogType value.
            /// </summary>
            private Dictionary<LogType, bool> _isLogTypeEnable = new Dictionary<LogType, bool>()
            {
                {LogType.Log,true},
                {LogType.Warning,true},
                {LogType.Error,true}
            };

            private Vector2 _screenFitScaleFactor;
            private GUIStyle _logStyle;
            private int _selectLogIndex = -1;
            /// <summary>
            /// Set by EnableLogType; the next Layout pass scrolls to the end and clears it.
            /// </summary>
            private bool _locateToEnd;
            public LogPanel(Rect position, Styles images, GUISkin skin)
            {
                _guiTouch = new GUITouch();
                _images = images;
                _position = position;

                // Screen size divided by the virtual canvas size, e.g. (2, 2) on a 1708x960
                // screen; Draw divides press positions by it.
                _screenFitScaleFactor = new Vector2(Screen.width / ULogRuntimeGUI._resolutionScreenSize.x, Screen.height / _resolutionScreenSize.y);

                // The last custom style named LogItem is used; without one, logStyle falls back to
                // a copy of GUIStyle.none.
                foreach (var style in skin.customStyles)
                {
                    if (style.name == "LogItem")
                    {
                        _logStyle = style;
                    }
                }
            }

            public float height
            {
                get => _position.height;
                set => _position.height = value;
            }

            private GUIStyle logStyle
            {
                get {
                    if (_logStyle == null)
                    {
                        _logStyle = new GUIStyle(GUIStyle.none);
                    }
                    return _logStyle;
                }
            }

            public void EnableLogType(LogType type, bool value)
            {
                _isLogTypeEnable[type] = value;
                _locateToEnd = true;
            }

            /// <summary>
            /// Reserves a 20-px row and recolours the shared style's text for this entry: grey for
            /// Log, yellow for Warning, red for Error, Assert and Exception. It restores the colour
            /// afterwards because the same GUIStyle object draws every row.
            /// </summary>
            private void DrawItem(int index)
            {
                var content = new GUIContent(ULogCache.GetCondition(index));
                var guiStyle = logStyle;
                var rect = GUILayoutUtility.GetRect(_position.width, ItemHeight);
                var type = ULogCache.GetLogType(index);

                var normalColor = guiStyle.normal.textColor;
                var itemColor = Color.white;
                switch (type)
                {
                    case UnityEngine.LogType.Log:
                        {
                            itemColor = ColorLog;
                            break;
                        }
                    case UnityEngine.LogType.Warning:
                        {
                            itemColor = ColorWarn;
                            break;
                        }
                    case UnityEngine.LogType.Error: // error
                    case UnityEngine.LogType.Assert: // assert
                    case UnityEngine.LogType.Exception: // exception
                        {
                            itemColor = ColorError;
                            break;
                        }
                }
                guiStyle.normal.textColor = itemColor;

                // The selected background is drawn before the button so the text appears on top of
                // it.
                if (_selectLogIndex == index)
                {
                    GUI.DrawTexture(rect, _images.backgroundSelected);
                }

                if (GUI.Button(rect, content, guiStyle))
                {
                    _selectLogIndex = index;
                    onLogSelect?.Invoke(index);
                }

                guiStyle.normal.textColor = normalColor;
                // A 1-px separator along the row's bottom edge.
                GUI.DrawTexture(new Rect(rect.x, rect.yMax - 1, rect.width, 1), _images.imageLine);
            }

            private bool ShouldDraw(UnityEngine.LogType logType)
            {
                if (logType == UnityEngine.LogType.Exception || logType == UnityEngine.LogType.Assert)
                {
                    logType = UnityEngine.LogType.Error;
                }
                return _isLogTypeEnable[logType];
            }

            /// <summary>
            /// The start is the first filtered row whose top is at or below the scroll offset; the
            /// end is the first row whose top lies past the window's bottom. Example: 10 shown
            /// rows, scroll y 45, height 100. The start is the row at top 60, so preHeight is 60.
            /// The end is the row at 160, five rows are counted, and postHeight = 200 - 60 - 100 =
            /// 40. If nothing passes the filter, start and end are both 0.
            /// </summary>
            private RenderConfig CalculateRenderConfigs()
            {
                var minHeight = 0f;

                var startOffset = false;
                var endOffset = false;

                var renderStartIndex = 0;
                var renderEndIndex = -1;
                var startCount = 0;
                var preHeight = 0f;
                var lastRenderIndex = 0;
                var renderCount = 0;

                var scrollCount = ULogCache.Count;
                for (int i = 0; i < scrollCount; ++i)
                {
                    var type = ULogCache.GetLogType(i);
                    if (ShouldDraw(type) == false)
                        continue;

                    if (endOffset == false) // if end not offset
                    {
                        if (startOffset == false && minHeight >= _scrollPosition.y)
                        {
                            startOffset = true;
                            renderStartIndex = i; // try set render index which wait to draw
                            preHeight = ItemHeight * startCount;
                        }
                        if (startOffset == true && minHeight > _scrollPosition.y + _position.height)
                        {
                            startOffset = false;
                            endOffset = true;
                            renderEndIndex = i;
                        }
                    }

                    if (startOffset == true && endOffset == false)
                    {
                        renderCount++;
                    }

                    minHeight += ItemHeight;
                    startCount++;
                    lastRenderIndex = i;
                }

                if (endOffset == false)
                {
                    renderEndIndex = lastRenderIndex;
                }

                var postHeight = ((startCount * ItemHeight) - preHeight) - (renderCount * ItemHeight);
                return new RenderConfig()
                {
                    preHeight = preHeight,
                    postHeight = postHeight,
                    renderStartIndex = renderStartIndex,
                    renderEndIndex = renderEndIndex
                };
            }

            public void Draw()
            {
                GUILayout.BeginArea(_position);

                // Maps the press from screen pixels onto the canvas and flips y, because Input
                // counts up from the bottom while GUI counts down. Example: (400, 900) on 1708x960
                // becomes (200, 450), then y = 480 - 450 = 30.
                var guiPos = this._guiTouch.GetDownPos() / _screenFitScaleFactor;

                guiPos.y = _resolutionScreenSize.y - guiPos.y;
                // Drags move the list only when the press began inside the panel.
                if (_position.Contains(guiPos))
                {
                    var drag = this._guiTouch.GetDrag();
                    if (drag.y != 0)
                    {
                        _scrollPosition.y += (drag.y - _oldDrag);
                    }
                    _oldDrag = drag.y;
                }
                _scrollPosition = GUILayout.BeginScrollView(_scrollPosition);
                // Recomputing only on Layout makes Repaint and input events draw the same rows
                // GUILayout measured; recomputing between them would change the number of layout
                // calls mid-frame.
                if (Event.current.type == EventType.Layout)
                {
                    _renderConfig = CalculateRenderConfigs();
                    if (_locateToEnd)
                    {
                        // Jumps to the bottom by summing both spacers and the height spanned by
                        // the drawn index range.
                        _scrollPosition.y =
                        _renderConfig.preHeight +
                        _renderConfig.postHeight +
                        ItemHeight * (_renderConfig.renderEndIndex - _renderConfig.renderStartIndex);
                        _locateToEnd = false;
                    }

                }
                GUILayout.Space(_renderConfig.preHeight);
                for (int i = _renderConfig.renderStartIndex; i <= _renderConfig.renderEndIndex; ++i)
                {
                    // The cache can shrink between the Layout pass and later events, through Clear
                    // or eviction on another thread.
                    if (i < ULogCache.Count)
                    {
                        var type = ULogCache.GetLogType(i);
                        // The index range also holds filtered-out entries lying between start and
                        // end, so the filter is applied again here.
                        if (ShouldDraw(type) == false)
                        {
                            continue;
                        }
                        DrawItem(i);
                    }
                }
                GUILayout.Space(_renderConfig.postHeight);
                GUILayout.EndScrollView();

                GUILayout.EndArea();
            }

            /// <summary>
            /// Kept between events so non-Layout passes reuse the rows chosen during Layout.
            /// </summary>
            private RenderConfig _renderConfig;
        }

    }
}
