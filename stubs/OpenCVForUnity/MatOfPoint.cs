// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class MatOfPoint : Mat {
  public MatOfPoint(params Point[] a) { throw new NotImplementedException(); }
}
}
