using UnityEngine;

namespace MS.UGUIExt
{
    /// <summary>
    /// Filters the touches that reach the tutorial mask. TutorialView holds it in an inspector field
    /// and hands it out; nothing in the packages calls a member of it.
    /// </summary>
    public class TouchFilter : MonoBehaviour
    {
    }
}
