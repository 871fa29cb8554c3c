// Engine stand-in: loads the scenes that the host registered. A load completes at the end of the
// frame; a single load first unloads every other scene.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement {
public static class SceneManager {
  internal static readonly Dictionary<string, Action> Builders = new Dictionary<string, Action>();
  internal static readonly List<SceneRecord> Loaded = new List<SceneRecord>();
  internal static readonly SceneRecord DontDestroyScene = new SceneRecord("DontDestroyOnLoad") { loaded = true };
  internal static SceneRecord ActiveScene;
  private static readonly List<KeyValuePair<SceneRecord, LoadSceneMode>> Pending = new List<KeyValuePair<SceneRecord, LoadSceneMode>>();

  public static void LoadScene(string sceneName) {
    LoadScene(sceneName, LoadSceneMode.Single);
  }

  public static void LoadScene(string sceneName, LoadSceneMode mode) {
    if (!Builders.ContainsKey(sceneName)) {
      // A plain log in this stub; Unity reports this as an error.
      Debug.Log("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
      return;
    }
    Pending.Add(new KeyValuePair<SceneRecord, LoadSceneMode>(new SceneRecord(sceneName), mode));
  }

  /// <summary>The loading or loaded scene of that name, the latest first.</summary>
  public static Scene GetSceneByName(string name) {
    for (int i = Pending.Count - 1; i >= 0; i--) {
      if (Pending[i].Key.name == name) {
        return new Scene(Pending[i].Key);
      }
    }
    return new Scene(Loaded.FindLast(s => s.name == name));
  }

  public static bool UnloadScene(string sceneName) {
    SceneRecord scene = Loaded.FindLast(s => s.name == sceneName);
    if (scene == null) {
      return false;
    }
    // Even the only loaded scene is unloaded in this stub, while Unity refuses to unload the last
    // loaded scene.
    Unload(scene);
    return true;
  }

  /// <summary>Runs at the end of each frame.</summary>
  internal static void CompleteLoads() {
    while (Pending.Count > 0) {
      KeyValuePair<SceneRecord, LoadSceneMode> load = Pending[0];
      Pending.RemoveAt(0);
      if (load.Value == LoadSceneMode.Single) {
        foreach (SceneRecord scene in Loaded.ToArray()) {
          Unload(scene);
        }
      }
      Loaded.Add(load.Key);
      if (load.Value == LoadSceneMode.Single || ActiveScene == null) {
        ActiveScene = load.Key;
      }
      Host.Build(load.Key, () => { Builders[load.Key.name](); return null; });
      load.Key.loaded = true;
    }
  }

  private static void Unload(SceneRecord scene) {
    Loaded.Remove(scene);
    scene.loaded = false;
    if (ActiveScene == scene) {
      ActiveScene = Loaded.Count > 0 ? Loaded[0] : null;
    }
    foreach (GameObject root in scene.roots.ToArray()) {
      root.Destroy();
    }
  }
}
}
