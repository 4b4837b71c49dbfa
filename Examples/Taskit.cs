/*
 * Drives a TaskSystem through dependency and state scenarios and prints task statuses alongside
 * every event its event bus raises. The state trigger is added before the dependency trigger, and
 * a TaskCloseTree listens on the same system. Tasks 2 and 5 set up the same kind of requirement
 * but meet their conditions in opposite orders. Task 4 is tied to task 2 through the close tree.
 * The last block calls the system with a task never listened for and with a task already
 * completed.
 */
using System;
using MS.Taskit;

namespace Examples
{
    /// <summary>
    /// `taskit`: a TaskSystem with a state trigger and a dependency trigger, in that order, and a close
    /// tree; every Active, Complete and Closed event that comes through its event bus is printed.
    /// </summary>
    static class Taskit
    {
        public static void Run()
        {
            var system = new TaskSystem();
            var states = new TaskStateTrigger();
            var dependencies = new TaskDependencisTrigger(system);
            system.AddTrigger(states);
            system.AddTrigger(dependencies);
            var closeTree = new TaskCloseTree(system);
            closeTree.StartListen();
            foreach (TaskEventType type in Enum.GetValues(typeof(TaskEventType)))
            {
                // Each foreach iteration has its own `type` variable, so every handler prints the
                // event type it was registered for.
                system.eventbus.On(type, e => Console.WriteLine("  event {0}: task {1}", type, e.taskID));
            }

            Console.WriteLine("== Task 1, configured with nothing");
            system.Listen(1);
            system.CompleteTask(1);
            Console.WriteLine("IsTaskCompleted(1) = " + system.IsTaskCompleted(1));

            Console.WriteLine("== Task 2 depends on tasks 1 and 3 and requires the state \"login\"");
            states.ConfigRequireStates(2, new[] { "login" });
            dependencies.ConfigDependencies(2, new[] { 1, 3 });
            system.Listen(2);
            Console.WriteLine("task 2: " + system.GetTaskStatus(2));
            // Task 3 starts listening only now, after task 2 was already listening with 3 among
            // its dependencies.
            system.Listen(3);
            system.CompleteTask(3);
            Console.WriteLine("task 3 completed, task 2: " + system.GetTaskStatus(2));
            states.SetStateActive("login", true);
            Console.WriteLine("\"login\" active, task 2: " + system.GetTaskStatus(2));

            Console.WriteLine("== The other order: task 5 depends on task 6 and requires \"shop\"");
            states.ConfigRequireStates(5, new[] { "shop" });
            dependencies.ConfigDependencies(5, new[] { 6 });
            system.Listen(5);
            states.SetStateActive("shop", true);
            Console.WriteLine("\"shop\" active, task 5: " + system.GetTaskStatus(5));
            system.Listen(6);
            system.CompleteTask(6);
            Console.WriteLine("task 6 completed, task 5: " + system.GetTaskStatus(5));

            Console.WriteLine("== The close tree: task 4 waits for \"vip\" and closes when task 2 ends");
            states.ConfigRequireStates(4, new[] { "vip" });
            system.Listen(4);
            // AddCloseBy is called after task 4 starts listening, and task 2 completes right
            // after, while "vip" is still inactive.
            closeTree.AddCloseBy(4, 2);
            system.CompleteTask(2);
            Console.WriteLine("task 4: {0}, IsTaskCompleted(4) = {1}", system.GetTaskStatus(4), system.IsTaskCompleted(4));
            states.SetStateActive("vip", true);
            Console.WriteLine("\"vip\" active, task 4: " + system.GetTaskStatus(4));

            Console.WriteLine("== Harmless mistakes");
            system.CompleteTask(7);
            system.Listen(1);
            Console.WriteLine("task 7: {0}, task 1: {1}", system.GetTaskStatus(7), system.GetTaskStatus(1));
        }
    }
}
