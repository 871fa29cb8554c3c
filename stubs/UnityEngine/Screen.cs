// Engine stand-in: the screen size that the host sets.
namespace UnityEngine {
public static class Screen {
  public static int width { get; internal set; }

  public static int height { get; internal set; }
}
}
