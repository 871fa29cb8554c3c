// Engine stand-in: the data that goes with an event.
namespace UnityEngine.EventSystems {
public class BaseEventData {
}
}
