// Engine stand-in: a colour with byte channels.
namespace UnityEngine {
public struct Color32 {
  public byte r;
  public byte g;
  public byte b;
  public byte a;
}
}
