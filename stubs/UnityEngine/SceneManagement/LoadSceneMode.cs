// Engine stand-in: how a scene load treats the scenes already loaded.
namespace UnityEngine.SceneManagement {
public enum LoadSceneMode {
  Single,
  Additive
}
}
