// Stand-in for the Unity engine: the immediate-mode GUI (GUI, GUILayout, styles, skins, Event).
// Nothing is drawn: each control is recorded with its kind, text or texture name and colour, and a
// control that the host clicked reports the click in the frame's MouseUp pass. GUILayout stacks
// controls one after another in its areas and groups. Not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>
        /// Width and height are ignored and no pixels are kept, unlike Unity, whose constructor
        /// creates a texture of that size.
        /// </summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public enum EventType
    {
        MouseUp = 1,
        Repaint = 7,
        Layout = 8,
    }

    public class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; internal set; }
    }

    public sealed class ExitGUIException : Exception
    {
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; } = Color.white;
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
        }

        /// <summary>
        /// Only the name and the normal text colour are copied, unlike Unity, which copies every
        /// setting of the style.
        /// </summary>
        public GUIStyle(GUIStyle other)
        {
            name = other.name;
            normal.textColor = other.normal.textColor;
        }

        public static GUIStyle none { get; } = new GUIStyle();
        public string name { get; set; } = "";
        public GUIStyleState normal { get; } = new GUIStyleState();
    }

    public class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle { name = "box" };
        public GUIStyle toggle { get; set; } = new GUIStyle { name = "toggle" };
        public GUIStyle[] customStyles { get; set; } = new GUIStyle[0];
    }

    public class GUIContent
    {
        public GUIContent(string text)
        {
            this.text = text;
        }

        public static GUIContent none { get; } = new GUIContent("");
        public string text { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal bool isWidth;
        internal float value;
    }

    public static class GUI
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static bool changed { get; set; }

        /// <summary>
        /// The position is never tested here: a host click reaches a control by its text or texture
        /// name and its order among controls of that name, while Unity tests the mouse against the
        /// rectangle.
        /// </summary>
        public static bool Button(Rect position, string text) { return Imgui.Control("Button", text, null); }
        public static bool Button(Rect position, Texture image, GUIStyle style) { return Imgui.Control("Button", Imgui.NameOf(image), style); }
        public static bool Button(Rect position, GUIContent content, GUIStyle style) { return Imgui.Control("Button", content.text, style); }
        public static void Box(Rect position, GUIContent content) { Imgui.Control("Box", content.text, null); }
        public static void DrawTexture(Rect position, Texture image) { Imgui.Control("DrawTexture", Imgui.NameOf(image), null); }
    }

    public static class GUILayout
    {
        /// <summary>
        /// Width options are ignored by the layout here, where only heights move the cursor, unlike
        /// Unity, which sizes controls by them.
        /// </summary>
        public static GUILayoutOption Width(float width) { return new GUILayoutOption { isWidth = true, value = width }; }
        public static GUILayoutOption Height(float height) { return new GUILayoutOption { value = height }; }

        public static bool Button(string text, params GUILayoutOption[] options)
        {
            Imgui.Next(options);
            return Imgui.Control("Button", text, null);
        }

        public static bool Button(Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            Imgui.Next(options);
            return Imgui.Control("Button", Imgui.NameOf(image), style);
        }

        /// <summary>A click flips the value and sets GUI.changed.</summary>
        public static bool Toggle(bool value, Texture image, GUIStyle style, params GUILayoutOption[] options)
        {
            Imgui.Next(options);
            if (Imgui.Control(value ? "Toggle(on)" : "Toggle(off)", Imgui.NameOf(image), style))
            {
                GUI.changed = true;
                return !value;
            }
            return value;
        }

        public static void Label(string text, params GUILayoutOption[] options)
        {
            Imgui.Next(options);
            Imgui.Control("Label", text, null);
        }

        public static void Space(float pixels) { Imgui.Advance(pixels); }
        /// <summary>
        /// Empty here, unlike Unity, where it takes up the spare room of its group.
        /// </summary>
        public static void FlexibleSpace() { }
        public static void BeginArea(Rect screenRect) { Imgui.Begin(screenRect.x, screenRect.y, screenRect.height); }
        /// <summary>
        /// The style is ignored here, while Unity draws it as the area's background.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { Imgui.Begin(screenRect.x, screenRect.y, screenRect.height); }
        public static void EndArea() { Imgui.End(); }
        /// <summary>
        /// Children stack downward here just as in a vertical group, unlike Unity, which places
        /// them side by side; the group then advances its parent by the sum of their heights rather
        /// than by the tallest.
        /// </summary>
        public static void BeginHorizontal() { Imgui.BeginGroup(); }
        public static void EndHorizontal() { Imgui.End(); }
        public static void BeginVertical() { Imgui.BeginGroup(); }
        public static void EndVertical() { Imgui.End(); }

        /// <summary>As in Unity, the position is kept within the content measured in the last pass.</summary>
        public static Vector2 BeginScrollView(Vector2 scrollPosition)
        {
            return Imgui.BeginScrollView(scrollPosition);
        }

        public static void EndScrollView() { Imgui.End(); }
    }

    public static class GUILayoutUtility
    {
        public static Rect GetRect(float width, float height)
        {
            return Imgui.Next(width, height);
        }
    }

    public static class GUIUtility
    {
        /// <summary>Ends the OnGUI call at once; the engine catches the exception, as Unity does.</summary>
        public static void ExitGUI()
        {
            throw new ExitGUIException();
        }
    }
}

namespace UnityEngine.StandIn
{
    /// <summary>A control drawn in the last frame's Repaint pass.</summary>
    public sealed class GuiControl
    {
        public string kind { get; internal set; }
        public string name { get; internal set; }
        public Color color { get; internal set; }
    }

    internal static class Imgui
    {
        class Group
        {
            public float x, y, height, cursor;
            public (MonoBehaviour, int)? scrollView;
        }

        static readonly Stack<Group> groups = new Stack<Group>();
        /// <summary>Content height of each scroll view, by script and order of the view in its OnGUI.</summary>
        internal static readonly Dictionary<(MonoBehaviour, int), float> scrollContent = new Dictionary<(MonoBehaviour, int), float>();
        static MonoBehaviour script;
        static int scrollViews;
        internal static List<GuiControl> drawn = new List<GuiControl>();
        internal static string clickName;
        internal static int clickWhich;
        static int clickSeen;
        internal static bool clicked;

        internal static string NameOf(Texture image)
        {
            return image == null ? "" : image.name;
        }

        /// <summary>Records the control in the Repaint pass; true for the control the host clicked.</summary>
        internal static bool Control(string kind, string name, GUIStyle style)
        {
            var type = Event.current.type;
            if (type == EventType.Repaint)
            {
                var text = style == null ? Color.white : style.normal.textColor;
                drawn.Add(new GuiControl { kind = kind, name = name, color = GUI.color * text });
            }
            if (type == EventType.MouseUp && !clicked && name == clickName && kind != "Label" && kind != "Box" && kind != "DrawTexture")
            {
                if (clickSeen++ == clickWhich)
                {
                    clicked = true;
                    return true;
                }
            }
            return false;
        }

        /// <summary>One OnGUI call: the layout starts again at the top left, with Unity's default colour and matrix.</summary>
        internal static void BeginCall()
        {
            groups.Clear();
            Begin(0, 0, Screen.height);
            scrollViews = 0;
            GUI.color = Color.white;
            GUI.matrix = Matrix4x4.identity;
        }

        /// <summary>The passes of one frame: Layout, MouseUp when the host clicked a control, then Repaint.</summary>
        internal static void RunPasses(List<MonoBehaviour> scripts)
        {
            Pass(scripts, EventType.Layout);
            if (clickName != null)
            {
                clickSeen = 0;
                clicked = false;
                Pass(scripts, EventType.MouseUp);
                var name = clickName;
                clickName = null;
                if (!clicked)
                {
                    throw new InvalidOperationException("No control \"" + name + "\" (" + clickWhich + ") was drawn to click");
                }
            }
            drawn = new List<GuiControl>();
            Pass(scripts, EventType.Repaint);
        }

        static void Pass(List<MonoBehaviour> scripts, EventType type)
        {
            Event.current = new Event { type = type };
            foreach (var b in scripts)
            {
                if (b.running)
                {
                    script = b;
                    BeginCall();
                    Engine.Send(b, "OnGUI");
                }
            }
        }

        internal static void Begin(float x, float y, float height)
        {
            groups.Push(new Group { x = x, y = y, height = height });
        }

        internal static void BeginGroup(float offsetY = 0)
        {
            var parent = groups.Peek();
            Begin(parent.x, parent.y + parent.cursor + offsetY, parent.height);
        }

        internal static Vector2 BeginScrollView(Vector2 position)
        {
            var key = (script, scrollViews++);
            scrollContent.TryGetValue(key, out var content);
            position.y = Math.Clamp(position.y, 0, Math.Max(0, content - groups.Peek().height));
            BeginGroup(-position.y);
            groups.Peek().scrollView = key;
            return position;
        }

        internal static void End()
        {
            var group = groups.Pop();
            if (group.scrollView.HasValue)
            {
                scrollContent[group.scrollView.Value] = group.cursor;
            }
            if (groups.Count > 0)
            {
                Advance(group.cursor);
            }
        }

        internal static void Advance(float size)
        {
            groups.Peek().cursor += size;
        }

        /// <summary>A layout control takes the height that its options give, 20 by default.</summary>
        internal static void Next(GUILayoutOption[] options)
        {
            float height = 20;
            foreach (var option in options)
            {
                if (!option.isWidth)
                {
                    height = option.value;
                }
            }
            Advance(height);
        }

        internal static Rect Next(float width, float height)
        {
            var group = groups.Peek();
            var rect = new Rect(group.x, group.y + group.cursor, width, height);
            group.cursor += height;
            return rect;
        }
    }
}
