// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity {
public class MatOfKeyPoint : Mat {
  public MatOfKeyPoint() { throw new NotImplementedException(); }
  public List<KeyPoint> toList() { throw new NotImplementedException(); }
}
}
