using UnityEngine;

namespace MS.UGUIExt
{
    /// <summary>
    /// Intercepts touches while the tutorial runs. TutorialView holds it in an inspector field and
    /// hands it out; nothing in the packages calls a member of it.
    /// </summary>
    public class TouchIntercept : MonoBehaviour
    {
    }
}
