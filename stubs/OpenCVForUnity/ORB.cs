// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity {
/// <summary>
/// ORB keypoints at a single scale: FAST-9 corners ranked by Harris score, with an orientation by
/// intensity centroid. scaleFactor, nlevels, firstLevel and WTA_K (2) are accepted and not used.
/// </summary>
public class ORB : IDisposable {
  public const int HARRIS_SCORE = 0;

  /// <summary>The 16 pixels of the radius-3 circle FAST tests, in order around it.</summary>
  private static readonly int[] RingX = { 0, 1, 2, 3, 3, 3, 2, 1, 0, -1, -2, -3, -3, -3, -2, -1 };
  private static readonly int[] RingY = { -3, -3, -2, -1, 0, 1, 2, 3, 3, 3, 2, 1, 0, -1, -2, -3 };

  private int _nfeatures;
  private int _edgeThreshold;
  private int _patchSize;
  private int _fastThreshold;

  public static ORB create(int nfeatures, float scaleFactor, int nlevels, int edgeThreshold, int firstLevel, int WTA_K, int scoreType, int patchSize, int fastThreshold) {
    return new ORB { _nfeatures = nfeatures, _edgeThreshold = edgeThreshold, _patchSize = patchSize, _fastThreshold = fastThreshold };
  }

  /// <summary>
  /// Finds corners where the mask (8-bit, same size; empty = everywhere) is non-zero, at least
  /// max(edgeThreshold, patchSize / 2 + 1) pixels from the border; keeps a corner only when no
  /// touching corner scores higher, then the best nfeatures.
  /// </summary>
  public void detect(Mat image, MatOfKeyPoint keypoints, Mat mask) {
    int w = image.cols(), h = image.rows();
    byte[] g = Gray(image).bytes;
    byte[] m = mask == null || mask.rows() == 0 ? null : mask.Image;
    if (m != null && (mask.cols() != w || mask.rows() != h)) {
      throw new ArgumentException("detect: the mask must have the image's size.");
    }
    int border = Math.Max(Math.Max(_edgeThreshold, _patchSize / 2 + 1), 4);
    int[] ring = new int[16];
    for (int k = 0; k < 16; k++) {
      ring[k] = RingY[k] * w + RingX[k];
    }
    float[] score = new float[w * h];
    Array.Fill(score, float.NegativeInfinity);
    List<int> corners = new List<int>();
    for (int y = border; y < h - border; y++) {
      for (int x = border; x < w - border; x++) {
        int p = y * w + x;
        if ((m == null || m[p] != 0) && IsCorner(g, p, ring, _fastThreshold)) {
          score[p] = Harris(g, w, p);
          corners.Add(p);
        }
      }
    }
    List<int> kept = new List<int>();
    foreach (int p in corners) {
      bool best = true;
      for (int dy = -w; dy <= w && best; dy += w) {
        for (int dx = -1; dx <= 1; dx++) {
          int q = p + dy + dx;
          best &= score[q] < score[p] || (score[q] == score[p] && q >= p);
        }
      }
      if (best) {
        kept.Add(p);
      }
    }
    kept.Sort((a, b) => score[a] != score[b] ? score[b].CompareTo(score[a]) : a.CompareTo(b));
    int count = Math.Min(kept.Count, _nfeatures);
    Mat result = new Mat(count, 1, CvType.CV_32FC7);
    for (int i = 0; i < count; i++) {
      int p = kept[i];
      result.put(i, 0, p % w, p / w, _patchSize, Angle(g, w, p, _patchSize / 2), score[p], 0, -1);
    }
    keypoints.Take(result);
  }

  public void Dispose() {
  }

  /// <summary>A one-channel copy of an 8-bit gray, RGB or RGBA image (0.299 R + 0.587 G + 0.114 B).</summary>
  internal static Mat Gray(Mat image) {
    byte[] s = image.Image;
    int n = image.Channels;
    Mat gray = new Mat(image.rows(), image.cols(), CvType.CV_8UC1);
    for (int i = 0; i < gray.bytes.Length; i++) {
      int at = i * n;
      gray.bytes[i] = n < 3 ? s[at] : (byte)((s[at] * 4899 + s[at + 1] * 9617 + s[at + 2] * 1868 + 8192) >> 14);
    }
    return gray;
  }

  /// <summary>FAST segment test: 9 contiguous ring pixels all brighter than centre + t or all darker than centre - t.</summary>
  private static bool IsCorner(byte[] g, int p, int[] ring, int t) {
    int high = g[p] + t, low = g[p] - t, bright = 0, dark = 0;
    // A 9-pixel arc holds at least two of the four compass pixels.
    for (int k = 0; k < 16; k += 4) {
      bright += g[p + ring[k]] > high ? 1 : 0;
      dark += g[p + ring[k]] < low ? 1 : 0;
    }
    if (bright < 2 && dark < 2) {
      return false;
    }
    bright = 0;
    dark = 0;
    for (int k = 0; k < 25; k++) {
      int v = g[p + ring[k & 15]];
      bright = v > high ? bright + 1 : 0;
      dark = v < low ? dark + 1 : 0;
      if (bright >= 9 || dark >= 9) {
        return true;
      }
    }
    return false;
  }

  /// <summary>Harris response det - 0.04 trace^2 of the Sobel gradients over the 7x7 block around p.</summary>
  private static float Harris(byte[] g, int w, int p) {
    double a = 0, b = 0, c = 0;
    for (int dy = -3; dy <= 3; dy++) {
      for (int dx = -3; dx <= 3; dx++) {
        int q = p + dy * w + dx;
        int ix = g[q - w + 1] + 2 * g[q + 1] + g[q + w + 1] - g[q - w - 1] - 2 * g[q - 1] - g[q + w - 1];
        int iy = g[q + w - 1] + 2 * g[q + w] + g[q + w + 1] - g[q - w - 1] - 2 * g[q - w] - g[q - w + 1];
        a += ix * ix;
        b += iy * iy;
        c += ix * iy;
      }
    }
    double scale = Math.Pow(1.0 / (4 * 7 * 255), 4);
    return (float)((a * b - c * c - 0.04 * (a + b) * (a + b)) * scale);
  }

  /// <summary>The direction in degrees (0..360, y down) from p to the intensity centroid of the disc of radius r.</summary>
  private static double Angle(byte[] g, int w, int p, int r) {
    double m10 = 0, m01 = 0;
    for (int dy = -r; dy <= r; dy++) {
      int reach = (int)Math.Sqrt(r * r - dy * dy);
      for (int dx = -reach; dx <= reach; dx++) {
        int v = g[p + dy * w + dx];
        m10 += dx * v;
        m01 += dy * v;
      }
    }
    double angle = Math.Atan2(m01, m10) * 180 / Math.PI;
    return angle < 0 ? angle + 360 : angle;
  }
}
}
