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
    // Box's art: frame i is a ring 8 of 64 pixels thick, coloured (255, 2i, 0), with a clear hole.
    for (int i = 0; i <= 91; i++) {
      byte green = (byte)(2 * i);
      Picture("resources/Stickers/Box/" + (i < 91 ? i.ToString() : "design") + ".png", 64, 64,
        (x, y) => Math.Min(Math.Min(x, y), Math.Min(63 - x, 63 - y)) < 8 ? new byte[] { 255, green, 0, 255 } : new byte[] { 0, 0, 0, 0 });
    }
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

  /// <summary>Writes a PNG of w x h pixels into the test folder; pixel(x, y) counts y from the top.</summary>
  public static string Picture(string name, int w, int h, Func<int, int, byte[]> pixel) {
    Texture2D texture = new Texture2D(w, h);
    byte[] data = new byte[w * h * 4];
    for (int y = 0; y < h; y++) {
      for (int x = 0; x < w; x++) {
        Buffer.BlockCopy(pixel(x, y), 0, data, ((h - 1 - y) * w + x) * 4, 4);
      }
    }
    texture.LoadRawTextureData(data);
    string file = Path.Combine(Folder, name);
    Directory.CreateDirectory(Path.GetDirectoryName(file));
    File.WriteAllBytes(file, texture.EncodeToPNG());
    return file;
  }

  /// <summary>A 120x160 camera picture: left half red, right half blue, a green top row band.</summary>
  public static string Photo() {
    return Picture("photo.png", 120, 160, (x, y) => y < 20 ? new byte[] { 0, 255, 0, 255 } : x < 60 ? new byte[] { 255, 0, 0, 255 } : new byte[] { 0, 0, 255, 255 });
  }

  /// <summary>Launch, Take with the camera filming the picture, running.</summary>
  public static void ToTake(string picture) {
    Launch();
    Do("camera " + picture);
    Wait(3.5f);
    Do("click DebugButton");
    Wait(0.5f);
  }

  /// <summary>A photo taken of Photo(), on the Stickers screen.</summary>
  public static void ToStickers() {
    ToTake(Photo());
    Do("click TakeButton");
    Wait(1.5f);
  }

  /// <summary>Runs frames until the scene is current, at most the seconds given.</summary>
  public static void WaitFor(string scene, float seconds) {
    for (int frames = (int)(seconds / Host.FrameTime); frames > 0 && Scene != scene; frames--) {
      Host.Frame();
    }
    Host.Frame();
  }

  /// <summary>What the app logs while the action runs.</summary>
  public static string Log(Action action) {
    TextWriter console = Console.Out;
    StringWriter log = new StringWriter();
    Console.SetOut(log);
    try {
      action();
    } finally {
      Console.SetOut(console);
    }
    return log.ToString();
  }

  /// <summary>The RGBA pixel at (x, y), y from the top, of a texture kept bottom row first.</summary>
  public static byte[] Pixel(Texture texture, int x, int y) {
    Texture2D t = (Texture2D)texture;
    byte[] pixel = new byte[4];
    Buffer.BlockCopy(t.GetRawTextureData(), ((t.height - 1 - y) * t.width + x) * 4, pixel, 0, 4);
    return pixel;
  }

  static void Static(Type type, string field, object value) {
    type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
  }
}
