// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
/// <summary>
/// Image functions for 8-bit Mats of any channel count. Outputs are (re)allocated as needed and may
/// be the input. Drawing truncates Point coordinates to whole pixels, as the Java binding does.
/// </summary>
public static class Imgproc {
  public const int INTER_CUBIC = 2;

  /// <summary>Bilinear resize to dsize (pixel centres aligned, edges repeated).</summary>
  public static void resize(Mat src, Mat dst, Size dsize) {
    int w = src.cols(), h = src.rows(), dw = (int)dsize.width, dh = (int)dsize.height, n = src.Channels;
    Mat result = new Mat(dh, dw, src.type());
    for (int y = 0; y < dh; y++) {
      double sy = Math.Clamp((y + 0.5) * h / dh - 0.5, 0, h - 1);
      for (int x = 0; x < dw; x++) {
        Sample(src.Image, w, h, n, Math.Clamp((x + 0.5) * w / dw - 0.5, 0, w - 1), sy, result.bytes, (y * dw + x) * n);
      }
    }
    dst.Take(result);
  }

  /// <summary>The 3x3 CV_64FC1 matrix taking the 4 points of src onto the 4 points of dst.</summary>
  public static Mat getPerspectiveTransform(Mat src, Mat dst) {
    if (src.Length != 8 || dst.Length != 8) {
      throw new ArgumentException("getPerspectiveTransform: 4 points a side are needed.");
    }
    double[] m = Solver.Fit(src.Values(), dst.Values(), new[] { 0, 1, 2, 3 }, 4);
    return Solver.ToMat(m ?? new double[] { 0, 0, 0, 0, 0, 0, 0, 0, 1 }, 3);
  }

  /// <summary>Each dsize pixel samples src bilinearly where M's inverse takes it; outside src is 0.</summary>
  public static void warpPerspective(Mat src, Mat dst, Mat M, Size dsize) {
    double[] inv = Solver.Invert(Solver.Matrix(M));
    int w = src.cols(), h = src.rows(), dw = (int)dsize.width, dh = (int)dsize.height, n = src.Channels;
    Mat result = new Mat(dh, dw, src.type());
    for (int y = 0; y < dh && inv != null; y++) {
      for (int x = 0; x < dw; x++) {
        double z = inv[6] * x + inv[7] * y + inv[8];
        Sample(src.Image, w, h, n, (inv[0] * x + inv[1] * y + inv[2]) / z, (inv[3] * x + inv[4] * y + inv[5]) / z, result.bytes, (y * dw + x) * n);
      }
    }
    dst.Take(result);
  }

  /// <summary>warpPerspective with a 2x3 matrix; every flag (INTER_CUBIC too) interpolates bilinearly.</summary>
  public static void warpAffine(Mat src, Mat dst, Mat M, Size dsize, int flags) {
    warpPerspective(src, dst, M, dsize);
  }

  /// <summary>A 2x3 CV_64FC1 turn by angle degrees (counter-clockwise as seen) and scale around center.</summary>
  public static Mat getRotationMatrix2D(Point center, double angle, double scale) {
    double a = scale * Math.Cos(angle * Math.PI / 180), b = scale * Math.Sin(angle * Math.PI / 180);
    return Solver.ToMat(new[] { a, b, (1 - a) * center.x - b * center.y, -b, a, b * center.x + (1 - a) * center.y }, 2);
  }

  /// <summary>Fills the convex polygon, boundary pixels included.</summary>
  public static void fillConvexPoly(Mat img, MatOfPoint points, Scalar color) {
    double[] p = points.Values();
    for (int y = 0; y < img.rows(); y++) {
      double left = double.MaxValue, right = double.MinValue;
      for (int i = 0; i < p.Length; i += 2) {
        double ax = p[i], ay = p[i + 1], bx = p[(i + 2) % p.Length], by = p[(i + 3) % p.Length];
        if (y >= Math.Min(ay, by) && y <= Math.Max(ay, by)) {
          double x = ay == by ? ax : ax + (y - ay) * (bx - ax) / (by - ay);
          left = Math.Min(left, Math.Min(x, ay == by ? bx : x));
          right = Math.Max(right, Math.Max(x, ay == by ? bx : x));
        }
      }
      for (int x = Math.Max((int)Math.Floor(left + 0.5), 0); x <= Math.Min((int)Math.Floor(right + 0.5), img.cols() - 1); x++) {
        Paint(img, x, y, color);
      }
    }
  }

  /// <summary>
  /// Normalised box filter with OpenCV's default border (reflect-101: dcb|abcd|cba), as running
  /// sums across and then down, so the cost does not grow with the kernel.
  /// </summary>
  public static void blur(Mat src, Mat dst, Size ksize) {
    int w = src.cols(), h = src.rows(), n = src.Channels, stride = w * n;
    int kw = (int)ksize.width, kh = (int)ksize.height, area = kw * kh;
    byte[] s = src.Image;
    Mat result = new Mat(h, w, src.type());
    int[] across = new int[h * stride], sums = new int[stride], xs = Border(w, kw), ys = Border(h, kh);
    for (int row = 0; row < h * stride; row += stride) {
      for (int c = 0; c < n; c++) {
        int sum = 0;
        for (int k = 0; k < kw; k++) {
          sum += s[row + xs[k] * n + c];
        }
        for (int x = 0, at = row + c; x < w; x++, at += n) {
          across[at] = sum;
          sum += x + 1 < w ? s[row + xs[x + kw] * n + c] - s[row + xs[x] * n + c] : 0;
        }
      }
    }
    for (int y = -kh; h > 0 && y < h; y++) {
      for (int q = 0; q < stride; q++) {
        if (y < 0) {
          sums[q] += across[ys[y + kh] * stride + q];
        } else {
          result.bytes[y * stride + q] = (byte)((sums[q] + area / 2) / area);
          sums[q] += y + 1 < h ? across[ys[y + kh] * stride + q] - across[ys[y] * stride + q] : 0;
        }
      }
    }
    dst.Take(result);
  }

  /// <summary>
  /// A filled disc (distance at most radius) when thickness is negative, else the ring where
  /// radius - thickness / 2 &lt;= distance &lt; radius + thickness / 2.
  /// </summary>
  public static void circle(Mat img, Point center, int radius, Scalar color, int thickness) {
    int cx = (int)center.x, cy = (int)center.y, reach = radius + Math.Max(thickness, 0);
    for (int y = Math.Max(cy - reach, 0); y <= Math.Min(cy + reach, img.rows() - 1); y++) {
      for (int x = Math.Max(cx - reach, 0); x <= Math.Min(cx + reach, img.cols() - 1); x++) {
        double d = Math.Sqrt((x - cx) * (x - cx) + (y - cy) * (y - cy));
        if (thickness < 0 ? d <= radius : d >= radius - thickness / 2.0 && d < radius + thickness / 2.0) {
          Paint(img, x, y, color);
        }
      }
    }
  }

  /// <summary>Paints the pixels within thickness / 2 of the segment (round ends).</summary>
  public static void line(Mat img, Point pt1, Point pt2, Scalar color, int thickness) {
    int ax = (int)pt1.x, ay = (int)pt1.y, bx = (int)pt2.x, by = (int)pt2.y, reach = Math.Max(thickness, 1);
    double r = Math.Max(thickness, 1) / 2.0, dx = bx - ax, dy = by - ay, len2 = Math.Max(dx * dx + dy * dy, 1e-9);
    for (int y = Math.Max(Math.Min(ay, by) - reach, 0); y <= Math.Min(Math.Max(ay, by) + reach, img.rows() - 1); y++) {
      for (int x = Math.Max(Math.Min(ax, bx) - reach, 0); x <= Math.Min(Math.Max(ax, bx) + reach, img.cols() - 1); x++) {
        double t = Math.Clamp(((x - ax) * dx + (y - ay) * dy) / len2, 0, 1), ex = ax + t * dx - x, ey = ay + t * dy - y;
        if (ex * ex + ey * ey <= r * r) {
          Paint(img, x, y, color);
        }
      }
    }
  }

  /// <summary>Bilinear sample of s (w x h, n channels) at (x, y) into d[at..]; neighbours outside count as 0.</summary>
  private static void Sample(byte[] s, int w, int h, int n, double x, double y, byte[] d, int at) {
    if (!(x > -1 && y > -1 && x < w && y < h)) {
      return;
    }
    int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
    double fx = x - x0, fy = y - y0;
    for (int c = 0; c < n; c++) {
      double v = 0;
      for (int k = 0; k < 4; k++) {
        int px = x0 + (k & 1), py = y0 + (k >> 1);
        if (px >= 0 && py >= 0 && px < w && py < h) {
          v += ((k & 1) == 1 ? fx : 1 - fx) * (k > 1 ? fy : 1 - fy) * s[(py * w + px) * n + c];
        }
      }
      d[at + c] = Mat.Saturate(v);
    }
  }

  /// <summary>The source index of each of the n + k - 1 positions a k-wide kernel visits, reflect-101.</summary>
  private static int[] Border(int n, int k) {
    int[] result = new int[n + k - 1];
    for (int i = 0; i < result.Length; i++) {
      int p = i - k / 2;
      while (n > 1 && (p < 0 || p >= n)) {
        p = p < 0 ? -p : 2 * n - 2 - p;
      }
      result[i] = n > 1 ? p : 0;
    }
    return result;
  }

  private static void Paint(Mat img, int x, int y, Scalar color) {
    for (int c = 0; c < img.Channels; c++) {
      img.Image[(y * img.cols() + x) * img.Channels + c] = Mat.Saturate(c < 4 ? color.val[c] : 0);
    }
  }
}
}
