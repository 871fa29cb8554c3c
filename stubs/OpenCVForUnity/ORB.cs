// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class ORB : IDisposable {
  public const int HARRIS_SCORE = 0;
  public static ORB create(int nfeatures, float scaleFactor, int nlevels, int edgeThreshold, int firstLevel, int WTA_K, int scoreType, int patchSize, int fastThreshold) { throw new NotImplementedException(); }
  public void detect(Mat image, MatOfKeyPoint keypoints, Mat mask) { throw new NotImplementedException(); }
  public void Dispose() { throw new NotImplementedException(); }
}
}
