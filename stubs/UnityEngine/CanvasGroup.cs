// Engine stand-in: the opacity of a tree of UI objects, kept within 0..1.
namespace UnityEngine {
public class CanvasGroup : Component {
  private float _alpha = 1f;

  public float alpha {
    get { return _alpha; }
    set { _alpha = value < 0f ? 0f : value > 1f ? 1f : value; }
  }
}
}
