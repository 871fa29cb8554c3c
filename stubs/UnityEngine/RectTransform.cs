// Engine stand-in: every transform is one. No layout engine: the rect is centred on the object
// and its size is sizeDelta; the offsets are plain stored values.
namespace UnityEngine {
public class RectTransform : Transform {
  public Vector2 sizeDelta;
  public Vector2 offsetMin;
  public Vector2 offsetMax;

  public Rect rect {
    get { return new Rect(new Vector2(-sizeDelta.x / 2f, -sizeDelta.y / 2f), sizeDelta); }
  }

  public Vector2 anchoredPosition {
    get { return new Vector2(localPosition.x, localPosition.y); }
  }
}
}
