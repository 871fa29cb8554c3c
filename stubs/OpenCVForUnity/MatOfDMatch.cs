// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity {
public class MatOfDMatch : Mat {
  public MatOfDMatch() { throw new NotImplementedException(); }
  public List<DMatch> toList() { throw new NotImplementedException(); }
}
}
