// The host API of the engine stand-in: what the Unity player and editor do around the packages.
// Used by Examples and Tests, never by package code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        public const float DefaultDelta = 1f / 60;

        /// <summary>Ends the play session and starts a new one: scripts get OnApplicationQuit, every
        /// object is destroyed, and time, input, PlayerPrefs, loaded resources, the download cache, the
        /// master volume, the screen size, the platform and the layer names start again.</summary>
        public static void Reset()
        {
            foreach (var b in Engine.behaviours.ToArray())
            {
                if (b.awakened && !b.destroyed)
                {
                    Engine.Send(b, "OnApplicationQuit");
                }
            }
            foreach (var go in Engine.sceneObjects.ToArray())
            {
                if (go.transform.parent == null)
                {
                    Engine.DestroyNow(go);
                }
            }
            Engine.FlushDestroy();
            Engine.Restart();
            Coroutine.running.Clear();
            Caching.cache.Clear();
            AudioListener.volume = 1;
            Time.time = 0;
            Input.keysDown.Clear();
            pendingKeys.Clear();
            mouseHeld = Input.mouseHeld = Input.mouseDown = false;
            Imgui.clickName = null;
            Imgui.drawn.Clear();
            Imgui.scrollContent.Clear();
            SetScreenSize(854, 480);
            Application.platform = RuntimePlatform.LinuxPlayer;
            LayerMask.SetBuiltInNames();
            PlayerPrefs.values.Clear();
            Resources.loaded.Clear();
        }

        /// <summary>One frame: Start for new scripts, Update, coroutines, the OnGUI passes, then the
        /// destructions asked for. The keys and mouse given before it are this frame's input. The
        /// session's first frame first calls the [RuntimeInitializeOnLoadMethod] methods.</summary>
        public static void Frame(float delta = DefaultDelta)
        {
            Engine.StartIfNot();
            Engine.frame++;
            Time.time += delta;
            Input.keysDown.UnionWith(pendingKeys);
            pendingKeys.Clear();
            Input.mouseDown = mouseHeld && !Input.mouseHeld;
            Input.mouseHeld = mouseHeld;
            foreach (var b in Engine.behaviours.ToArray())
            {
                if (b.running && !b.started)
                {
                    b.started = true;
                    Engine.Send(b, "Start");
                }
            }
            foreach (var b in Engine.behaviours.ToArray())
            {
                if (b.running && b.started)
                {
                    Engine.Send(b, "Update");
                }
            }
            Coroutine.ResumeAll();
            try
            {
                Imgui.RunPasses(Engine.behaviours.Where(b => Engine.HasMessage(b, "OnGUI")).ToList());
            }
            finally
            {
                Engine.FlushDestroy();
                Input.keysDown.Clear();
            }
        }

        static readonly HashSet<KeyCode> pendingKeys = new HashSet<KeyCode>();
        static bool mouseHeld;

        /// <summary>The key goes down in the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            pendingKeys.Add(key);
        }

        /// <summary>From the next frame the mouse is at the position (pixels, origin bottom left), its
        /// left button held or not; GetMouseButtonDown is true in the frame the button goes down.</summary>
        public static void Mouse(Vector2 position, bool leftButtonHeld)
        {
            Input.mousePosition = position;
            mouseHeld = leftButtonHeld;
        }

        /// <summary>A new prefab asset: it is outside the scene and gets no message until it is
        /// instantiated. Objects parented under it become part of it; add their components after.</summary>
        public static GameObject NewPrefab(string name)
        {
            var prefab = new GameObject(name);
            Engine.MakeAsset(prefab);
            return prefab;
        }

        /// <summary>Names a user layer (8 to 31) of the project, as its tag manager would.</summary>
        public static void SetLayerName(int layer, string name)
        {
            LayerMask.names[layer] = name;
        }

        /// <summary>The platform the player runs on, as Application.platform reports it.</summary>
        public static void SetPlatform(RuntimePlatform platform)
        {
            Application.platform = platform;
        }

        public static void SetScreenSize(int width, int height)
        {
            Screen.width = width;
            Screen.height = height;
        }

        /// <summary>Clicks, in the next frame's OnGUI, the button or toggle showing this text or texture
        /// name; which picks one where several show it (0 for the first drawn). Frame throws when none
        /// was drawn.</summary>
        public static void Click(string textOrTextureName, int which = 0)
        {
            Imgui.clickName = textOrTextureName;
            Imgui.clickWhich = which;
        }

        /// <summary>The IMGUI controls drawn in the last frame, in drawing order.</summary>
        public static IReadOnlyList<GuiControl> DrawnControls
        {
            get { return Imgui.drawn; }
        }

        public static void RunFrames(int count, float delta = DefaultDelta)
        {
            for (int i = 0; i < count; i++)
            {
                Frame(delta);
            }
        }

        /// <summary>Runs frames until the condition holds; false when it still fails after maxFrames.</summary>
        public static bool RunUntil(Func<bool> condition, int maxFrames = 10000, float delta = DefaultDelta)
        {
            for (int i = 0; i < maxFrames && !condition(); i++)
            {
                Frame(delta);
            }
            return condition();
        }
    }
}
