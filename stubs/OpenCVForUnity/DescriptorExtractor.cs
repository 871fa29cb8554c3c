// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity {
/// <summary>
/// ORB-style binary descriptors: 256 intensity comparisons of point pairs in a 31x31 patch of the
/// smoothed gray image, turned by each keypoint's angle, as 32 bytes (pair i is bit i % 8 of byte
/// i / 8). The pair pattern is this code's own, drawn once from a fixed seed.
/// </summary>
public class DescriptorExtractor : IDisposable {
  public const int ORB = 3;

  private const int Radius = 15;

  /// <summary>x1, y1, x2, y2 of each pair: Gaussian around the centre (sigma 31 / 5), inside radius 15.</summary>
  private static readonly int[] Pattern = MakePattern();

  public static DescriptorExtractor create(int extractorType) {
    if (extractorType != ORB) {
      throw new NotSupportedException("DescriptorExtractor: only ORB is supported.");
    }
    return new DescriptorExtractor();
  }

  /// <summary>
  /// Writes an N x 32 CV_8UC1 row per keypoint into descriptors. Keypoints whose patch would leave
  /// the image are dropped from keypoints too, so its rows stay in step with the descriptor rows.
  /// </summary>
  public void compute(Mat image, MatOfKeyPoint keypoints, Mat descriptors) {
    int w = image.cols(), h = image.rows();
    Mat smooth = OpenCVForUnity.ORB.Gray(image);
    Imgproc.blur(smooth, smooth, new Size(5, 5));
    byte[] g = smooth.bytes;
    double[] kp = keypoints.Values();
    List<int> kept = new List<int>();
    for (int i = 0; i < kp.Length; i += 7) {
      int x = (int)Math.Round(kp[i]), y = (int)Math.Round(kp[i + 1]);
      if (x >= Radius && y >= Radius && x < w - Radius && y < h - Radius) {
        kept.Add(i);
      }
    }
    Mat result = new Mat(kept.Count, 32, CvType.CV_8UC1);
    Mat points = new Mat(kept.Count, 1, CvType.CV_32FC7);
    for (int k = 0; k < kept.Count; k++) {
      int i = kept[k], centre = (int)Math.Round(kp[i + 1]) * w + (int)Math.Round(kp[i]);
      double cos = Math.Cos(kp[i + 3] * Math.PI / 180), sin = Math.Sin(kp[i + 3] * Math.PI / 180);
      for (int bit = 0; bit < 256; bit++) {
        int a = centre + Turn(Pattern[4 * bit], Pattern[4 * bit + 1], cos, sin, w);
        int b = centre + Turn(Pattern[4 * bit + 2], Pattern[4 * bit + 3], cos, sin, w);
        if (g[a] < g[b]) {
          result.bytes[32 * k + bit / 8] |= (byte)(1 << (bit % 8));
        }
      }
      Array.Copy(kp, i, points.values, 7 * k, 7);
    }
    descriptors.Take(result);
    if (kept.Count * 7 < kp.Length) {
      keypoints.Take(points);
    }
  }

  public void Dispose() {
  }

  /// <summary>The offset of pattern point (x, y) turned by the angle, in a row-major image w wide.</summary>
  private static int Turn(int x, int y, double cos, double sin, int w) {
    return (int)Math.Round(x * sin + y * cos) * w + (int)Math.Round(x * cos - y * sin);
  }

  private static int[] MakePattern() {
    Random random = new Random(2011);
    int[] pattern = new int[1024];
    for (int i = 0; i < pattern.Length; ) {
      double r = Math.Sqrt(-2 * Math.Log(1 - random.NextDouble())) * 31 / 5, turn = 2 * Math.PI * random.NextDouble();
      int x = (int)Math.Round(r * Math.Cos(turn)), y = (int)Math.Round(r * Math.Sin(turn));
      bool sameAsFirst = i % 4 == 2 && pattern[i - 2] == x && pattern[i - 1] == y;
      if (x * x + y * y <= Radius * Radius && !sameAsFirst) {
        pattern[i++] = x;
        pattern[i++] = y;
      }
    }
    return pattern;
  }
}
}
