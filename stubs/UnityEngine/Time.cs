// Engine stand-in: frame time, advanced by the engine loop (Host.Frame).
namespace UnityEngine {
public static class Time {
  public static float deltaTime { get; internal set; }

  public static float time { get; internal set; }
}
}
