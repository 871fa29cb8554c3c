// Engine stand-in: a rectangle from its lower corner and its size.
namespace UnityEngine {
public struct Rect {
  public float x;
  public float y;
  public float width;
  public float height;

  public Rect(Vector2 position, Vector2 size) {
    x = position.x;
    y = position.y;
    width = size.x;
    height = size.y;
  }

  public Vector2 size {
    get { return new Vector2(width, height); }
  }
}
}
