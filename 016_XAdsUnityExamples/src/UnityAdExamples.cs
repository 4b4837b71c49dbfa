/*
 * Hooks two UI buttons up to the reward-video ad mediation layer. Start activates the Unity
 * reward-video adapter, then attaches the button listeners. One button loads the "WatchAnswer"
 * placement and logs the outcome. The other shows that same placement and logs the completion
 * result.
 */
using UnityEngine;
using UnityEngine.UI;
using XAds.Mediation;
using static XAds.Mediation.RewardVideoAdapter;


namespace XAds.Unity.Examples
{
    public class UnityAdExamples : MonoBehaviour
    {

        public Button buttonLoadReward;
        public Button buttonShowReward;

        private void Start()
        {
            //广告平台统一初始化需要放到启动广告前进行
            XAdMediation.ActiveRewardVideoAdapter<UnityRewardVideoAdapter>();

            buttonLoadReward.onClick.AddListener(() =>
            {
                XAdMediation.LoadRewardVideo("WatchAnswer", (err) =>
                {
                    // A null or empty error string counts as a successful load; any other text is
                    // logged as an error.
                    if (string.IsNullOrEmpty(err))
                    {
                        Debug.Log("Load RewardAD Success");
                    }
                    else
                    {
                        Debug.LogError(err);
                    }
                });
            });


            // Uses the same placement name as the load button, so it shows the video loaded there.
            buttonShowReward.onClick.AddListener(() =>
            {
                //打开
                XAdMediation.ShowRewardVideo("WatchAnswer", new RewardVideoShowOption()
                {
                    onComplete = (result) =>
                    {
                        Debug.LogFormat("Show Reward Video Result {0}", result);
                    }
                });
            });
        }
    }
}
