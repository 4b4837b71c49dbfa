// Stand-in for the Unity engine: UnityEngine.EventSystems. The EventSystem is a component that
// routes input to the UI; the stand-in routes none. Not Unity's code.
namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
    }
}
