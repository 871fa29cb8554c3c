// Engine stand-in: the base of the handlers that ExecuteEvents reaches.
namespace UnityEngine.EventSystems {
public interface IEventSystemHandler {
}
}
