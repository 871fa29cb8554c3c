// Engine stand-in: the engine's own loop, and the small side that the host program drives
// (scenes and prefabs to register, one frame at a time, the screen, the touches, the folders).
// A frame: time advances by FrameTime; Start for new scripts; FixedUpdate (its step is the frame
// step); Update; coroutines resume; scene loads complete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public static class Host {
  public const float FrameTime = 0.02f;

  /// <summary>Application.persistentDataPath.</summary>
  public static string DataFolder = "data";

  /// <summary>Resources.Load&lt;Sprite&gt;(path) reads ResourcesFolder/path.png.</summary>
  public static string ResourcesFolder = "resources";

  private static readonly List<KeyValuePair<MonoBehaviour, IEnumerator>> Coroutines = new List<KeyValuePair<MonoBehaviour, IEnumerator>>();
  private static readonly Dictionary<string, MethodInfo> Messages = new Dictionary<string, MethodInfo>();
  private static SceneRecord _buildScene;
  private static List<GameObject> _building;

  public static void RegisterScene(string name, Action build) {
    SceneManager.Builders[name] = build;
  }

  public static void RegisterPrefab(string name, Func<GameObject> build) {
    Resources.Prefabs[name] = build;
  }

  public static void SetScreen(int width, int height) {
    Screen.width = width;
    Screen.height = height;
  }

  /// <summary>The touches that Input reports from the next frame on.</summary>
  public static void SetTouches(params Touch[] touches) {
    Input.touches = touches;
  }

  public static void Frame() {
    Time.deltaTime = FrameTime;
    Time.time += FrameTime;
    List<MonoBehaviour> scripts = new List<MonoBehaviour>();
    foreach (GameObject go in ActiveObjects()) {
      foreach (Component component in go.components.ToArray()) {
        if (component is MonoBehaviour && ((MonoBehaviour)component).enabledNow) {
          scripts.Add((MonoBehaviour)component);
        }
      }
    }
    foreach (MonoBehaviour script in scripts) {
      if (!script.started && Live(script)) {
        script.started = true;
        IEnumerator routine = Send(script, "Start") as IEnumerator;
        if (routine != null) {
          StartCoroutine(script, routine);
        }
      }
    }
    foreach (string message in new[] { "FixedUpdate", "Update" }) {
      foreach (MonoBehaviour script in scripts) {
        if (script.started && Live(script)) {
          Send(script, message);
        }
      }
    }
    foreach (KeyValuePair<MonoBehaviour, IEnumerator> coroutine in Coroutines.ToArray()) {
      if (!Live(coroutine.Key) || !Step(coroutine.Value)) {
        Coroutines.Remove(coroutine);
      }
    }
    SceneManager.CompleteLoads();
  }

  /// <summary>Active objects of the loaded scenes, the scene loaded last first, then the objects
  /// kept across loads; each tree parent first.</summary>
  public static IEnumerable<GameObject> ActiveObjects() {
    List<SceneRecord> scenes = new List<SceneRecord>(SceneManager.Loaded);
    scenes.Reverse();
    scenes.Add(SceneManager.DontDestroyScene);
    List<GameObject> result = new List<GameObject>();
    foreach (SceneRecord scene in scenes) {
      foreach (GameObject root in scene.roots.ToArray()) {
        AddActive(root, result);
      }
    }
    return result;
  }

  internal static GameObject FindActive(Predicate<GameObject> match) {
    foreach (GameObject go in ActiveObjects()) {
      if (match(go)) {
        return go;
      }
    }
    return null;
  }

  internal static void Created(GameObject go) {
    if (_building != null) {
      _building.Add(go);
      go.MoveToScene(_buildScene);
    } else {
      go.alive = true;
      go.MoveToScene(SceneManager.ActiveScene);
    }
  }

  /// <summary>Runs a builder with its new objects put in the target scene but not yet alive, then
  /// wakes them (Awake, OnEnable) as the engine does for a loaded scene or a new prefab copy.</summary>
  internal static GameObject Build(SceneRecord target, Func<GameObject> builder) {
    SceneRecord outerScene = _buildScene;
    List<GameObject> outerBuilding = _building;
    List<GameObject> created = new List<GameObject>();
    _buildScene = target;
    _building = created;
    GameObject result;
    try {
      result = builder();
    } finally {
      _buildScene = outerScene;
      _building = outerBuilding;
    }
    foreach (GameObject go in created) {
      go.alive = true;
    }
    foreach (GameObject go in created) {
      if (!go.destroyed && go.activeInHierarchy) {
        foreach (Component component in go.components.ToArray()) {
          if (component is MonoBehaviour) {
            Enable((MonoBehaviour)component);
          }
        }
      }
    }
    return result;
  }

  internal static void Enable(MonoBehaviour script) {
    if (!script.awoken) {
      script.awoken = true;
      Send(script, "Awake");
    }
    if (!script.enabledNow && !script.destroyed && script.gameObject.activeInHierarchy) {
      script.enabledNow = true;
      Send(script, "OnEnable");
    }
  }

  internal static void Disable(MonoBehaviour script) {
    if (script.enabledNow) {
      script.enabledNow = false;
      Send(script, "OnDisable");
    }
  }

  /// <summary>Awake and OnEnable for the scripts of a tree that has just become active.</summary>
  internal static void Wake(GameObject go) {
    List<GameObject> active = new List<GameObject>();
    AddActive(go, active);
    foreach (GameObject each in active) {
      foreach (Component component in each.components.ToArray()) {
        if (component is MonoBehaviour) {
          Enable((MonoBehaviour)component);
        }
      }
    }
  }

  /// <summary>OnDisable for the enabled scripts of a tree that is going inactive.</summary>
  internal static void Disable(GameObject go) {
    foreach (Component component in go.components.ToArray()) {
      if (component is MonoBehaviour) {
        Disable((MonoBehaviour)component);
      }
    }
    foreach (Transform child in go.transform.children.ToArray()) {
      Disable(child.gameObject);
    }
  }

  internal static void StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
    if (Step(routine)) {
      Coroutines.Add(new KeyValuePair<MonoBehaviour, IEnumerator>(owner, routine));
    }
  }

  internal static object Invoke(MethodInfo method, object target, object[] arguments) {
    try {
      return method.Invoke(target, arguments);
    } catch (TargetInvocationException e) {
      Debug.Log(e.InnerException);
      return null;
    }
  }

  private static bool Step(IEnumerator routine) {
    try {
      return routine.MoveNext();
    } catch (Exception e) {
      Debug.Log(e);
      return false;
    }
  }

  private static bool Live(MonoBehaviour script) {
    return !script.destroyed && script.enabledNow && script.gameObject.activeInHierarchy;
  }

  private static object Send(MonoBehaviour script, string message) {
    Type type = script.GetType();
    string key = type.FullName + "." + message;
    MethodInfo method;
    if (!Messages.TryGetValue(key, out method)) {
      for (Type each = type; method == null && each != typeof(MonoBehaviour); each = each.BaseType) {
        method = each.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
      }
      Messages[key] = method;
    }
    return method == null ? null : Invoke(method, script, null);
  }

  private static void AddActive(GameObject go, List<GameObject> result) {
    if (go.destroyed || !go.activeSelf) {
      return;
    }
    result.Add(go);
    foreach (Transform child in go.transform.children.ToArray()) {
      AddActive(child.gameObject, result);
    }
  }
}
}
