// Stand-in for the Unity engine: UnityEngine.EventSystems. UIBehaviour is the base of Unity's UI
// components, with its messages as virtual methods; the EventSystem is the component that routes
// input to the UI (the stand-in routes none). Not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnCanvasHierarchyChanged() { }
        protected virtual void OnTransformParentChanged() { }
    }

    /// <summary>As in Unity, the current EventSystem is the first enabled one; a disabled one is not current.</summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> enabledSystems = new List<EventSystem>();

        public static EventSystem current
        {
            get { return enabledSystems.Count > 0 ? enabledSystems[0] : null; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            enabledSystems.Add(this);
        }

        protected override void OnDisable()
        {
            enabledSystems.Remove(this);
            base.OnDisable();
        }
    }
}
