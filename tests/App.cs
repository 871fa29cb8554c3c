using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Runs the app in this process as the start does: its scene builders, the engine stand-in's
/// frames and the start's actions. Launch begins afresh, as a new process would.
/// </summary>
static class App {
  public static readonly string Folder = Path.Combine(Path.GetTempPath(), "app-tests-" + Environment.ProcessId);
  static readonly Actions User = new Actions(Folder);

  static App() {
    Directory.CreateDirectory(Folder);
    Host.DataFolder = Path.Combine(Folder, "data");
    Host.ResourcesFolder = Path.Combine(Folder, "resources");
    Host.SetScreen(Scenes.Width, Scenes.Height);
    Scenes.Register();
  }

  /// <summary>No scene, no navigation history; then Splash loads.</summary>
  public static void Launch() {
    Host.Frame();
    foreach (string scene in new[] { "Splash", "Welcome", "HelpMain", "Take", "Stickers", "Preview" }) {
      while (SceneManager.UnloadScene(scene)) {
      }
    }
    foreach (string kept in new[] { "NavigationManager", "Main Camera", "EventSystem" }) {
      GameObject go = GameObject.Find(kept);
      if (go != null) {
        UnityEngine.Object.DestroyImmediate(go);
      }
    }
    Static(typeof(SplashController), "_splashEnds", false);
    Static(typeof(NavigationManager), "_locked", false);
    ((System.Collections.IList)typeof(NavigationManager).GetField("_sceneStack", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
    NavigationManager.CurrentSceneHidenOnAwake = false;
    Host.SetTouches();
    SceneManager.LoadScene("Splash");
    Host.Frame();
  }

  public static void Do(string action) {
    if (!User.Run(action)) {
      throw new ArgumentException(action);
    }
  }

  public static void Wait(float seconds) {
    Actions.Wait(seconds);
  }

  public static GameObject Find(string name, int n = 1) {
    return Actions.Find(name, n);
  }

  public static T Find<T>(string name) {
    return Find(name).GetComponent<T>();
  }

  public static string Text(string name) {
    return Find<Text>(name).text;
  }

  public static string Scene {
    get { return NavigationManager.CurrentSceneName; }
  }

  static void Static(Type type, string field, object value) {
    type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
  }
}
