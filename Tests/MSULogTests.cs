/*
 * Tests the logging package: ULogSystem loggers filtered by a loaded config that falls back to a
 * packaged default; ULogCache, which keeps at most 501 recent entries and can keep leading errors;
 * and the ULogRuntimeGUI console, which draws a coloured button, opens a list with type filters
 * and a detail view, and can disable the UI event system while open. Captured log lines start with
 * their type, so assertions compare strings such as "Warning: text". Console builds the GUI with
 * named icon textures so drawn buttons can be found by name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MS.ULog;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    public class MSULogTests : EngineTest
    {
        [Fact]
        public void LoggersFollowTheConfigAndFallBackToThePackagedDefault()
        {
            // Clearing the cached config makes the next logger load it again; with no
            // "ULogSystemConfig" found it warns twice and loads the default. Only the last four
            // lines are compared, since earlier tests may have logged.
            typeof(ULogSystem).GetField("_config", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            ULogSystem.GetLogger("Fallback.Early").Log("early");
            Assert.Equal(new[] { "Warning: Reload config failed : ULogSystemConfig", "Warning: No ULogSystemConfig found! Use Default Instead", "Log: ULogSystem.LoadConfig = ULogSystemConfigDefault", "Log: early" }, logs.Skip(logs.Count - 4));

            // Under the test config, Game.Hero logs with its class name as a prefix, Tool.Other
            // shows only warnings, and errors are off because the config has no error section.
            ULogSystem.Initialize("ULogTestConfig");
            logs.Clear();
            ULogSystem.GetLogger("Game.Hero").Log("moves");
            ULogSystem.GetLogger("Tool.Other").Log("hidden");
            ULogSystem.GetLogger("Tool.Other").Warn("shown");
            ULogSystem.GetLogger("Tool.Other").Error("off: no error section");

            Assert.Equal(new[] { "Log: Game.Hero|moves", "Warning: Tool.Other|shown" }, logs);
        }

        [Fact]
        public void TheConsoleCachesLogsInOrderAndSavesThemAsText()
        {
            new GameObject("Console").AddComponent<ULogRuntimeGUI>();
            // Creating the console is what lets these logs reach the cache here; other tests set
            // ULogCache.Enable directly.
            ULogCache.Clear();
            Debug.Log("one");
            Debug.LogWarning("two");
            Debug.LogError("three");

            Assert.Equal(new[] { "one", "two", "three" }, Enumerable.Range(0, ULogCache.Count).Select(ULogCache.GetCondition));
            Assert.Equal(LogType.Warning, ULogCache.GetLogType(1));
            // SaveToFile returns the path of the file it wrote.
            var text = File.ReadAllText(ULogCache.SaveToFile());
            // Each entry is saved as a "[Type]" line followed by its message; carriage returns are
            // removed so the check works with either line ending.
            Assert.StartsWith("[Log]\none\n", text.Replace("\r", ""));
            Assert.Contains("[Error]\nthree\n", text.Replace("\r", ""));
        }

        static ULogRuntimeGUI Console()
        {
            var gui = new GameObject("Console").AddComponent<ULogRuntimeGUI>();
            var style = new ULogRuntimeGUI.Styles { iconInfo = Texture("info"), iconWarn = Texture("warn"), iconError = Texture("error"), imageClose = Texture("close") };
            Set(gui, "_style", style);
            Set(gui, "_guiSkin", ScriptableObject.CreateInstance<GUISkin>());
            ULogCache.Clear();
            return gui;
        }

        static Texture2D Texture(string name)
        {
            return new Texture2D(1, 1) { name = name };
        }

        static List<string> Drawn(string kind)
        {
            // Only the first line of each label is kept, so a control is found by its name or
            // first text line.
            return Host.DrawnControls.Where(c => c.kind.StartsWith(kind)).Select(c => c.name.Split('\n')[0]).ToList();
        }

        [Fact]
        public void TheInGameConsoleOpensFiltersShowsDetailsClearsAndCloses()
        {
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            Console();
            Debug.LogWarning("careful");
            Host.Frame();
            // One warning turns the console button yellow.
            Assert.Equal(Color.yellow.ToString(), Host.DrawnControls.Single(c => c.name == "Console").color.ToString());
            Debug.LogError("broken");

            Host.Click("Console");
            Host.RunFrames(2);
            // Opening the console disables the EventSystem; the list shows Clear, the close icon
            // and then the entries, oldest first.
            Assert.False(eventSystem.enabled);
            Assert.Equal(new[] { "Clear", "close", "careful", "broken" }, Drawn("Button"));

            // Clicking the warn icon hides warnings, leaving only the error.
            Host.Click("warn");
            Host.RunFrames(2);
            Assert.Equal(new[] { "Clear", "close", "broken" }, Drawn("Button"));

            // Clicking an entry shows its text as a label; the second control named "close", at
            // index 1, closes that detail view.
            Host.Click("broken");
            Host.RunFrames(2);
            Assert.Equal(new[] { "broken" }, Drawn("Label"));
            Host.Click("close", 1);
            Host.RunFrames(2);
            Assert.Empty(Drawn("Label"));

            // With the console open, keys A, W and E each write one log, warning and error holding
            // "Test:" and the current time.
            Host.PressKey(KeyCode.A);
            Host.PressKey(KeyCode.W);
            Host.PressKey(KeyCode.E);
            logs.Clear();
            Host.Frame();
            var test = "Test:" + Time.time;
            Assert.Equal(new[] { "Log: " + test, "Warning: " + test, "Error: " + test }, logs);
            Host.Click("Clear");
            Host.RunFrames(2);
            Assert.Equal(0, ULogCache.Count);

            // Closing leaves only the console button and enables the EventSystem again.
            Host.Click("close");
            Host.Frame();
            Assert.Equal(new[] { "Console" }, Drawn("Button"));
            Assert.True(eventSystem.enabled);
        }

        [Fact]
        public void ClosingReEnablesOnlyTheEventSystemThatOpeningDisabled()
        {
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            var console = Console();
            // Opening and closing while the EventSystem is on leaves it on; if it was already off
            // before opening, closing leaves it off.
            console.isConsoleOpen = true;
            console.isConsoleOpen = false;
            Assert.True(eventSystem.enabled);

            eventSystem.enabled = false;
            console.isConsoleOpen = true;
            console.isConsoleOpen = false;

            Assert.False(eventSystem.enabled);
        }

        [Fact]
        public void TheConsoleLeavesTheEventSystemOnWhenToldNotToDisableIt()
        {
            var eventSystem = new GameObject("EventSystem").AddComponent<EventSystem>();
            // With _disableUIEventSystemWhenOpen false the console still opens but leaves the
            // EventSystem on.
            Set(Console(), "_disableUIEventSystemWhenOpen", false);

            Host.Click("Console");
            Host.Frame();

            Assert.Contains("close", Drawn("Button"));
            Assert.True(eventSystem.enabled);
        }

        [Fact]
        public void DraggingOnTheListScrollsIt()
        {
            Console();
            for (int i = 0; i < 40; i++)
            {
                Debug.Log("row " + i);
            }
            Host.Click("Console");
            Host.RunFrames(5);
            // The third button is the first visible row, and Substring(4) skips "row " to read its
            // number.
            var before = int.Parse(Drawn("Button")[2].Substring(4));

            // Dragging the pointer up with the button held scrolls the list so that the first
            // visible row is five rows earlier.
            Host.Mouse(new Vector2(400, 300), true);
            Host.Frame();
            Host.Mouse(new Vector2(400, 200), true);
            Host.RunFrames(2);

            Assert.Equal("row " + (before - 5), Drawn("Button")[2]);
        }

        [Fact]
        public void ClassesMatchPatternsOfGroupsAtOrAboveTheDebugLevel()
        {
            // debugLevel 2 enables only groups of level 2 or above, so the level 3 patterns apply
            // and the level 1 group never does; "Game.UI.*" matches by prefix, while "Net.Client"
            // must match in full.
            var config = new ULogSystem.DebugLevelConfig
            {
                debugLevel = 2,
                classes = new List<ULogSystem.ClassPatterns>
                {
                    new ULogSystem.ClassPatterns { level = 1, patterns = new[] { "Low.*" } },
                    new ULogSystem.ClassPatterns { level = 3, patterns = new[] { "Game.UI.*", "Net.Client" } },
                },
            };

            Assert.True(config.IsEnable("Game.UI.Page"));
            Assert.True(config.IsEnable("Net.Client"));
            Assert.False(config.IsEnable("Net.Server"));
            Assert.False(config.IsEnable("Low.Level"));
        }

        [Fact]
        public void TheOutputFormatDropsUnknownAndTrailingPercents()
        {
            var logger = ULogSystem.GetLogger("Format.Check");
            logger.isLogEnable = true;
            // %c becomes the class name, %m the message and %% a percent sign; the unknown %x and
            // the lone trailing % print nothing, and the "%d" inside the message stays as it is,
            // giving "<Format.Check> hi %d 100!".
            logger.outputFormat = "<%c>%x %m 100%%!%";

            logger.Log("hi %d");

            Assert.Equal("Log: <Format.Check> hi %d 100!", logs.Last());
        }

        [Fact]
        public void PastTheCapTheOldestEntryGoesUnlessKeepErrorLogSkipsLeadingErrors()
        {
            try
            {
                ULogCache.Enable = true;
                foreach (var keep in new[] { false, true })
                {
                    ULogCache.Clear();
                    // Each pass logs two errors and then 501 entries, 503 in all, so two must go:
                    // without keepErrorLog the two errors go, and with it log 0 and log 1 go
                    // instead. A logged exception is stored as "Exception: second" and counts as
                    // an error.
                    ULogCache.keepErrorLog = keep;
                    Debug.LogError("first error");
                    Debug.LogException(new System.Exception("second"));
                    for (int i = 0; i < 501; i++)
                    {
                        Debug.Log("log " + i);
                    }

                    Assert.Equal(501, ULogCache.Count);
                    var first = Enumerable.Range(0, 3).Select(ULogCache.GetCondition).ToArray();
                    Assert.Equal(keep ? new[] { "first error", "Exception: second", "log 2" } : new[] { "log 0", "log 1", "log 2" }, first);
                }
            }
            finally
            {
                ULogCache.Enable = false;
            }
        }

        [Fact]
        public void LogsFromManyThreadsAreCachedWhole()
        {
            try
            {
                ULogCache.Enable = true;
                // What the engine does with logs from worker threads: it raises the threaded event on them.
                var raise = (Application.LogCallback)typeof(Application).GetField("logMessageReceivedThreaded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                ULogCache.Clear();
                Parallel.For(0, 4, thread =>
                {
                    for (int i = 0; i < 100000; i++)
                    {
                        raise(i % 2 == 0 ? "log" : "warning", "", i % 2 == 0 ? LogType.Log : LogType.Warning);
                    }
                });

                // The cache stays at its 501 cap, and every entry's type matches its text, so no
                // entry mixes parts of two writes.
                Assert.Equal(501, ULogCache.Count);
                Assert.All(Enumerable.Range(0, ULogCache.Count), i => Assert.Equal(ULogCache.GetLogType(i) == LogType.Log ? "log" : "warning", ULogCache.GetCondition(i)));
            }
            finally
            {
                ULogCache.Enable = false;
            }
        }

        [Fact]
        public void PastTheCapTheConsoleKeepsEveryErrorOnlyWhenItsInspectorFieldSaysSo()
        {
            foreach (var keep in new[] { true, false })
            {
                var go = new GameObject("Console");
                go.SetActive(false);
                // The console is inactive while _keepErrorInCache is set, so it starts with that
                // value. Without keeping, the oldest entry goes each time, leaving err 10 to err
                // 500 and all ten info lines; with keeping, the first overflow still drops err 0
                // because every entry is an error, and each later info line replaces the one
                // before, leaving err 1 to err 500 and info 9.
                Set(go.AddComponent<ULogRuntimeGUI>(), "_keepErrorInCache", keep);
                go.SetActive(true);
                ULogCache.Clear();
                for (int i = 0; i <= 500; i++)
                {
                    Debug.LogError("err " + i);
                }
                for (int i = 0; i < 10; i++)
                {
                    Debug.Log("info " + i);
                }

                var cached = Enumerable.Range(0, ULogCache.Count).Select(ULogCache.GetCondition).ToList();
                Assert.Equal(keep ? "err 1" : "err 10", cached[0]);
                Assert.Equal(keep ? new[] { "err 500", "info 9" } : new[] { "info 8", "info 9" }, cached.Skip(499));
            }
        }

        [Fact]
        public void AnExceptionCountsAsAnErrorForTheButtonColourAndTheErrorTab()
        {
            Console();
            // A logged exception turns the button red and is listed as "Exception: thrown";
            // clicking the error icon hides it along with the errors, while the plain log stays.
            Debug.LogException(new System.Exception("thrown"));
            Debug.Log("plain");
            Host.Frame();
            Assert.Equal(Color.red.ToString(), Host.DrawnControls.Single(c => c.name == "Console").color.ToString());
            Host.Click("Console");
            Host.RunFrames(2);
            Assert.Contains("Exception: thrown", Drawn("Button"));

            Host.Click("error");
            Host.RunFrames(2);

            Assert.DoesNotContain("Exception: thrown", Drawn("Button"));
            Assert.Contains("plain", Drawn("Button"));
        }
    }
}
