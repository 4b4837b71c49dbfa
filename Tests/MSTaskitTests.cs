/*
 * Tests the task system. A task given to Listen asks each added trigger in turn and becomes Active
 * once all of them have activated it, then moves on to Complete and Closed. xUnit builds a new
 * instance per test, so every test gets a fresh system, state trigger and event list from the
 * fields. Record subscribes to the event bus so the order of Active, Complete and Closed events
 * can be compared.
 */
using System.Collections.Generic;
using MS.Taskit;
using Xunit;

namespace Tests
{
    public class MSTaskitTests : EngineTest
    {
        readonly TaskSystem system = new TaskSystem();
        readonly TaskStateTrigger states = new TaskStateTrigger();
        readonly List<string> events = new List<string>();

        /// <summary>A trigger that the test activates by hand.</summary>
        class ManualTrigger : ITrigger
        {
            public readonly List<TaskSystem.TriggerContext> asked = new List<TaskSystem.TriggerContext>();
            public string name { get; set; }
            public void OnBeginListen(TaskSystem.TriggerContext ctx) { asked.Add(ctx); }
        }

        void Record()
        {
            system.eventbus.On(TaskEventType.Active, e => events.Add("Active " + e.taskID));
            system.eventbus.On(TaskEventType.Complete, e => events.Add("Complete " + e.taskID));
            system.eventbus.On(TaskEventType.Closed, e => events.Add("Closed " + e.taskID));
        }

        [Fact]
        public void TasksActivateThroughTheirTriggersCompleteAndCloseInCascade()
        {
            var dependencies = new TaskDependencisTrigger(system);
            system.AddTrigger(states);
            system.AddTrigger(dependencies);
            var closeTree = new TaskCloseTree(system);
            closeTree.StartListen();
            Record();

            // Task 1 has no requirements, so it activates at once; completing it also closes it,
            // as the events show.
            system.Listen(1);
            system.CompleteTask(1);
            states.ConfigRequireStates(2, new[] { "login" });
            dependencies.ConfigDependencies(2, new[] { 1, 3 });
            // Task 2 needs the "login" state and tasks 1 and 3; task 1 is done already and task 3
            // is completed next, yet task 2 stays Listening until "login" turns on.
            system.Listen(2);
            system.Listen(3);
            system.CompleteTask(3);
            Assert.Equal(TaskStatus.Listening, system.GetTaskStatus(2));
            states.SetStateActive("login", true);
            states.ConfigRequireStates(4, new[] { "vip" });
            system.Listen(4);
            // AddCloseBy(4, 2) makes completing task 2 close task 4, which still waits on "vip";
            // so "Closed 4" comes before "Closed 2", and completing task 4 afterwards only logs an
            // error.
            closeTree.AddCloseBy(4, 2);
            system.CompleteTask(2);
            system.CompleteTask(4);
            // Listening on task 1 again after it has closed logs the only-idle error and changes
            // nothing.
            system.Listen(1);

            Assert.Equal(new[] { "Active 1", "Complete 1", "Closed 1", "Active 3", "Complete 3", "Closed 3", "Active 2", "Complete 2", "Closed 4", "Closed 2" }, events);
            Assert.True(system.IsTaskCompleted(1));
            Assert.False(system.IsTaskCompleted(4));
            Assert.Contains("Error: Only Active Task can be completed, taskID = 4,status = Closed", logs);
            Assert.Contains("Error: Only Idle task can be switched to listening", logs);
        }

        [Fact]
        public void TriggersAreAskedInTheOrderAddedEachAfterTheEarlierOnesAreActive()
        {
            var first = new ManualTrigger { name = "first" };
            var second = new ManualTrigger { name = "second" };
            system.AddTrigger(first);
            system.AddTrigger(second);
            Record();

            // Only the first trigger is asked at Listen; the second is asked once the first one's
            // context is activated, and no Active event fires until both have been.
            system.Listen(1);
            Assert.Single(first.asked);
            Assert.Empty(second.asked);

            first.asked[0].Active();
            Assert.Single(second.asked);
            Assert.Empty(events);

            second.asked[0].Active();
            Assert.Equal(new[] { "Active 1" }, events);
        }

        [Fact]
        public void ARequiredStateThatGoesOffBeforeItIsCheckedIsWaitedOnAgain()
        {
            system.AddTrigger(states);
            states.ConfigRequireStates(1, new[] { "a", "b" });
            states.SetStateActive("a", true);
            // "a" is on when the task starts listening. Turning "a" off and then "b" on leaves the
            // task Listening, because the trigger waits on "a" again; the task activates once "a"
            // is back.
            system.Listen(1);

            states.SetStateActive("a", false);
            states.SetStateActive("b", true);
            Assert.Equal(TaskStatus.Listening, system.GetTaskStatus(1));

            states.SetStateActive("a", true);
            Assert.Equal(TaskStatus.Active, system.GetTaskStatus(1));
        }

        [Fact]
        public void ADependencyClosedBeforeListenDoesNotHoldTheTask()
        {
            var dependencies = new TaskDependencisTrigger(system);
            system.AddTrigger(dependencies);
            dependencies.ConfigDependencies(2, new[] { 1 });
            // Task 1 is closed before task 2 starts listening, so the dependency counts as met and
            // task 2 activates at once.
            system.CloseTask(1);

            system.Listen(2);

            Assert.Equal(TaskStatus.Active, system.GetTaskStatus(2));
        }

        [Fact]
        public void ATaskClosedWhileWaitingNeverActivatesLater()
        {
            var dependencies = new TaskDependencisTrigger(system);
            system.AddTrigger(dependencies);
            system.AddTrigger(states);
            dependencies.ConfigDependencies(2, new[] { 1 });
            states.ConfigRequireStates(3, new[] { "ready" });
            Record();
            system.Listen(2);
            system.Listen(3);

            // The waiting tasks are closed first, so neither the later close of their dependency
            // nor the later state change activates them; only the three Closed events appear.
            system.CloseTask(2);
            system.CloseTask(3);
            system.CloseTask(1);
            states.SetStateActive("ready", true);

            Assert.Equal(new[] { "Closed 2", "Closed 3", "Closed 1" }, events);
            Assert.Equal(TaskStatus.Closed, system.GetTaskStatus(3));
        }
    }
}
