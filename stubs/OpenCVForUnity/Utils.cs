// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using UnityEngine;

namespace OpenCVForUnity {
/// <summary>
/// Copies between textures (bottom row first) and Mats (top row first), turning the rows over.
/// When the channel counts differ a pixel keeps its first channels; an added alpha is 255, other
/// added channels repeat channel 0 (gray).
/// </summary>
public static class Utils {
  /// <summary>Copies the array's raw bytes into the 8-bit Mat as they are (no flip), as many as both hold.</summary>
  public static void copyToMat<T>(T[] array, Mat mat) {
    Buffer.BlockCopy(array, 0, mat.Image, 0, Math.Min(Buffer.ByteLength(array), mat.Image.Length));
  }

  /// <summary>The texture must have the Mat's size.</summary>
  public static void matToTexture2D(Mat mat, Texture2D texture2D) {
    if (mat.cols() != texture2D.width || mat.rows() != texture2D.height) {
      throw new ArgumentException("matToTexture2D: the Mat and the texture differ in size.");
    }
    int n = (int)texture2D.format;
    byte[] data = new byte[mat.cols() * mat.rows() * n];
    Copy(mat.Image, mat.Channels, data, n, mat.cols(), mat.rows());
    texture2D.LoadRawTextureData(data);
  }

  /// <summary>As matToTexture2D(mat, texture2D); the buffer is not needed.</summary>
  public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] bufferColors) {
    matToTexture2D(mat, texture2D);
  }

  public static void fastMatToTexture2D(Mat mat, Texture2D texture2D) {
    matToTexture2D(mat, texture2D);
  }

  /// <summary>
  /// The Mat is (re)allocated to the texture's size when it differs, keeping its type (an empty
  /// Mat takes the texture's channel count).
  /// </summary>
  public static void texture2DToMat(Texture2D texture2D, Mat mat) {
    int n = (int)texture2D.format;
    mat.Create(texture2D.height, texture2D.width, mat.rows() == 0 ? (n - 1) << 3 : mat.type());
    Copy(texture2D.GetRawTextureData(), n, mat.Image, mat.Channels, texture2D.width, texture2D.height);
  }

  public static void fastTexture2DToMat(Texture2D texture2D, Mat mat) {
    texture2DToMat(texture2D, mat);
  }

  /// <summary>Copies row y of from into row height - 1 - y of to, converting the channel count.</summary>
  private static void Copy(byte[] from, int fromChannels, byte[] to, int toChannels, int width, int height) {
    for (int y = 0; y < height; y++) {
      int source = y * width, target = (height - 1 - y) * width;
      if (fromChannels == toChannels) {
        Buffer.BlockCopy(from, source * fromChannels, to, target * toChannels, width * toChannels);
        continue;
      }
      for (int x = 0; x < width; x++) {
        int s = (source + x) * fromChannels, t = (target + x) * toChannels;
        for (int c = 0; c < toChannels; c++) {
          to[t + c] = c < fromChannels ? from[s + c] : c == 3 ? (byte)255 : from[s];
        }
      }
    }
  }
}
}
