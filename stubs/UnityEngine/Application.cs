// Engine stand-in: the app's data folder is the host's setting Host.DataFolder.
using System.IO;

namespace UnityEngine {
public static class Application {
  public static string persistentDataPath {
    get {
      Directory.CreateDirectory(Host.DataFolder);
      return Path.GetFullPath(Host.DataFolder);
    }
  }
}
}
