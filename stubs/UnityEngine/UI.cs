// Stand-in for the Unity engine: UnityEngine.UI, the components of Unity's UI that the packages
// use. Nothing is drawn; a Button is pressed by invoking its onClick. Not Unity's code.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : UIBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    /// <summary>Base of the UI's graphics; nothing is drawn.</summary>
    public abstract class Graphic : UIBehaviour
    {
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public class Text : Graphic
    {
        public string text { get; set; }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    /// <summary>Routes the stand-in's (absent) pointer input to the graphics of its canvas.</summary>
    public class GraphicRaycaster : UIBehaviour
    {
    }
}
