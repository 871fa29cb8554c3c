// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
public class Mat : IDisposable {
  public Mat() { throw new NotImplementedException(); }
  public Mat(int rows, int cols, int type) { throw new NotImplementedException(); }
  public Mat(int rows, int cols, int type, Scalar s) { throw new NotImplementedException(); }
  public int cols() { throw new NotImplementedException(); }
  public int rows() { throw new NotImplementedException(); }
  public int type() { throw new NotImplementedException(); }
  public int put(int row, int col, params double[] data) { throw new NotImplementedException(); }
  public double[] get(int row, int col) { throw new NotImplementedException(); }
  public int get(int row, int col, byte[] data) { throw new NotImplementedException(); }
  public Mat clone() { throw new NotImplementedException(); }
  public Mat submat(int rowStart, int rowEnd, int colStart, int colEnd) { throw new NotImplementedException(); }
  public Mat submat(Rect roi) { throw new NotImplementedException(); }
  public void copyTo(Mat m) { throw new NotImplementedException(); }
  public void copyTo(Mat m, Mat mask) { throw new NotImplementedException(); }
  public void release() { throw new NotImplementedException(); }
  public void Dispose() { throw new NotImplementedException(); }
}
}
