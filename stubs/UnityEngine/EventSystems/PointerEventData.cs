// Engine stand-in: a finger's event, at a screen position (y grows upward).
namespace UnityEngine.EventSystems {
public class PointerEventData : BaseEventData {
  public Vector2 position { get; set; }
}
}
