// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
public class KeyPoint {
  public Point pt;
}
}
