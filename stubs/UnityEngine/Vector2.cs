// Engine stand-in: a 2D vector.
namespace UnityEngine {
public struct Vector2 {
  public float x;
  public float y;

  public Vector2(float x, float y) {
    this.x = x;
    this.y = y;
  }

  public static Vector2 zero {
    get { return new Vector2(0, 0); }
  }

  public float magnitude {
    get { return (float)System.Math.Sqrt(x * x + y * y); }
  }

  public static Vector2 MoveTowards(Vector2 current, Vector2 target, float maxDistanceDelta) {
    Vector2 difference = target - current;
    float distance = difference.magnitude;
    if (distance <= maxDistanceDelta || distance == 0f) {
      return target;
    }
    return current + difference / distance * maxDistanceDelta;
  }

  public static Vector2 Scale(Vector2 a, Vector2 b) {
    return new Vector2(a.x * b.x, a.y * b.y);
  }

  public static Vector2 operator +(Vector2 a, Vector2 b) {
    return new Vector2(a.x + b.x, a.y + b.y);
  }

  public static Vector2 operator -(Vector2 a, Vector2 b) {
    return new Vector2(a.x - b.x, a.y - b.y);
  }

  public static Vector2 operator *(Vector2 a, float d) {
    return new Vector2(a.x * d, a.y * d);
  }

  public static Vector2 operator /(Vector2 a, float d) {
    return new Vector2(a.x / d, a.y / d);
  }

  public static implicit operator Vector2(Vector3 v) {
    return new Vector2(v.x, v.y);
  }

  /// <summary>
  /// Explicit in this stub; Unity converts a Vector2 to a Vector3 implicitly.
  /// </summary>
  public static explicit operator Vector3(Vector2 v) {
    return new Vector3(v.x, v.y, 0);
  }
}
}
