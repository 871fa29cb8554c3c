/*
 * Scene navigation callbacks. Deriving from IEventSystemHandler lets ExecuteEvents dispatch them.
 */
using UnityEngine.EventSystems;

public interface ICustomNavigation : IEventSystemHandler {
  void WillPopToThisScene();
  void DidPopToThisScene();
  void PushDidEnd();
}
