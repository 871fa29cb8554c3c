// Engine stand-in: a colour with float channels in 0..1.
namespace UnityEngine {
public struct Color {
  public float r;
  public float g;
  public float b;
  public float a;

  public Color(float r, float g, float b) : this(r, g, b, 1f) {
  }

  /// <summary>
  /// Internal in this stub, while Unity's four-channel constructor is public.
  /// </summary>
  internal Color(float r, float g, float b, float a) {
    this.r = r;
    this.g = g;
    this.b = b;
    this.a = a;
  }

  public static Color white {
    get { return new Color(1, 1, 1, 1); }
  }

  public static Color clear {
    get { return new Color(0, 0, 0, 0); }
  }

  public static Color operator +(Color a, Color b) {
    return new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a);
  }
}
}
