// Engine stand-in: the design resolution of a canvas.
namespace UnityEngine.UI {
public class CanvasScaler : Component {
  public Vector2 referenceResolution = new Vector2(800, 600);
}
}
