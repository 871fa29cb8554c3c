using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ImageAndVideoPicker;
using OpenCVForUnitySample;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The user's actions, one a line, as the phone would deliver them: time passing, the picture in
/// front of the camera, taps, drags, pinches, swipes, a gallery choice, and a look at the screen.
/// </summary>
public class Actions {
  private readonly string _folder;

  /// <summary>Relative file names are taken from this folder (the actions file's own).</summary>
  public Actions(string folder) {
    _folder = folder;
  }

  /// <summary>Runs one action; false when the line cannot be read.</summary>
  public bool Run(string line) {
    string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0 || words[0].StartsWith("#")) {
      return true;
    }
    try {
      switch (words[0] + " " + (words.Length - 1)) {
        case "wait 1":
          Wait(Number(words[1]));
          return true;
        case "camera 1":
          WebCamTextureToMatHelper.PictureFile = File(words[1]);
          return true;
        case "click 1":
        case "click 2":
          return Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
        case "drag 3":
          return Drag(words[1], new Vector2(Number(words[2]), Number(words[3])));
        case "pinch 2":
          Pinch(Number(words[1]), Number(words[2]));
          return true;
        case "swipe 4":
          Swipe(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])));
          return true;
        case "pick 1":
          AndroidPicker.Pick(File(words[1]));
          Host.Frame();
          return true;
        case "show 1":
          Show(File(words[1]));
          return true;
      }
    } catch (FormatException) {
    }
    return false;
  }

  public static void Wait(float seconds) {
    for (int frames = (int)Math.Round(seconds / Host.FrameTime); frames > 0; frames--) {
      Host.Frame();
    }
  }

  /// <summary>The active objects with that name, the top scene's first.</summary>
  public static GameObject Find(string name, int n = 1) {
    return Host.ActiveObjects().Where(go => go.name == name).Skip(n - 1).FirstOrDefault();
  }

  /// <summary>A tap: pointer down to the object's handlers, then its button when interactable.</summary>
  bool Click(string name, int n) {
    GameObject target = Find(name, n);
    if (target == null) {
      Console.WriteLine("no active object " + name + (n > 1 ? " " + n : string.Empty));
      return true;
    }
    PointerDown(target);
    Button button = target.GetComponent<Button>();
    if (button != null && button.interactable) {
      button.onClick.Invoke();
    }
    Host.Frame();
    return true;
  }

  /// <summary>Pointer down where the object is, then a drag to the screen point.</summary>
  bool Drag(string name, Vector2 to) {
    GameObject target = Find(name);
    if (target == null) {
      Console.WriteLine("no active object " + name);
      return true;
    }
    PointerDown(target);
    PointerEventData data = new PointerEventData { position = to };
    ExecuteEvents.Execute<IDragHandler>(target, data, (handler, eventData) => handler.OnDrag((PointerEventData)eventData));
    Host.Frame();
    return true;
  }

  /// <summary>Two fingers 200 pixels apart about the screen's centre move apart by the zoom
  /// factor and turn by the degrees (counter-clockwise).</summary>
  static void Pinch(float zoom, float degrees) {
    Vector2 center = new Vector2(Screen.width / 2f, Screen.height / 2f);
    double turn = degrees * Math.PI / 180.0;
    Vector2 offset = new Vector2((float)(100 * zoom * Math.Cos(turn)), (float)(100 * zoom * Math.Sin(turn)));
    Vector2 start = new Vector2(100, 0);
    Host.SetTouches(
      new Touch { phase = TouchPhase.Moved, position = center + offset, deltaPosition = offset - start },
      new Touch { phase = TouchPhase.Moved, position = center - offset, deltaPosition = start - offset });
    Host.Frame();
    Host.SetTouches();
    Host.Frame();
  }

  /// <summary>A finger down at one point and up at the other on the next frame.</summary>
  static void Swipe(Vector2 from, Vector2 to) {
    Host.SetTouches(new Touch { phase = TouchPhase.Began, position = from });
    Host.Frame();
    Host.SetTouches(new Touch { phase = TouchPhase.Ended, position = to, deltaPosition = to - from });
    Host.Frame();
    Host.SetTouches();
    Host.Frame();
  }

  /// <summary>Prints the current scene and its active texts, and saves each of its active
  /// RawImages' textures as FOLDER/NAME.png.</summary>
  static void Show(string folder) {
    Directory.CreateDirectory(folder);
    Console.WriteLine("scene: " + NavigationManager.CurrentSceneName);
    foreach (GameObject go in Host.ActiveObjects().Where(go => go.scene.name == NavigationManager.CurrentSceneName)) {
      Text text = go.GetComponent<Text>();
      if (text != null && text.text != string.Empty) {
        Console.WriteLine("text " + go.name + ": " + text.text.Replace("\n", " / "));
      }
      RawImage image = go.GetComponent<RawImage>();
      if (image != null && image.texture is Texture2D) {
        string file = Path.Combine(folder, go.name + ".png");
        System.IO.File.WriteAllBytes(file, ((Texture2D)image.texture).EncodeToPNG());
        Console.WriteLine("saved " + file);
      }
    }
  }

  static void PointerDown(GameObject target) {
    PointerEventData data = new PointerEventData { position = target.transform.position };
    ExecuteEvents.Execute<IPointerDownHandler>(target, data, (handler, eventData) => handler.OnPointerDown((PointerEventData)eventData));
  }

  string File(string name) {
    return Path.Combine(_folder, name);
  }

  static float Number(string word) {
    return float.Parse(word, CultureInfo.InvariantCulture);
  }
}
