using UnityEngine;

namespace XAds.Utils {
    public class AndroidNativeUtil {
        private static AndroidJavaObject _activity;
        private static AndroidJavaObject _rootView;

        public static AndroidJavaObject activity {
            get {
                if (_activity != null) {
                    return _activity;
                }

                using (AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                    _activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
                }

                return _activity;
            }
        }

        public static AndroidJavaObject rootView {
            get {
                if (_rootView != null) {
                    return _rootView;
                }

#if UNITY_ANDROID && !UNITY_EDITOR
                using (AndroidJavaObject window =  activity.Call<AndroidJavaObject>("getWindow")) {
                    using (AndroidJavaObject decorView = window.Call<AndroidJavaObject>("getDecorView")) {
                        _rootView =  decorView.Call<AndroidJavaObject>("getRootView");
                    }
                }
#endif
                return _rootView;
            }
        }
    }
}
