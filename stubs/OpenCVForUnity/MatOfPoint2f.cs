// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
/// <summary>Float points, N x 1 CV_32FC2 (empty when made without points).</summary>
public class MatOfPoint2f : Mat {
  public MatOfPoint2f() {
  }

  public MatOfPoint2f(params Point[] a) : base(a.Length, 1, CvType.CV_32FC2) {
    for (int i = 0; i < a.Length; i++) {
      put(i, 0, a[i].x, a[i].y);
    }
  }

  public Point[] toArray() {
    Point[] result = new Point[Length / 2];
    for (int i = 0; i < result.Length; i++) {
      result[i] = new Point(Get(2 * i), Get(2 * i + 1));
    }
    return result;
  }
}
}
