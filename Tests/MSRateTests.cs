using System;
using System.Collections.Generic;
using System.Linq;
using MS.NativeDialog;
using MS.Rate;
using MS.Rate.Examples;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class MSRateTests : EngineTest
    {
        public MSRateTests()
        {
            RateUs.ClearPrefs();
        }

        static List<string> Drawn()
        {
            return Host.DrawnControls.Select(c => c.name).ToList();
        }

        [Fact]
        public void ThePromptShowsTheLocalizedDialogAndRecordsTheAnswer()
        {
            var example = new GameObject("RateUsExample").AddComponent<RateUsExample>();
            var prompt = example.promptButton = new GameObject("Prompt").AddComponent<Button>();
            var clear = example.clearPrefsButton = new GameObject("Clear").AddComponent<Button>();
            Host.Frame();

            prompt.onClick.Invoke();
            Host.Frame();
            Assert.Equal(new[] { "Rate Games", "Yes, rate it now", "No, thanks", "Remind me later" }, Drawn().Where(n => !n.StartsWith("If you like")));
            Assert.StartsWith("If you like Games,", Drawn()[1]);
            Host.Click("Remind me later");
            Host.Frame();
            Assert.Empty(Drawn());
            prompt.onClick.Invoke();
            Host.Frame();
            Assert.Empty(Drawn());
            Assert.InRange(RateUs.nextRemindTime, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));

            clear.onClick.Invoke();
            prompt.onClick.Invoke();
            Host.Frame();
            Host.Click("Yes, rate it now");
            Host.Frame();
            Assert.True(RateUs.isRated);

            clear.onClick.Invoke();
            prompt.onClick.Invoke();
            Host.Frame();
            Host.Click("No, thanks");
            Host.Frame();
            Assert.True(RateUs.isDeclined);
            prompt.onClick.Invoke();
            Host.Frame();
            Assert.Empty(Drawn());
        }

        [Fact]
        public void APromptIsDueUnlessDeclinedRatedOrBeforeTheRemindTime()
        {
            Assert.True(RateUs.isReadyForPrompt);
            RateUs.UpdateToNextRemindTime();
            Assert.False(RateUs.isReadyForPrompt);

            RateUs.ClearPrefs();
            PlayerPrefs.SetInt("rateus.decline", 1);
            Assert.False(RateUs.isReadyForPrompt);

            RateUs.ClearPrefs();
            PlayerPrefs.SetInt("rateus.rated", 1);
            Assert.False(RateUs.TryPrompt());
        }

        [Fact]
        public void AStoredRemindTimeIsReadBack()
        {
            var stored = new DateTime(2030, 5, 6, 7, 8, 9, DateTimeKind.Local);
            PlayerPrefs.SetString("rateus.remindtime", stored.ToBinary().ToString());

            Assert.Equal(stored, RateUs.nextRemindTime);
            Assert.False(RateUs.isReadyForPrompt);
        }

        [Fact]
        public void LocaleGivesTheKeyForAMissingKeyAndTheProductNameForPercentAt()
        {
            Assert.Equal("noSuchKey", Locale.Default["noSuchKey"]);
            Assert.Equal("Rate Games", Locale.Default["iRateMessageTitle"]);
        }

        [Fact]
        public void TheDialogCallsOnlyTheChosenAction()
        {
            var called = new List<string>();
            NativeDialogManager.Display(new DialogDisplayOptions
            {
                title = "T", message = "M", positiveLabel = "Yes", negativeLabel = "No", neutralLabel = "Later",
                onPositive = () => called.Add("Yes"), onNegative = () => called.Add("No"), onNeutral = () => called.Add("Later"),
            });
            Host.Frame();

            Host.Click("No");
            Host.RunFrames(2);

            Assert.Equal(new[] { "No" }, called);
            Assert.Empty(Drawn());
            Assert.Null(UnityEngine.Object.FindObjectOfType<NativeDialog>());
        }
    }
}
