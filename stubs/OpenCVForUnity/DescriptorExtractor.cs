// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class DescriptorExtractor : IDisposable {
  public const int ORB = 3;
  public static DescriptorExtractor create(int extractorType) { throw new NotImplementedException(); }
  public void compute(Mat image, MatOfKeyPoint keypoints, Mat descriptors) { throw new NotImplementedException(); }
  public void Dispose() { throw new NotImplementedException(); }
}
}
