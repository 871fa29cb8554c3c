// Engine stand-in: a picture for UI images.
namespace UnityEngine {
public class Sprite : Object {
  public Texture2D texture { get; internal set; }
}
}
