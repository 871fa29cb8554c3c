// Engine stand-in: what the engine keeps of one loaded (or loading) scene.
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
internal class SceneRecord {
  internal readonly string name;
  internal readonly List<GameObject> roots = new List<GameObject>();
  internal bool loaded;

  internal SceneRecord(string name) {
    this.name = name;
  }
}
}
