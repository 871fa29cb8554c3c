// OpenCV binding replacement: own managed code written from the app's calls.
using System;

namespace OpenCVForUnity {
/// <summary>
/// A rows x cols matrix with OpenCV's type numbers (depth + 8 x (channels - 1)). 8-bit Mats keep
/// bytes, top row first; 32S, 32F and 64F keep doubles, rounded to the depth when written. New Mats
/// are zero-filled.
/// </summary>
public class Mat : IDisposable {
  internal byte[] bytes;
  internal double[] values;
  private int _rows;
  private int _cols;
  private int _type;

  public Mat() {
  }

  public Mat(int rows, int cols, int type) {
    Create(rows, cols, type);
  }

  /// <summary>Sets channel c of every element to s.val[c].</summary>
  public Mat(int rows, int cols, int type, Scalar s) : this(rows, cols, type) {
    for (int i = 0; i < Length; i++) {
      Set(i, i % Channels < 4 ? s.val[i % Channels] : 0);
    }
  }

  internal int Channels {
    get { return (_type >> 3) + 1; }
  }

  /// <summary>The number of values (elements x channels).</summary>
  internal int Length {
    get { return _rows * _cols * Channels; }
  }

  internal Array Data {
    get { return bytes != null ? bytes : values; }
  }

  /// <summary>The bytes of an 8-bit Mat, which the image functions need.</summary>
  internal byte[] Image {
    get { return bytes ?? throw new NotSupportedException("An 8-bit Mat is needed."); }
  }

  public int cols() {
    return _cols;
  }

  public int rows() {
    return _rows;
  }

  public int type() {
    return _type;
  }

  /// <summary>
  /// Writes the values one after another from channel 0 of (row, col) on, across the columns and
  /// then the rows, up to the end of the Mat. Returns how many were written.
  /// </summary>
  public int put(int row, int col, params double[] data) {
    int at = Index(row, col), count = Math.Min(data.Length, Length - at);
    for (int i = 0; i < count; i++) {
      Set(at + i, data[i]);
    }
    return count;
  }

  /// <summary>The channels of the element at (row, col).</summary>
  public double[] get(int row, int col) {
    int at = Index(row, col);
    double[] result = new double[Channels];
    for (int c = 0; c < result.Length; c++) {
      result[c] = bytes != null ? bytes[at + c] : values[at + c];
    }
    return result;
  }

  /// <summary>Copies the bytes from (row, col) on into data; returns how many were copied.</summary>
  public int get(int row, int col, byte[] data) {
    int at = Index(row, col), count = Math.Min(data.Length, Image.Length - at);
    Buffer.BlockCopy(bytes, at, data, 0, count);
    return count;
  }

  public Mat clone() {
    Mat m = new Mat();
    m.Take(this);
    m.bytes = (byte[])bytes?.Clone();
    m.values = (double[])values?.Clone();
    return m;
  }

  /// <summary>A copy (not a view) of rows rowStart..rowEnd-1, columns colStart..colEnd-1.</summary>
  public Mat submat(int rowStart, int rowEnd, int colStart, int colEnd) {
    if (rowStart < 0 || colStart < 0 || rowEnd > _rows || colEnd > _cols || rowStart > rowEnd || colStart > colEnd) {
      throw new ArgumentOutOfRangeException("submat: the region leaves the Mat.");
    }
    Mat m = new Mat(rowEnd - rowStart, colEnd - colStart, _type);
    int n = Channels;
    for (int y = rowStart; y < rowEnd; y++) {
      Array.Copy(Data, (y * _cols + colStart) * n, m.Data, (y - rowStart) * m._cols * n, m._cols * n);
    }
    return m;
  }

  public Mat submat(Rect roi) {
    return submat(roi.y, roi.y + roi.height, roi.x, roi.x + roi.width);
  }

  public void copyTo(Mat m) {
    m.Take(clone());
  }

  /// <summary>
  /// Copies the elements where the 8-bit one-channel mask is non-zero; the rest of m is kept (m is
  /// first made zero-filled when its size or type differ).
  /// </summary>
  public void copyTo(Mat m, Mat mask) {
    if (mask.bytes == null || mask.Channels != 1 || mask._rows != _rows || mask._cols != _cols) {
      throw new ArgumentException("copyTo: the mask must be 8-bit, one channel, of the same size.");
    }
    m.Create(_rows, _cols, _type);
    int n = Channels;
    for (int p = 0; p < mask.bytes.Length; p++) {
      if (mask.bytes[p] != 0) {
        Array.Copy(Data, p * n, m.Data, p * n, n);
      }
    }
  }

  public void release() {
    Take(new Mat());
  }

  public void Dispose() {
    release();
  }

  /// <summary>Makes this a zero-filled rows x cols Mat of the type, unless it is one already.</summary>
  internal void Create(int rows, int cols, int type) {
    if (rows == _rows && cols == _cols && type == _type && Data != null) {
      return;
    }
    int depth = type & 7;
    if (rows < 0 || cols < 0 || (depth > 0 && depth < 4) || depth > 6) {
      throw new NotSupportedException("Mat: unsupported size or type " + type + ".");
    }
    _rows = rows;
    _cols = cols;
    _type = type;
    bytes = depth == 0 ? new byte[Length] : null;
    values = depth == 0 ? null : new double[Length];
  }

  /// <summary>Makes this Mat hold m's size, type and data (how results reach output Mats).</summary>
  internal void Take(Mat m) {
    _rows = m._rows;
    _cols = m._cols;
    _type = m._type;
    bytes = m.bytes;
    values = m.values;
  }

  internal double Get(int i) {
    return bytes != null ? bytes[i] : values[i];
  }

  /// <summary>Stores v rounded to the depth (bytes also saturated), as OpenCV's saturate_cast.</summary>
  internal void Set(int i, double v) {
    if (bytes != null) {
      bytes[i] = Saturate(v);
    } else {
      values[i] = (_type & 7) == 6 ? v : (_type & 7) == 5 ? (float)v : Math.Round(v);
    }
  }

  /// <summary>A copy of all values as doubles.</summary>
  internal double[] Values() {
    double[] result = new double[Length];
    for (int i = 0; i < result.Length; i++) {
      result[i] = Get(i);
    }
    return result;
  }

  internal static byte Saturate(double v) {
    return v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)Math.Round(v);
  }

  private int Index(int row, int col) {
    if ((uint)row >= (uint)_rows || (uint)col >= (uint)_cols) {
      throw new ArgumentOutOfRangeException("Mat: (" + row + ", " + col + ") is outside.");
    }
    return (row * _cols + col) * Channels;
  }
}
}
