// Engine stand-in: told when a finger goes down on the object.
namespace UnityEngine.EventSystems {
public interface IPointerDownHandler : IEventSystemHandler {
  void OnPointerDown(PointerEventData eventData);
}
}
