// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public static class Core {
  /// <summary>Mirrors src into dst (in place is fine): 0 reverses the rows, a positive code the columns, a negative code both.</summary>
  public static void flip(Mat src, Mat dst, int flipCode) {
    int rows = src.rows(), cols = src.cols(), n = src.Channels, stride = cols * n;
    Mat result = new Mat(rows, cols, src.type());
    for (int y = 0; y < rows; y++) {
      int from = flipCode > 0 ? y : rows - 1 - y;
      if (flipCode == 0) {
        Array.Copy(src.Data, from * stride, result.Data, y * stride, stride);
        continue;
      }
      for (int x = 0; x < cols; x++) {
        Array.Copy(src.Data, from * stride + (cols - 1 - x) * n, result.Data, y * stride + x * n, n);
      }
    }
    dst.Take(result);
  }

  /// <summary>Maps each 2-channel point of src through the 3x3 matrix m, dividing by w (0 when w is 0).</summary>
  public static void perspectiveTransform(Mat src, Mat dst, Mat m) {
    double[] h = Solver.Matrix(m);
    if (src.Channels != 2) {
      throw new ArgumentException("perspectiveTransform: 2-channel points are needed.");
    }
    Mat result = new Mat(src.rows(), src.cols(), src.type());
    for (int i = 0; i < src.Length; i += 2) {
      double x = src.Get(i), y = src.Get(i + 1);
      double w = h[6] * x + h[7] * y + h[8];
      w = Math.Abs(w) > double.Epsilon ? 1 / w : 0;
      result.Set(i, (h[0] * x + h[1] * y + h[2]) * w);
      result.Set(i + 1, (h[3] * x + h[4] * y + h[5]) * w);
    }
    dst.Take(result);
  }
}
}
