// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
public class Point {
  public double x;
  public double y;

  public Point(double x, double y) {
    this.x = x;
    this.y = y;
  }
}
}
