// Engine stand-in: sends an event to each component of an object that handles it.
namespace UnityEngine.EventSystems {
public static class ExecuteEvents {
  public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

  public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler {
    bool handled = false;
    foreach (Component component in target.components.ToArray()) {
      if (component is T && !component.destroyed) {
        functor((T)(object)component, eventData);
        handled = true;
      }
    }
    return handled;
  }
}
}
