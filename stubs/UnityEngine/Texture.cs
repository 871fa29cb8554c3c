// Engine stand-in: a picture's size.
namespace UnityEngine {
public class Texture : Object {
  public virtual int width { get; protected set; }

  public virtual int height { get; protected set; }
}
}
