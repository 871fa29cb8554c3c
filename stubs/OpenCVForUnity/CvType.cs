// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
public static class CvType {
  public const int CV_8UC1 = 0;
  public const int CV_8UC3 = 16;
  public const int CV_8UC4 = 24;
  public const int CV_32FC2 = 13;
  internal const int CV_64FC1 = 6;
  internal const int CV_32SC2 = 12;
  internal const int CV_32FC4 = 29;
  internal const int CV_32FC7 = 53;
}
}
