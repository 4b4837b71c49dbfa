/*
 * Exercises ULog in three parts. First, loggers are fetched before and after ULogSystem.Initialize
 * loads a named config. Next, ULogCache is filled through Debug calls and saved to a file. Last,
 * the ULogRuntimeGUI console is driven by clicks and key presses. The EventSystem is created
 * before the GUI, so its enabled flag can be printed as the console opens and closes.
 */
using System;
using System.IO;
using System.Linq;
using MS.ULog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace Examples
{
    /// <summary>
    /// `ulog`: loggers configured by the example's YAML resource, the log cache that the console keeps,
    /// and the in-game console clicked through its controls.
    /// </summary>
    static class ULog
    {
        public static void Run()
        {
            Console.WriteLine("== Loggers by config");
            // This logger is fetched before Initialize, so it is made under whatever configuration
            // applies at that point.
            var early = ULogSystem.GetLogger("Game.Early");
            early.Log("GetLogger before Initialize: the packaged default lets this through");
            ULogSystem.Initialize("ULogExampleConfig");
            // Each logger writes at all three levels, so the printed enable flags can be compared
            // with what actually appears.
            foreach (var name in new[] { "Game.Player", "Vendor.Sdk", "Other.Thing" })
            {
                var logger = ULogSystem.GetLogger(name);
                Console.WriteLine("{0}: log {1}, warn {2}, error {3}", name, logger.isLogEnable, logger.isWarnEnable, logger.isErrorEnable);
                logger.Log("a log line");
                logger.Warn("a warning");
                logger.Error("an error");
            }

            Console.WriteLine("== The log cache");
            var es = new GameObject("EventSystem").AddComponent<EventSystem>();
            var gui = new GameObject("ULogRuntimeGUI").AddComponent<ULogRuntimeGUI>();
            // Clearing first lets PrintCache read the three Debug calls from index 0.
            ULogCache.Clear();
            Debug.Log("first");
            Debug.LogWarning("second");
            Debug.LogError("third");
            PrintCache(3);
            var console = Console.Out;
            // Console output is swapped for TextWriter.Null around the loop, so anything the 600
            // Debug.Log calls write to Console is discarded; the saved writer is restored right
            // after.
            Console.SetOut(TextWriter.Null);
            for (int i = 0; i < 600; i++)
            {
                Debug.Log("filler " + i);
            }
            Console.SetOut(console);
            Console.WriteLine("(600 filler logs, not printed) keepErrorLog = {0}", ULogCache.keepErrorLog);
            // The first three entries are printed again after 600 more logs, to show whether the
            // early warning and error are still there; keepErrorLog is printed just above for
            // comparison.
            PrintCache(3);
            var path = ULogCache.SaveToFile();
            Console.WriteLine("SaveToFile: " + path);
            // Take(6) limits the echo to the first six lines of the saved file.
            foreach (var line in File.ReadLines(path).Take(6))
            {
                Console.WriteLine("  | " + line);
            }

            Console.WriteLine("== The in-game console");
            // Each style texture is a 1x1 Texture2D named after its role, so the controls drawn
            // with it can be told apart by name.
            var style = new ULogRuntimeGUI.Styles
            {
                imageLine = Texture("line"), backgroundSelected = Texture("selected"), iconInfo = Texture("info"),
                iconWarn = Texture("warn"), iconError = Texture("error"), imageClose = Texture("close"), background = Texture("background"),
            };
            var skin = ScriptableObject.CreateInstance<GUISkin>();
            // The skin holds a single custom style, named "LogItem".
            skin.customStyles = new[] { new GUIStyle { name = "LogItem" } };
            Program.SetField(gui, "_style", style);
            Program.SetField(gui, "_guiSkin", skin);
            ULogCache.Clear();
            Step("closed", () => { });
            Step("after a warning", () => Debug.LogWarning("low memory"));
            Step("after an error", () => Debug.LogError("save failed"));
            Step("click Console", () => Host.Click("Console"));
            Console.WriteLine("  EventSystem enabled: " + es.enabled);
            Step("warning tab off", () => Host.Click("warn"));
            Step("click the row \"save failed\"", () => Host.Click("save failed"));
            // Index 1 is used for the detail panel's close button, while the toolbar's close
            // button is clicked with no index in a later step.
            Step("the detail panel's close button", () => Host.Click("close", 1));
            Step("keys A, W and E", () => { Host.PressKey(KeyCode.A); Host.PressKey(KeyCode.W); Host.PressKey(KeyCode.E); });
            Step("Clear", () => Host.Click("Clear"));
            Step("the toolbar's close button", () => Host.Click("close"));
            Console.WriteLine("  EventSystem enabled: " + es.enabled);
        }

        static Texture2D Texture(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        /// <summary>
        /// Reads entries 0 to count-1 through GetLogType and GetCondition; it prints
        /// ULogCache.Count but does not check count against it.
        /// </summary>
        static void PrintCache(int count)
        {
            Console.WriteLine("cache: {0} entries, first {1}:", ULogCache.Count, count);
            for (int i = 0; i < count; i++)
            {
                Console.WriteLine("  [{0}] {1}", ULogCache.GetLogType(i), ULogCache.GetCondition(i));
            }
        }

        /// <summary>Does the step, runs two frames (the click lands in the first), prints what is drawn.</summary>
        static void Step(string title, Action action)
        {
            Console.WriteLine("-- " + title);
            action();
            Host.RunFrames(2);
            var drawn = Host.DrawnControls;
            // DrawTexture controls are skipped. Each name has its newlines turned into " | " and
            // is cut to 70 characters, so a 100-character name prints as its first 70 characters
            // followed by "...".
            foreach (var control in drawn.Where(c => c.kind != "DrawTexture"))
            {
                var text = control.name.Replace("\n", " | ");
                Console.WriteLine("  {0} \"{1}\" {2}", control.kind, text.Length > 70 ? text.Substring(0, 70) + "..." : text, control.color);
            }
        }
    }
}
