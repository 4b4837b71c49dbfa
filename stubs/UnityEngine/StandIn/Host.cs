// The host API of the engine stand-in: what the Unity player and editor do around the packages.
// Used by Examples and Tests, never by package code.
using System;
using UnityEngine.StandIn;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        public const float DefaultDelta = 1f / 60;

        /// <summary>Ends the play session and starts a new one: scripts get OnApplicationQuit, every
        /// object is destroyed, and time, PlayerPrefs and loaded resources start again.</summary>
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
            Engine.sceneObjects.Clear();
            Engine.behaviours.Clear();
            Coroutine.running.Clear();
            Time.time = 0;
            PlayerPrefs.values.Clear();
            Resources.loaded.Clear();
        }

        /// <summary>One frame: Start for new scripts, Update, coroutines, then the destructions asked for.</summary>
        public static void Frame(float delta = DefaultDelta)
        {
            Time.time += delta;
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
            Engine.FlushDestroy();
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
