// Engine stand-in: a camera; nothing is rendered.
namespace UnityEngine {
public class Camera : Component {
  public float orthographicSize = 5f;

  /// <summary>The first active camera tagged "MainCamera".</summary>
  public static Camera main {
    get {
      GameObject go = Host.FindActive(o => o.tag == "MainCamera" && o.GetComponent<Camera>() != null);
      return go == null ? null : go.GetComponent<Camera>();
    }
  }
}
}
