/*
 * Plays a configured clip through the pool's shared default source each time the sibling Button is
 * clicked.
 */
using UnityEngine;
using UnityEngine.UI;

namespace XAudios {

    /// <summary>
    /// 给button增加按钮音
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class ButtonSound : MonoBehaviour {
        [SerializeField]
        private AudioClip _asset;

        private void Start() {
            var button = GetComponent<Button>();
            button.onClick.AddListener(() => {
                if (_asset == null) {
                    Debug.Log("Missing AudioClip for ButtonSound", gameObject);
                    return;
                }
                // PlayOneShot lets rapid clicks overlap instead of cutting each other off.
                AudioSourcePool.defaultSource.PlayOneShot(_asset);
            });
        }
    }
}
