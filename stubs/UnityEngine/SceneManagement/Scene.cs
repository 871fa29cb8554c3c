// Engine stand-in: a handle on a scene. isLoaded follows the scene as it loads and unloads.
namespace UnityEngine.SceneManagement {
public struct Scene {
  private readonly SceneRecord _record;

  internal Scene(SceneRecord record) {
    _record = record;
  }

  public string name {
    get { return _record == null ? null : _record.name; }
  }

  public bool isLoaded {
    get { return _record != null && _record.loaded; }
  }

  public GameObject[] GetRootGameObjects() {
    return _record == null ? new GameObject[0] : _record.roots.ToArray();
  }
}
}
