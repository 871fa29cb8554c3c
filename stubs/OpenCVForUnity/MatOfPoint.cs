// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
/// <summary>Integer points, N x 1 CV_32SC2; coordinates are truncated as the Java binding does.</summary>
public class MatOfPoint : Mat {
  public MatOfPoint(params Point[] a) : base(a.Length, 1, CvType.CV_32SC2) {
    for (int i = 0; i < a.Length; i++) {
      values[2 * i] = (int)a[i].x;
      values[2 * i + 1] = (int)a[i].y;
    }
  }
}
}
