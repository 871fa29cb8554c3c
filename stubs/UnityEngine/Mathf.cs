// Engine stand-in: float maths.
using System;

namespace UnityEngine {
public static class Mathf {
  public const float PI = (float)Math.PI;
  public const float Rad2Deg = 360f / (PI * 2f);

  public static int Abs(int value) {
    return Math.Abs(value);
  }

  public static int CeilToInt(float f) {
    return (int)Math.Ceiling(f);
  }

  public static int FloorToInt(float f) {
    return (int)Math.Floor(f);
  }

  public static float Max(float a, float b) {
    return a > b ? a : b;
  }

  public static int Max(int a, int b) {
    return a > b ? a : b;
  }

  public static float Min(float a, float b) {
    return a < b ? a : b;
  }

  public static int Min(int a, int b) {
    return a < b ? a : b;
  }

  public static float Sqrt(float f) {
    return (float)Math.Sqrt(f);
  }

  public static float Pow(float f, float p) {
    return (float)Math.Pow(f, p);
  }

  public static float Atan(float f) {
    return (float)Math.Atan(f);
  }
}
}
