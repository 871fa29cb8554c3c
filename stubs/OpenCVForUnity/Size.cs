// OpenCV binding replacement: own managed code written from the app's calls.
namespace OpenCVForUnity {
public class Size {
  public double width;
  public double height;

  public Size(double width, double height) {
    this.width = width;
    this.height = height;
  }
}
}
