// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public static class Imgproc {
  public const int INTER_CUBIC = 2;
  public static void resize(Mat src, Mat dst, Size dsize) { throw new NotImplementedException(); }
  public static Mat getPerspectiveTransform(Mat src, Mat dst) { throw new NotImplementedException(); }
  public static void warpPerspective(Mat src, Mat dst, Mat M, Size dsize) { throw new NotImplementedException(); }
  public static void warpAffine(Mat src, Mat dst, Mat M, Size dsize, int flags) { throw new NotImplementedException(); }
  public static Mat getRotationMatrix2D(Point center, double angle, double scale) { throw new NotImplementedException(); }
  public static void fillConvexPoly(Mat img, MatOfPoint points, Scalar color) { throw new NotImplementedException(); }
  public static void blur(Mat src, Mat dst, Size ksize) { throw new NotImplementedException(); }
  public static void circle(Mat img, Point center, int radius, Scalar color, int thickness) { throw new NotImplementedException(); }
  public static void line(Mat img, Point pt1, Point pt2, Scalar color, int thickness) { throw new NotImplementedException(); }
}
}
