using UnityEngine;
using UnityEngine.Events;

namespace MS.NativeDialog
{
    /// <summary>
    /// What a dialog shows, and what each of its buttons does. A label left empty shows no button.
    /// </summary>
    public class DialogDisplayOptions
    {
        public string title;
        public string message;
        public string positiveLabel;
        public string negativeLabel;
        public string neutralLabel;
        public UnityAction onPositive;
        public UnityAction onNegative;
        public UnityAction onNeutral;
    }

    public static class NativeDialogManager
    {
        /// <summary>
        /// Shows the dialog. Where the phone's native dialog is not at hand, the dialog is drawn with
        /// Unity's IMGUI.
        /// </summary>
        public static void Display(DialogDisplayOptions options)
        {
            var dialog = new GameObject("NativeDialog").AddComponent<NativeDialog>();
            dialog.options = options;
        }
    }

    /// <summary>
    /// The IMGUI dialog: the title, the message and a button per label. Choosing a button closes the
    /// dialog and calls that button's action and no other.
    /// </summary>
    public class NativeDialog : MonoBehaviour
    {
        internal DialogDisplayOptions options;
        private bool _closed;

        private void OnGUI()
        {
            if (_closed)
            {
                return;
            }
            GUILayout.BeginArea(new Rect(Screen.width / 4f, Screen.height / 4f, Screen.width / 2f, Screen.height / 2f), GUIStyle.none);
            GUILayout.Label(options.title);
            GUILayout.Label(options.message);
            Choice(options.positiveLabel, options.onPositive);
            Choice(options.negativeLabel, options.onNegative);
            Choice(options.neutralLabel, options.onNeutral);
            GUILayout.EndArea();
        }

        /// <summary>
        /// Once a button has closed the dialog, the buttons after it are not drawn.
        /// </summary>
        private void Choice(string label, UnityAction action)
        {
            if (_closed || string.IsNullOrEmpty(label) || !GUILayout.Button(label))
            {
                return;
            }
            _closed = true;
            Destroy(gameObject);
            if (action != null)
            {
                action();
            }
        }
    }
}
