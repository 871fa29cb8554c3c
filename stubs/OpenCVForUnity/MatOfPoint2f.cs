// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class MatOfPoint2f : Mat {
  public MatOfPoint2f() { throw new NotImplementedException(); }
  public MatOfPoint2f(params Point[] a) { throw new NotImplementedException(); }
  public Point[] toArray() { throw new NotImplementedException(); }
}
}
