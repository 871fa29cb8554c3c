// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class DescriptorMatcher : IDisposable {
  public const int BRUTEFORCE_HAMMINGLUT = 5;
  public static DescriptorMatcher create(int matcherType) { throw new NotImplementedException(); }
  public void match(Mat queryDescriptors, Mat trainDescriptors, MatOfDMatch matches) { throw new NotImplementedException(); }
  public void Dispose() { throw new NotImplementedException(); }
}
}
