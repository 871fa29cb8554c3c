// Engine stand-in: one finger on the screen, in screen pixels (y grows upward).
namespace UnityEngine {
public struct Touch {
  public TouchPhase phase { get; set; }

  public Vector2 position { get; set; }

  public Vector2 deltaPosition { get; set; }
}
}
