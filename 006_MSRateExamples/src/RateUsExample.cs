/*
 * Wires two buttons to RateUs after initializing it: one clears its saved prefs, the other logs
 * its state and tries a prompt.
 */
using UnityEngine;
using UnityEngine.UI;
namespace MS.Rate.Examples
{
  public class RateUsExample : MonoBehaviour
  {
    public Button promptButton;
    public Button clearPrefsButton;
    private void Start()
    {
      // Runs in Start, before any click, so both listeners act on an initialized RateUs.
      RateUs.Initialize(new RateUs.InitializeConfig() {itunesAppId = "YOUR_ITUNES_APP_ID"});

      clearPrefsButton.onClick.AddListener(() => { RateUs.ClearPrefs(); });
      promptButton.onClick.AddListener(() =>
      {
        // Logged before TryPrompt, showing the state it decides from.
        Debug.LogFormat("isDeclined = {0},isRated = {1}, nextRemindTime = {2}", RateUs.isDeclined, RateUs.isRated, RateUs.nextRemindTime);
        RateUs.TryPrompt();
      });
    }
  }
}
