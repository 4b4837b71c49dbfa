/*
 * Exercises the rate-us prompt through its example component and directly through RateUs and
 * Locale. Each test starts from cleared preferences, so stored rated, declined and remind-time
 * values do not leak between tests. The flow test answers the dialog by clicking and checks that
 * each answer is remembered and stops later prompts. Other tests check the language fallback, the
 * readiness rules and the iOS rate address.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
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
            // xUnit builds a new instance for each test, so this clearing runs before every test.
            RateUs.ClearPrefs();
        }

        /// <summary>
        /// Names of the controls drawn in the last frame, in draw order.
        /// </summary>
        static List<string> Drawn()
        {
            return Host.DrawnControls.Select(c => c.name).ToList();
        }

        /// <summary>The example with its two buttons, started.</summary>
        static RateUsExample StartExample()
        {
            var example = new GameObject("RateUsExample").AddComponent<RateUsExample>();
            example.promptButton = new GameObject("Prompt").AddComponent<Button>();
            example.clearPrefsButton = new GameObject("Clear").AddComponent<Button>();
            // One frame lets the example start before a test invokes its buttons.
            Host.Frame();
            return example;
        }

        [Fact]
        public void ThePromptShowsTheLocalizedDialogAndRecordsTheAnswer()
        {
            var example = StartExample();
            var prompt = example.promptButton;
            var clear = example.clearPrefsButton;

            prompt.onClick.Invoke();
            Host.Frame();
            // The long message line is filtered out here; the next assertion checks only its
            // start, at index 1.
            Assert.Equal(new[] { "Rate Games", "Yes, rate it now", "No, thanks", "Remind me later" }, Drawn().Where(n => !n.StartsWith("If you like")));
            Assert.StartsWith("If you like Games,", Drawn()[1]);
            Host.Click("Remind me later");
            Host.Frame();
            Assert.Empty(Drawn());
            prompt.onClick.Invoke();
            Host.Frame();
            // A second prompt draws nothing after "Remind me later", because the remind time has
            // moved about a day ahead, as the next assertion checks.
            Assert.Empty(Drawn());
            Assert.InRange(RateUs.nextRemindTime, DateTime.Now.AddHours(23), DateTime.Now.AddDays(1));

            // Clearing preferences makes the prompt due again, so each answer is tried from a
            // fresh state.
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
        public void TheDialogIsInThePlayersLanguageAndInEnglishWhereItHasNoFile()
        {
            var culture = CultureInfo.CurrentUICulture;
            // Locale keeps its default instance in a private static field; setting it to null
            // after each culture change makes the next lookup build it for the new culture, and
            // the finally block resets it so other tests get the usual one.
            var cached = typeof(Locale).GetField("_default", BindingFlags.Static | BindingFlags.NonPublic);
            try
            {
                CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
                cached.SetValue(null, null);
                StartExample().promptButton.onClick.Invoke();
                Host.Frame();
                // The remind button shows its raw key, because a lookup with no entry returns the
                // key itself.
                Assert.Equal(new[] { "Évaluer Games", "Si vous aimez Games, prendriez-vous un moment pour l'évaluer ? Merci !", "Oui, l'évaluer maintenant", "Non, merci", "iRateRemindButton" }, Drawn());

                CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
                cached.SetValue(null, null);
                // With no German file the lookup falls back to English.
                Assert.Equal("Yes, rate it now", Locale.Default["iRateRateButton"]);
            }
            finally
            {
                CultureInfo.CurrentUICulture = culture;
                cached.SetValue(null, null);
            }
        }

        [Fact]
        public void APromptIsDueUnlessDeclinedRatedOrBeforeTheRemindTime()
        {
            Assert.True(RateUs.isReadyForPrompt);
            // Moving the remind time ahead alone makes the prompt not due.
            RateUs.UpdateToNextRemindTime();
            Assert.False(RateUs.isReadyForPrompt);

            RateUs.ClearPrefs();
            // The flags are written under the raw preference keys that RateUs reads.
            PlayerPrefs.SetInt("rateus.decline", 1);
            Assert.False(RateUs.isReadyForPrompt);

            RateUs.ClearPrefs();
            PlayerPrefs.SetInt("rateus.rated", 1);
            // TryPrompt reports false once the rated flag is stored.
            Assert.False(RateUs.TryPrompt());
        }

        [Fact]
        public void OnIosTheRateUrlIsTheAppStorePageOfTheConfiguredId()
        {
            Host.SetPlatform(RuntimePlatform.IPhonePlayer);
            RateUs.Initialize(new RateUs.InitializeConfig { itunesAppId = "123456" });

            Assert.StartsWith("http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=123456&", RateUs.rateUrl);
        }

        [Fact]
        public void LocaleGivesTheKeyForAMissingKey()
        {
            Assert.Equal("noSuchKey", Locale.Default["noSuchKey"]);
        }
    }
}
