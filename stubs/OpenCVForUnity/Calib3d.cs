// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public static class Calib3d {
  public const int RANSAC = 8;
  public static Mat findHomography(MatOfPoint2f srcPoints, MatOfPoint2f dstPoints, int method, double ransacReprojThreshold) { throw new NotImplementedException(); }
}
}
