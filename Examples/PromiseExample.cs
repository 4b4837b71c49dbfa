using System;
using System.Linq;
using MS.Task;
using UnityEngine;
using UnityEngine.StandIn;

namespace Examples
{
    /// <summary>Promise chains run over frames of 0.1 s until each settles; each result is printed with Time.time.</summary>
    static class PromiseExample
    {
        static void Print(string what, object value)
        {
            Console.WriteLine("  t={0:F1} {1}: {2}", Time.time, what, value);
        }

        static void Run(string title, Func<Promise> chain)
        {
            Console.WriteLine(title);
            var promise = chain();
            Host.RunUntil(() => promise.state != Promise.State.Pending, 1000, 0.1f);
            Console.WriteLine("  -> {0}", promise.state);
        }

        static Promise Delayed(float seconds, object value)
        {
            return Promise.WaitSeconds(seconds).Then(_ => value);
        }

        public static void Run()
        {
            Run("Then with a value", () => Promise.Resolve(20)
                .Then(v => (int)v + 1)
                .Then(v => { Print("result", v); return v; }));

            Run("Then returning a Promise (adopted)", () => Promise.Resolve("ping")
                .Then(v => Delayed(0.5f, v + " pong"))
                .Then(v => { Print("result", v); return v; }));

            Run("A throw in Then, caught by Catch", () => Promise.Resolve(null)
                .Then(v => new Promise(resolver => throw new InvalidOperationException("thrown in Then")))
                .Then(v => { Print("skipped", v); return v; })
                .Catch(err => { Print("Catch", ((Exception)err).Message); return null; }));

            Run("WaitSeconds(0.5) with progress", () => Promise.WaitSeconds(0.5f)
                .OnProgress(p => Print("progress", p))
                .Then(v => { Print("resolved", v ?? "null"); return v; }));

            Run("Race", () => Promise.Race(new Promise.PromiseTask[] { () => Delayed(0.6f, "slow"), () => Delayed(0.3f, "fast") })
                .Then(v => { Print("winner", v); return v; }));

            Run("Sequence of tasks with progress", () => Promise.Sequence(new Promise.PromiseTask[] { () => Delayed(0.2f, "first"), () => Delayed(0.2f, "second") })
                .OnProgress(p => Print("progress", p))
                .Then(v => { Print("last result", v); return v; }));

            var step = 0;
            Run("Sequence with a provider", () => Promise.Sequence(previous =>
                {
                    Print("provider gets", previous ?? "null");
                    return step < 3 ? Promise.Resolve("step " + step++) : null;
                })
                .Then(v => { Print("result", v); return v; }));

            Run("All, results in task order", () => Promise.All(new Promise.PromiseTask[] { () => Delayed(0.4f, "a"), () => Delayed(0.1f, "b"), () => Promise.Resolve("c") })
                .Then(v => { Print("results", string.Join(", ", (object[])v)); return v; }));

            Run("All with a rejected task", () => Promise.All(new Promise.PromiseTask[] { () => Delayed(0.3f, "a"), () => Promise.Reject("task b failed") })
                .Then(v => { Print("skipped", v); return v; })
                .Catch(err => { Print("Catch", err); return null; }));
        }
    }
}
