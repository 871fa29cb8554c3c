// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
public class DMatch {
  public int queryIdx;
  public int trainIdx;
  public float distance;
}
}
