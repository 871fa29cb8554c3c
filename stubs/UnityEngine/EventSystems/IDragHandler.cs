// Engine stand-in: told when a finger that went down on the object moves.
namespace UnityEngine.EventSystems {
public interface IDragHandler : IEventSystemHandler {
  void OnDrag(PointerEventData eventData);
}
}
