// Gallery picker stand-in: BrowseImage opens the picker and the host's "pick FILE" is the user's
// choice. The file decoded into an RGBA32 texture goes to onImageLoad, upright; a missing or
// undecodable file goes to onError. A pick with no picker open does nothing.
using System.IO;
using UnityEngine;

namespace ImageAndVideoPicker {
public static class AndroidPicker {
  private static bool _browsing;

  public static void BrowseImage(bool cropping, int aspectX, int aspectY) {
    _browsing = true;
  }

  public static void Pick(string path) {
    if (!_browsing) {
      return;
    }
    _browsing = false;
    Texture2D texture = new Texture2D(2, 2);
    if (!File.Exists(path)) {
      PickerEventListener.Error("No such file: " + path);
    } else if (!texture.LoadImage(File.ReadAllBytes(path))) {
      PickerEventListener.Error("Not a picture: " + path);
    } else {
      PickerEventListener.ImageLoaded(path, texture, ImageOrientation.Up);
    }
  }
}
}
