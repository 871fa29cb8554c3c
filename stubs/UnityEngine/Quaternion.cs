// Engine stand-in: a rotation. Euler angles in degrees, applied about z, then x, then y.
using System;

namespace UnityEngine {
public struct Quaternion {
  /// <summary>
  /// Components are private in this stub; Unity's x, y, z and w are public fields.
  /// </summary>
  private float x;
  private float y;
  private float z;
  private float w;

  private Quaternion(float x, float y, float z, float w) {
    this.x = x;
    this.y = y;
    this.z = z;
    this.w = w;
  }

  public static Quaternion Euler(float x, float y, float z) {
    return Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);
  }

  public static Quaternion operator *(Quaternion a, Quaternion b) {
    return new Quaternion(
      a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
      a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
      a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
      a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
  }

  public static Vector3 operator *(Quaternion q, Vector3 v) {
    Quaternion result = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
    return new Vector3(result.x, result.y, result.z);
  }

  private static Quaternion Axis(float x, float y, float z, float degrees) {
    double half = degrees * Math.PI / 360.0;
    float sin = (float)Math.Sin(half);
    return new Quaternion(x * sin, y * sin, z * sin, (float)Math.Cos(half));
  }
}
}
