// Gallery picker stand-in: the picker's answers, as events.
using System;
using UnityEngine;

namespace ImageAndVideoPicker {
public static class PickerEventListener {
  public static event Action<string, Texture2D, ImageOrientation> onImageLoad;
  public static event Action<string> onError;

  internal static void ImageLoaded(string path, Texture2D texture, ImageOrientation orientation) {
    if (onImageLoad != null) {
      onImageLoad(path, texture, orientation);
    }
  }

  internal static void Error(string message) {
    if (onError != null) {
      onError(message);
    }
  }
}
}
