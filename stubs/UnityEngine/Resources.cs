// Engine stand-in: the app's assets. Prefabs are the host's builders; a sprite is read from
// Host.ResourcesFolder/PATH.png, and missing art is a blank (opaque white) 64x64 placeholder.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine {
public static class Resources {
  internal static readonly Dictionary<string, Func<GameObject>> Prefabs = new Dictionary<string, Func<GameObject>>();
  private static readonly Dictionary<string, Object> Loaded = new Dictionary<string, Object>();

  public static T Load<T>(string path) where T : Object {
    Object asset;
    if (!Loaded.TryGetValue(path, out asset)) {
      asset = typeof(T) == typeof(Sprite) ? LoadSprite(path) : Load(path);
      Loaded[path] = asset;
    }
    return asset as T;
  }

  /// <summary>The prefab registered under that name, for Object.Instantiate.</summary>
  public static Object Load(string path) {
    Func<GameObject> builder;
    if (!Prefabs.TryGetValue(path, out builder)) {
      return null;
    }
    GameObject prefab = Host.Build(null, () => new GameObject(path));
    prefab.Builder = builder;
    return prefab;
  }

  public static void UnloadUnusedAssets() {
    Loaded.Clear();
  }

  private static Sprite LoadSprite(string path) {
    string file = Path.Combine(Host.ResourcesFolder, path + ".png");
    Texture2D texture = new Texture2D(64, 64);
    if (!File.Exists(file) || !texture.LoadImage(File.ReadAllBytes(file))) {
      byte[] blank = new byte[64 * 64 * 4];
      Array.Fill(blank, (byte)255);
      texture.LoadRawTextureData(blank);
    }
    return new Sprite { texture = texture, name = path };
  }
}
}
