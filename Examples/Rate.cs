using System;
using System.Linq;
using MS.Rate;
using MS.Rate.Examples;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;

namespace Examples
{
    /// <summary>
    /// `rate`: RateUsExample with its prompt and clear-prefs Buttons; the example presses them and
    /// clicks the dialog's buttons.
    /// </summary>
    static class Rate
    {
        static Button prompt, clearPrefs;

        public static void Run()
        {
            var example = new GameObject("RateUsExample").AddComponent<RateUsExample>();
            example.promptButton = prompt = new GameObject("PromptButton").AddComponent<Button>();
            example.clearPrefsButton = clearPrefs = new GameObject("ClearPrefsButton").AddComponent<Button>();
            Host.Frame();

            Console.WriteLine("== First run: prompt, then remind me later");
            Prompt();
            Choose("Remind me later");
            Prompt();

            Console.WriteLine("== Clear prefs, prompt, rate");
            clearPrefs.onClick.Invoke();
            Prompt();
            Choose("Yes, rate it now");
            Console.WriteLine("isRated = " + RateUs.isRated);
            Prompt();

            Console.WriteLine("== Clear prefs, prompt, decline");
            clearPrefs.onClick.Invoke();
            Prompt();
            Choose("No, thanks");
            Console.WriteLine("isDeclined = " + RateUs.isDeclined);
            Prompt();
        }

        /// <summary>Presses the prompt button and prints the dialog drawn in the next frame, if any.</summary>
        static void Prompt()
        {
            Console.WriteLine("-- press prompt");
            prompt.onClick.Invoke();
            Host.Frame();
            var drawn = Host.DrawnControls;
            Console.WriteLine(drawn.Count == 0 ? "  no dialog" : string.Join("\n", drawn.Select(c => "  " + c.kind + " \"" + c.name + "\"")));
        }

        static void Choose(string label)
        {
            Console.WriteLine("-- click \"" + label + "\"");
            Host.Click(label);
            Host.Frame();
            Console.WriteLine(Host.DrawnControls.Count == 0 ? "  dialog closed" : "  dialog still shown");
        }
    }
}
