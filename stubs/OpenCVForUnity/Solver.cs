// OpenCV binding replacement: own managed code, the small linear algebra the geometry calls share.
using System;

namespace OpenCVForUnity {
/// <summary>3x3 matrices are double[9], row by row; point lists are x0, y0, x1, y1, ...</summary>
internal static class Solver {
  /// <summary>
  /// The homography (h22 = 1) mapping the listed src points onto the dst points, least squares on
  /// coordinates normalised to mean distance sqrt(2) from their centroid (exact for 4 points).
  /// Null when the points are degenerate.
  /// </summary>
  internal static double[] Fit(double[] src, double[] dst, int[] idx, int count) {
    double[] t1 = Normaliser(src, idx, count), t2 = Normaliser(dst, idx, count);
    if (t1 == null || t2 == null) {
      return null;
    }
    double[,] a = new double[8, 8];
    double[] b = new double[8];
    for (int k = 0; k < count; k++) {
      int i = 2 * idx[k];
      double x = t1[0] * src[i] + t1[2], y = t1[0] * src[i + 1] + t1[5];
      double u = t2[0] * dst[i] + t2[2], v = t2[0] * dst[i + 1] + t2[5];
      foreach (double[] row in new[] { new[] { x, y, 1, 0, 0, 0, -u * x, -u * y, u }, new[] { 0, 0, 0, x, y, 1, -v * x, -v * y, v } }) {
        for (int r = 0; r < 8; r++) {
          b[r] += row[r] * row[8];
          for (int c = 0; c < 8; c++) {
            a[r, c] += row[r] * row[c];
          }
        }
      }
    }
    double[] h = Solve(a, b);
    if (h == null) {
      return null;
    }
    double s = t2[0];
    double[] back = { 1 / s, 0, -t2[2] / s, 0, 1 / s, -t2[5] / s, 0, 0, 1 };
    double[] m = Multiply(back, Multiply(new[] { h[0], h[1], h[2], h[3], h[4], h[5], h[6], h[7], 1 }, t1));
    double w = m[8];
    if (Math.Abs(w) < 1e-12) {
      return null;
    }
    for (int i = 0; i < 9; i++) {
      m[i] /= w;
    }
    return m;
  }

  /// <summary>Gauss-Jordan elimination with partial pivoting; null when singular.</summary>
  internal static double[] Solve(double[,] a, double[] b) {
    int n = b.Length;
    for (int col = 0; col < n; col++) {
      int p = col;
      for (int r = col + 1; r < n; r++) {
        p = Math.Abs(a[r, col]) > Math.Abs(a[p, col]) ? r : p;
      }
      if (Math.Abs(a[p, col]) < 1e-10) {
        return null;
      }
      for (int c = 0; c < n; c++) {
        (a[col, c], a[p, c]) = (a[p, c], a[col, c]);
      }
      (b[col], b[p]) = (b[p], b[col]);
      for (int r = 0; r < n; r++) {
        double f = r == col ? 0 : a[r, col] / a[col, col];
        for (int c = col; c < n; c++) {
          a[r, c] -= f * a[col, c];
        }
        b[r] -= f * b[col];
      }
    }
    for (int r = 0; r < n; r++) {
      b[r] /= a[r, r];
    }
    return b;
  }

  /// <summary>The inverse by the adjugate; null when singular.</summary>
  internal static double[] Invert(double[] m) {
    double a = m[4] * m[8] - m[5] * m[7], b = m[5] * m[6] - m[3] * m[8], c = m[3] * m[7] - m[4] * m[6];
    double det = m[0] * a + m[1] * b + m[2] * c;
    if (det == 0 || double.IsNaN(det)) {
      return null;
    }
    return new[] {
      a / det, (m[2] * m[7] - m[1] * m[8]) / det, (m[1] * m[5] - m[2] * m[4]) / det,
      b / det, (m[0] * m[8] - m[2] * m[6]) / det, (m[2] * m[3] - m[0] * m[5]) / det,
      c / det, (m[1] * m[6] - m[0] * m[7]) / det, (m[0] * m[4] - m[1] * m[3]) / det
    };
  }

  /// <summary>A 3x3 or 2x3 (affine: completed with 0 0 1) one-channel Mat as double[9].</summary>
  internal static double[] Matrix(Mat m) {
    if (m.Channels != 1 || m.cols() != 3 || (m.rows() != 3 && m.rows() != 2)) {
      throw new ArgumentException("A 3x3 or 2x3 matrix is needed.");
    }
    double[] result = { 0, 0, 0, 0, 0, 0, 0, 0, 1 };
    Array.Copy(m.Values(), result, m.Length);
    return result;
  }

  /// <summary>The first rows x 3 entries of a as a CV_64FC1 Mat.</summary>
  internal static Mat ToMat(double[] a, int rows) {
    Mat m = new Mat(rows, 3, CvType.CV_64FC1);
    Array.Copy(a, m.values, rows * 3);
    return m;
  }

  private static double[] Multiply(double[] p, double[] q) {
    double[] r = new double[9];
    for (int i = 0; i < 9; i++) {
      r[i] = p[i / 3 * 3] * q[i % 3] + p[i / 3 * 3 + 1] * q[3 + i % 3] + p[i / 3 * 3 + 2] * q[6 + i % 3];
    }
    return r;
  }

  /// <summary>The similarity [s 0 -s cx; 0 s -s cy; 0 0 1] that normalises the listed points.</summary>
  private static double[] Normaliser(double[] pts, int[] idx, int count) {
    double cx = 0, cy = 0, dist = 0;
    for (int k = 0; k < count; k++) {
      cx += pts[2 * idx[k]] / count;
      cy += pts[2 * idx[k] + 1] / count;
    }
    for (int k = 0; k < count; k++) {
      dist += Math.Sqrt((pts[2 * idx[k]] - cx) * (pts[2 * idx[k]] - cx) + (pts[2 * idx[k] + 1] - cy) * (pts[2 * idx[k] + 1] - cy));
    }
    if (dist == 0) {
      return null;
    }
    double s = Math.Sqrt(2) * count / dist;
    return new[] { s, 0, -s * cx, 0, s, -s * cy, 0, 0, 1 };
  }
}
}
