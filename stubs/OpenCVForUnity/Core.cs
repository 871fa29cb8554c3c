// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public static class Core {
  public static void flip(Mat src, Mat dst, int flipCode) { throw new NotImplementedException(); }
  public static void perspectiveTransform(Mat src, Mat dst, Mat m) { throw new NotImplementedException(); }
}
}
