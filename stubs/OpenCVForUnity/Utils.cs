// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using UnityEngine;

namespace OpenCVForUnity {
public static class Utils {
  public static void copyToMat<T>(T[] array, Mat mat) { throw new NotImplementedException(); }
  public static void matToTexture2D(Mat mat, Texture2D texture2D) { throw new NotImplementedException(); }
  public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] bufferColors) { throw new NotImplementedException(); }
  public static void fastMatToTexture2D(Mat mat, Texture2D texture2D) { throw new NotImplementedException(); }
  public static void texture2DToMat(Texture2D texture2D, Mat mat) { throw new NotImplementedException(); }
  public static void fastTexture2DToMat(Texture2D texture2D, Mat mat) { throw new NotImplementedException(); }
}
}
