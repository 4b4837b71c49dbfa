/*
 * Draws an in-game IMGUI console on an 854x480 virtual canvas, between ULogUtil's
 * BeginGUIPixelPerfect and EndGUIPixelPerfect calls. Awake turns on log capture and keeps the
 * object across scene loads. While closed, it shows a Console button, tinted red after errors or
 * yellow after warnings, plus an optional FPS label. While open, it draws a background, a toolbar
 * with type tabs, Clear and close buttons, then the log list and the detail panel. Start wires the
 * parts together: tab toggles filter the list, picking a row fills and shows the detail panel, and
 * showing or hiding that panel resizes the list.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MS.ULog
{
    public partial class ULogRuntimeGUI : MonoBehaviour
    {
        /// <summary>
        /// Light grey text colour for plain Log rows in LogPanel.DrawItem.
        /// </summary>
        private static readonly Color ColorLog = new Color(0.78431374f, 0.78431374f, 0.78431374f);
        private static readonly Color ColorWarn = Color.yellow;
        private static readonly Color ColorError = Color.red;
        private const float ToolBarHeight = 30f;
        private const float LogDetailPanelHeight = 200f;
        /// <summary>
        /// Every rect in the console is laid out in this virtual size. LogPanel divides touch
        /// positions by the screen-to-canvas ratio to map them onto it.
        /// </summary>
        private static Vector2 _resolutionScreenSize = new Vector2(854, 480);
        /// <summary>
        /// Textures set in the inspector and shared by the list, tabs, detail panel and background.
        /// </summary>
        [Serializable]
        public class Styles
        {
            public Texture2D imageLine;
            public Texture2D backgroundSelected;
            public Texture2D iconInfo;
            public Texture2D iconWarn;
            public Texture2D iconError;
            public Texture2D imageClose;

            public Texture2D background;
        }

        [SerializeField] private Styles _style;
        [SerializeField] private GUISkin _guiSkin;
        /// <summary>
        /// Copied into ULogCache.keepErrorLog once in Awake, so later inspector changes don't reach
        /// the cache.
        /// </summary>
        [SerializeField] private bool _keepErrorInCache = true;
        [SerializeField] private bool _printFPS = false;
        [SerializeField] private bool _disableUIEventSystemWhenOpen = true;

        /// <summary>
        /// Screen size divided by the virtual size; a 1708x960 screen gives (2, 2).
        /// </summary>
        private Vector2 _screenFitScaleFactor;

        private LogPanel _logPanel;
        private LogTypeTabs _tabs;
        private LogDetailPanel _logDetailPanel;

        private bool _isConsoleOpen;

        public bool isConsoleOpen
        {
            get => _isConsoleOpen;
            set
            {
                // Acting only on a real change keeps a second open call from overwriting the
                // EventSystem remembered by the first.
                if (_isConsoleOpen != value)
                {
                    if (value && _disableUIEventSystemWhenOpen)
                    {
                        // Unless turned off in the inspector, the console disables the game's UI
                        // EventSystem while open, so touches on the list don't reach game UI. On
                        // close, only the instance it disabled itself is re-enabled.
                        var currentEventSystem = FindObjectOfType<EventSystem>();
                        if (currentEventSystem != null && currentEventSystem.enabled)
                        {
                            currentEventSystem.enabled = false;
                            _eventSystem = currentEventSystem;
                        }
                    }
                    else if (_eventSystem)
                    {
                        _eventSystem.enabled = true;
                        _eventSystem = null;
                    }
                }
                _isConsoleOpen = value;
            }
        }
        void Awake()
        {
            ULogCache.Enable = true;
            ULogCache.keepErrorLog = _keepErrorInCache;
            // Keeps the console, and with it the log subscription, alive across scene loads.
            DontDestroyOnLoad(gameObject);

            _screenFitScaleFactor = new Vector2(Screen.width / _resolutionScreenSize.x, Screen.height / _resolutionScreenSize.y);
        }

        void OnDestroy()
        {
            // Unsubscribes from Unity's log callback; the cached entries stay, since the cache is
            // static.
            ULogCache.Enable = false;
        }

        void Start()
        {
            // The list fills the canvas below the 30-px toolbar: y 30, 854 wide, 450 high.
            _logPanel = new LogPanel(new Rect(0, ToolBarHeight, _resolutionScreenSize.x, _resolutionScreenSize.y - ToolBarHeight), _style, _guiSkin);
            _tabs = new LogTypeTabs(_style, _guiSkin);

            // Syncs the list filter with the tabs' starting selection. The Error filter also
            // covers Assert and Exception entries.
            _logPanel.EnableLogType(UnityEngine.LogType.Log, _tabs.IsSelected(UnityEngine.LogType.Log));
            _logPanel.EnableLogType(UnityEngine.LogType.Error, _tabs.IsSelected(UnityEngine.LogType.Error));
            _logPanel.EnableLogType(UnityEngine.LogType.Warning, _tabs.IsSelected(UnityEngine.LogType.Warning));

            // Reads _logDetailPanel, which is assigned just below; rows are only picked during
            // Draw, after Start has finished.
            _logPanel.onLogSelect += (index) =>
            {
                _logDetailPanel.enable = true;
                _logDetailPanel.text = ULogCache.GetCondition(index) + "\n" + ULogCache.GetStackTraces(index);
            };
            _tabs.onStateUpdate += (type, value) =>
            {
                _logPanel.EnableLogType(type, value);
            };

            // The detail panel covers the bottom 200 px of the canvas, from y 280.
            _logDetailPanel = new LogDetailPanel(new Rect(0, _resolutionScreenSize.y - LogDetailPanelHeight, _resolutionScreenSize.x, LogDetailPanelHeight), _guiSkin, _style);
            // This runs before the resize handler is attached, so the list keeps its full 450-px
            // height at start.
            _logDetailPanel.enable = false;
            _logDetailPanel.onStateUpdate += (enable) =>
            {
                if (enable)
                {
                    // With the detail panel shown, the list shrinks to 480 - 30 - 200 = 250 px.
                    _logPanel.height = _resolutionScreenSize.y - ToolBarHeight - LogDetailPanelHeight;
                }
                else
                {
                    _logPanel.height = _resolutionScreenSize.y - ToolBarHeight;
                }
            };
        }

        private void DrawBackground()
        {
            GUI.DrawTexture(new Rect(0, 0, _resolutionScreenSize.x, _resolutionScreenSize.y), _style.background);
            // An empty Box draws the skin's box frame over the background texture.
            GUI.Box(new Rect(0, 0, _resolutionScreenSize.x, _resolutionScreenSize.y), GUIContent.none);
        }

        private const string NAME_OF_CONSOLE = "Console";

        private void DrawOpenConsoleButton()
        {
            // A 60x30 button in the bottom-right corner of the canvas, at (794, 450).
            var size = new Vector2(60f, ToolBarHeight);
            var position = new Rect(_resolutionScreenSize.x - size.x, _resolutionScreenSize.y - size.y, size.x, size.y);
            // The old colour is restored after the button so the tint doesn't spill into later GUI
            // calls.
            Color originalColor = GUI.color;
            if (ULogCache.hasError)
            {
                GUI.color = Color.red;
            }
            else if (ULogCache.hasWarning)
            {
                GUI.color = Color.yellow;
            }
            if (GUI.Button(position, NAME_OF_CONSOLE))
            {
                isConsoleOpen = true;
            }
            GUI.color = originalColor;
        }

        private void DrawCloseButton()
        {
            if (GUILayout.Button(_style.imageClose, GUIStyle.none, GUILayout.Width(ToolBarHeight), GUILayout.Height(ToolBarHeight)))
            {
                isConsoleOpen = false;
            }
        }

        private void DrawToolBar()
        {
            GUILayout.BeginArea(new Rect(0, 0, _resolutionScreenSize.x, ToolBarHeight), _guiSkin.box);
            GUILayout.BeginHorizontal();
            _tabs.Draw();
            GUILayout.Space(100f);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Clear"))
            {
                ULogCache.Clear();
                // ExitGUI ends this event's GUI code at once, so the list isn't drawn in the same
                // pass from a layout worked out before the cache was emptied.
                GUIUtility.ExitGUI();
            }
            DrawCloseButton();
            GUILayout.EndHorizontal();
            GUILayout.EndArea();
        }

        private void OnGUI()
        {
            ULogUtil.BeginGUIPixelPerfect();
            if (_isConsoleOpen)
            {
                DrawBackground();
                DrawToolBar();
                _logPanel.Draw();
                _logDetailPanel.Draw();
            }
            else
            {
                DrawOpenConsoleButton();
                // A 300-px area at the bottom of the canvas, starting at y 180; the flexible space
                // pushes the FPS label to its lower edge.
                GUILayout.BeginArea(new Rect(0, _resolutionScreenSize.y - ToolBarHeight * 10, _resolutionScreenSize.x, ToolBarHeight * 10));
                GUILayout.BeginVertical();
                GUILayout.FlexibleSpace();
                if (_printFPS)
                {
                    var fps = CalculateFPS();
                    GUILayout.Label("FPS:" + fps);
                }
                GUILayout.EndVertical();
                GUILayout.EndArea();
            }
            ULogUtil.EndGUIPixelPerfect();
        }

        /// <summary>
        /// Caps how many frames the running average spans.
        /// </summary>
        private int _avgFrameCount = 100;

        /// <summary>
        /// Inverts the average frame time and truncates: 0.016 s gives 62. Returns 0 before any
        /// frame has been sampled.
        /// </summary>
        private int CalculateFPS()
        {
            if (_avgFrameDuration == 0)
                return 0;
            return (int)(1 / _avgFrameDuration);
        }

        private float _avgFrameDuration = 0;
        private float _lastFpsTime;
        private int _frameCount;

        /// <summary>
        /// Keys A, W and E emit test log, warning and error messages in the editor and in
        /// development builds.
        /// </summary>
        void Update()
        {
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.A))
            {
                Debug.Log("Test:" + Time.time);
            }
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.W))
            {
                Debug.LogWarning("Test:" + Time.time);
            }
            if (Debug.isDebugBuild && Input.GetKeyDown(KeyCode.E))
            {
                Debug.LogError("Test:" + Time.time);
            }
            if (_printFPS)
            {
                var deltaTime = Time.realtimeSinceStartup - _lastFpsTime;
                _lastFpsTime = Time.realtimeSinceStartup;
                _frameCount++;
                if (_frameCount > _avgFrameCount)
                {
                    _frameCount = _avgFrameCount;
                }

                if (_frameCount == 1)
                {
                    _avgFrameDuration = deltaTime;
                }
                else
                {
                    // Running mean whose sample count is capped at 100, so each new frame then
                    // weighs 1/100. Example at count 2: avg 0.02, delta 0.01 gives 0.02 * 1/2 +
                    // 0.01/2 = 0.015.
                    _avgFrameDuration = (_avgFrameDuration * (_frameCount - 1) / _frameCount) + (deltaTime / _frameCount);
                }
            }
        }

        /// <summary>
        /// The EventSystem this console disabled when opening; null when it disabled none.
        /// </summary>
        private EventSystem _eventSystem;
    }
}
