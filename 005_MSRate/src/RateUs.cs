/*
 * Decides when to show a rate-this-app dialog and keeps the user's answer across sessions in
 * PlayerPrefs. TryPrompt checks isReadyForPrompt, which combines two stored flags with a reminder
 * time, then calls Prompt. Prompt moves the reminder a day ahead and shows a three-button native
 * dialog whose callbacks set the rated or declined flag. The reminder time is cached in a static
 * field, which ClearPrefs resets along with the stored keys.
 */
using System;
using UnityEngine;
using MS.NativeDialog;

namespace MS.Rate
{
    public class RateUs
    {

        /// <summary>
        /// Declined and rated are stored as int 1, and the remind time as the string form of
        /// DateTime.ToBinary.
        /// </summary>
        private const string PREFS_KEY_DECLINE = "rateus.decline";
        private const string PREFS_KEY_REMIND_TIME = "rateus.remindtime";
        private const string PREFS_KEY_RATED = "rateus.rated";

        private static string _rateUrl;
        private static string _itunesAppId;

        /// <summary>
        /// Used whenever no rate URL has been set, on every platform but iOS, which takes the
        /// App Store template with itunesAppId.
        /// </summary>
        private static string _androidDefaultRateUrl = "market://details?id=" + Application.identifier;
        private static string _iosRateUrlTemplate = "http://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id={0}&pageNumber=0&sortOrdering=2&type=Purple+Software&mt=8";

        /// <summary>
        /// MinValue marks the cache as not yet loaded, and nextRemindTime reads PlayerPrefs only
        /// while it holds this value.
        /// </summary>
        private static DateTime _nextRemindTime = DateTime.MinValue;

        public class InitializeConfig
        {
            public string itunesAppId;
        }

        /// <summary>
        /// Only the App Store id is taken from the config, and it feeds the iOS rate URL template.
        /// </summary>
        public static void Initialize(InitializeConfig cfg)
        {
            _itunesAppId = cfg.itunesAppId;
        }

        public static string itunesAppId
        {
            get
            {
                return _itunesAppId;
            }
            set
            {
                _itunesAppId = value;
            }
        }

        public static string rateUrl
        {
            get
            {
                // Setting rateUrl to null or empty falls back to the App Store URL on iOS and to the
                // Android store URL elsewhere.
                if (!string.IsNullOrEmpty(_rateUrl))
                {
                    return _rateUrl;
                }
                else if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    return string.Format(_iosRateUrlTemplate, _itunesAppId);
                }
                else
                {
                    return _androidDefaultRateUrl;
                }
            }
            set
            {
                _rateUrl = value;
            }
        }

        /// <summary>
        /// Determin whether show the popup dialog.
        /// </summary>
        /// <returns>Whether show the popup dialog.</returns>
        public static bool TryPrompt()
        {
            if (isReadyForPrompt)
            {
                Prompt();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Clear PlayerPrefs record.
        /// </summary>
        public static void ClearPrefs()
        {
            PlayerPrefs.DeleteKey(PREFS_KEY_DECLINE);
            PlayerPrefs.DeleteKey(PREFS_KEY_RATED);
            PlayerPrefs.DeleteKey(PREFS_KEY_REMIND_TIME);
            // Resetting the cache makes the next read reload from PlayerPrefs, and with the key
            // deleted that read yields an hour ago, so isReadyForPrompt becomes true again.
            _nextRemindTime = DateTime.MinValue;
        }

        public static bool isReadyForPrompt
        {
            get
            {
                // For example, after Prompt runs at 10:00 this stays false until 10:00 the next
                // day, and a declined or rated flag keeps it false whatever the time.
                return !isDeclined && !isRated && DateTime.Now >= nextRemindTime;
            }
        }

        public static bool isDeclined
        {
            get
            {
                return PlayerPrefs.GetInt(PREFS_KEY_DECLINE, 0) == 1;
            }
        }

        public static bool isRated
        {
            get
            {
                return PlayerPrefs.GetInt(PREFS_KEY_RATED, 0) == 1;
            }
            private set
            {
                PlayerPrefs.SetInt(PREFS_KEY_RATED, value ? 1 : 0);
            }
        }

        public static DateTime nextRemindTime
        {
            get
            {
                if (_nextRemindTime == DateTime.MinValue)
                {
                    string remindTimeStr = PlayerPrefs.GetString(PREFS_KEY_REMIND_TIME, "");
                    // A missing or unparseable stored value counts as one hour in the past, so a
                    // fresh install is ready to prompt at once.
                    if (string.IsNullOrEmpty(remindTimeStr))
                    {
                        _nextRemindTime = DateTime.Now.AddHours(-1);
                    }
                    else
                    {
                        Int64 remindTime;
                        if (Int64.TryParse(remindTimeStr, out remindTime))
                        {
                            // FromBinary restores the value the setter wrote, including its
                            // DateTimeKind.
                            _nextRemindTime = DateTime.FromBinary(remindTime);
                        }
                        else
                        {
                            _nextRemindTime = DateTime.Now.AddHours(-1);
                        }
                    }
                }
                return _nextRemindTime;
            }
            private set
            {
                _nextRemindTime = value;
                // The getter only returns the field assigned just above, so the stored string
                // matches the cached value.
                Int64 remindTime = nextRemindTime.ToBinary();
                PlayerPrefs.SetString(PREFS_KEY_REMIND_TIME, remindTime.ToString());
            }
        }

        public static void UpdateToNextRemindTime()
        {
            nextRemindTime = DateTime.Now.AddDays(1);
        }

        public static void Prompt()
        {
            string title = Locale.Default["iRateMessageTitle"];
            string message = Locale.Default["iRateGameMessage"];
            string yesText = Locale.Default["iRateRateButton"];
            string noText = Locale.Default["iRateCancelButton"];
            string laterText = Locale.Default["iRateRemindButton"];

            UnityEngine.Events.UnityAction actionYes = () =>
            {
                string rateUrl = RateUs.rateUrl;
                // When no URL is available, the error is logged and the user is not marked as
                // rated, so the prompt can come back after the reminder time.
                if (string.IsNullOrEmpty(rateUrl))
                {
                    Debug.LogError("Missing Rate Url");
                    return;
                }

                Application.OpenURL(rateUrl);

                isRated = true;
            };

            UnityEngine.Events.UnityAction actionNo = () =>
            {
                // Declining sets a lasting flag that only ClearPrefs removes.
                PlayerPrefs.SetInt(PREFS_KEY_DECLINE, 1);
            };

            // Later needs no action of its own, because the reminder has already been moved a day
            // ahead before the dialog opens.
            UnityEngine.Events.UnityAction actionLater = () =>
            {
            };

            // This runs before Display, so the one-day delay applies whichever button is pressed.
            RateUs.UpdateToNextRemindTime();

            NativeDialogManager.Display(new DialogDisplayOptions
            {
                title = title,
                message = message,
                positiveLabel = yesText,
                negativeLabel = noText,
                neutralLabel = laterText,
                onPositive = actionYes,
                onNegative = actionNo,
                onNeutral = actionLater
            });
        }
    }
}
