// Engine stand-in: pixel layouts of a texture (4, 3 and 1 bytes a pixel).
namespace UnityEngine {
public enum TextureFormat {
  Alpha8 = 1,
  RGB24 = 3,
  RGBA32 = 4
}
}
