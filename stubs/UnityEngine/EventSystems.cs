// Stand-in for the Unity engine: UnityEngine.EventSystems. UIBehaviour is the base of Unity's UI
// components, with its messages as virtual methods; the EventSystem is the component that routes
// input to the UI (the stand-in routes none). Not Unity's code.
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

    public class EventSystem : UIBehaviour
    {
    }
}
