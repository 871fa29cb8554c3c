// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity {
public static class Calib3d {
  public const int RANSAC = 8;

  private const int MaxIterations = 2000;
  private const double Confidence = 0.995;

  /// <summary>
  /// The 3x3 CV_64FC1 homography taking srcPoints to dstPoints: RANSAC over random 4-point samples
  /// (fixed seed: repeatable), inliers by reprojection error &lt;= ransacReprojThreshold, then a
  /// least-squares refit on the inliers. Empty with fewer than 4 pairs or no model.
  /// </summary>
  public static Mat findHomography(MatOfPoint2f srcPoints, MatOfPoint2f dstPoints, int method, double ransacReprojThreshold) {
    if (method != RANSAC) {
      throw new NotSupportedException("findHomography: only RANSAC is supported.");
    }
    double[] src = srcPoints.Values(), dst = dstPoints.Values();
    int n = src.Length / 2;
    if (n < 4 || dst.Length != src.Length) {
      return new Mat();
    }
    double limit = ransacReprojThreshold * ransacReprojThreshold;
    Random random = new Random(12345);
    int[] sample = new int[4];
    double[] best = null;
    int bestCount = 0;
    for (int iteration = 0, iterations = MaxIterations; iteration < iterations; iteration++) {
      for (int k = 0; k < 4; k++) {
        sample[k] = random.Next(n);
        if (Array.IndexOf(sample, sample[k], 0, k) >= 0) {
          k--;
        }
      }
      if (Collinear(src, sample) || Collinear(dst, sample)) {
        continue;
      }
      double[] h = Solver.Fit(src, dst, sample, 4);
      int count = h == null ? 0 : Inliers(h, src, dst, limit).Count;
      if (count > bestCount) {
        best = h;
        bestCount = count;
        double needed = Math.Log(1 - Confidence) / Math.Log(1 - Math.Pow((double)count / n, 4));
        iterations = needed >= 0 && needed < MaxIterations ? (int)Math.Ceiling(needed) : iterations;
      }
    }
    if (best == null) {
      return new Mat();
    }
    List<int> inliers = Inliers(best, src, dst, limit);
    return Solver.ToMat(Solver.Fit(src, dst, inliers.ToArray(), inliers.Count) ?? best, 3);
  }

  private static List<int> Inliers(double[] h, double[] src, double[] dst, double limit) {
    List<int> result = new List<int>();
    for (int i = 0; i < src.Length / 2; i++) {
      double x = src[2 * i], y = src[2 * i + 1];
      double w = h[6] * x + h[7] * y + h[8];
      double dx = (h[0] * x + h[1] * y + h[2]) / w - dst[2 * i];
      double dy = (h[3] * x + h[4] * y + h[5]) / w - dst[2 * i + 1];
      if (dx * dx + dy * dy <= limit) {
        result.Add(i);
      }
    }
    return result;
  }

  /// <summary>True when any three of the sampled points lie on a line (no homography then).</summary>
  private static bool Collinear(double[] pts, int[] sample) {
    for (int i = 0; i < 4; i++) {
      for (int j = i + 1; j < 4; j++) {
        for (int k = j + 1; k < 4; k++) {
          double dx1 = pts[2 * sample[j]] - pts[2 * sample[i]], dy1 = pts[2 * sample[j] + 1] - pts[2 * sample[i] + 1];
          double dx2 = pts[2 * sample[k]] - pts[2 * sample[i]], dy2 = pts[2 * sample[k] + 1] - pts[2 * sample[i] + 1];
          if (Math.Abs(dx2 * dy1 - dy2 * dx1) <= 1e-6 * (Math.Abs(dx1) + Math.Abs(dy1) + Math.Abs(dx2) + Math.Abs(dy2))) {
            return true;
          }
        }
      }
    }
    return false;
  }
}
}
