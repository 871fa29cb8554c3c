/*
 * Checks Helper's image arithmetic on small hand-built inputs: cropping raw bytes, clamping and
 * measuring rectangles, mapping points between rectangles, alpha blending of Mats, quarter-turn
 * rotation and orientation angles. Throughout, a RectOffset carries x, y, width and height in its
 * left, right, top and bottom fields.
 */
using ImageAndVideoPicker;
using OpenCVForUnity;
using UnityEngine;
using Xunit;

/// <summary>The image rules the composing rests on (Helper).</summary>
public class HelperTests {
  [Fact]
  public void CropBytesTakesTheRowsCountedFromTheBottom() {
    // 4x5 RGB24, stored bottom row first; each byte is 10 x stored row + column.
    byte[] data = new byte[4 * 5 * 3];
    for (int i = 0; i < data.Length; i++) {
      // Byte i lies in stored row i / 12, since a row is 4 pixels of 3 bytes, and in column i / 3
      // % 4.
      data[i] = (byte)(i / 12 * 10 + i / 3 % 4);
    }
    byte[] cut = Helper.CropBytes(data, new RectOffset(1, 1, 2, 2), 4, 5, TextureFormat.RGB24);
    // y 1 and height 2, counted from the top of 5 rows, select stored rows 5 − 1 − 2 = 2 and 3,
    // kept bottom first, and columns 1 and 2.
    Assert.Equal(new byte[] { 21, 21, 21, 22, 22, 22, 31, 31, 31, 32, 32, 32 }, cut);
    byte[] alpha = new byte[4 * 5];
    for (int i = 0; i < alpha.Length; i++) {
      alpha[i] = (byte)(i / 4 * 10 + i % 4);
    }
    Assert.Equal(new byte[] { 21, 22, 31, 32 }, Helper.CropBytes(alpha, new RectOffset(1, 1, 2, 2), 4, 5, TextureFormat.Alpha8));
  }

  [Theory]
  [InlineData(10, 10, 50, 50, 10, 10, 50, 50)]
  [InlineData(-10, 10, 50, 50, 0, 10, 40, 50)]
  [InlineData(80, -5, 50, 50, 80, 0, 20, 45)]
  [InlineData(-10, -10, 120, 120, 0, 0, 100, 100)]
  [InlineData(100, 10, 50, 50, 0, 0, 0, 0)]
  [InlineData(10, -60, 50, 50, 0, 0, 0, 0)]
  public void CheckRectBoundariesClampsToTheTexture(int x, int y, int w, int h, int cx, int cy, int cw, int ch) {
    // A rectangle partly outside the 100 by 100 texture is cut back to it, so (80, −5, 50, 50)
    // becomes (80, 0, 20, 45). One wholly outside, even one only touching the edge at x 100, comes
    // back all zero.
    RectOffset r = Helper.CheckRectBoundaries(x, y, w, h, 100, 100);
    Assert.Equal(new[] { cx, cy, cw, ch }, new[] { r.left, r.right, r.top, r.bottom });
  }

  [Fact]
  public void PointsToRectFloorsTheOriginAndTheSize() {
    RectOffset r = Helper.PointsToRect(new[] { new Point(1.5, 2), new Point(4.2, 2.5), new Point(3, 7.9), new Point(2, 3) });
    // The size comes from the unrounded extents, 4.2 − 1.5 = 2.7 and 7.9 − 2 = 5.9, floored to 2
    // and 5, not from the floored corners.
    Assert.Equal(new[] { 1, 2, 2, 5 }, new[] { r.left, r.right, r.top, r.bottom });
  }

  [Fact]
  public void MergeMatsWithBoundariesClipsAndBlendsByAlpha() {
    Mat foreground = new Mat(3, 3, CvType.CV_8UC4);
    foreground.put(0, 0, 200, 0, 0, 255, 200, 0, 0, 128, 200, 0, 0, 0);
    foreground.put(1, 0, 0, 200, 0, 255, 0, 200, 0, 255, 0, 200, 0, 255);
    foreground.put(2, 0, 0, 0, 200, 255, 0, 0, 200, 255, 0, 0, 200, 255);
    Mat four = new Mat(2, 2, CvType.CV_8UC4, new Scalar(100, 100, 100, 50));
    // The 3 by 3 foreground sits at x −1, so background column 0 takes foreground column 1.
    Helper.MergeMatsWithBoundaries(-1, 0, four, foreground);
    // Foreground alpha 128 mixes about half and half: 200 with 100 gives 150, 0 with 100 gives 50,
    // and the result alpha is 255.
    Assert.Equal(new double[] { 150, 50, 50, 255 }, four.get(0, 0));
    // A fully transparent foreground pixel leaves the background as it was, its alpha 50 included.
    Assert.Equal(new double[] { 100, 100, 100, 50 }, four.get(0, 1));
    Assert.Equal(new double[] { 0, 200, 0, 255 }, four.get(1, 0));
    Mat three = new Mat(2, 2, CvType.CV_8UC3, new Scalar(100, 100, 100));
    // A three-channel background still blends by the foreground's alpha.
    Helper.MergeMatsWithBoundaries(1, 1, three, foreground);
    Assert.Equal(new double[] { 200, 0, 0 }, three.get(1, 1));
    Assert.Equal(new double[] { 100, 100, 100 }, three.get(0, 1));
  }

  [Fact]
  public void GetRelativePointsScalesEachCornerFromItsEdges() {
    Point[] points = Helper.GetRelativePoints(new RectOffset(10, 10, 20, 40), new[] { new Point(10, 10), new Point(30, 20), new Point(25, 50), new Point(12, 40) }, new RectOffset(0, 0, 40, 20));
    // Each point loses the first rectangle's origin (10, 10) and is scaled by 40 / 20 across and
    // 20 / 40 down, so (30, 20) maps to (40, 5).
    Assert.Equal(new[] { 0.0, 0, 40, 5, 30, 20, 4, 15 }, new[] { points[0].x, points[0].y, points[1].x, points[1].y, points[2].x, points[2].y, points[3].x, points[3].y });
  }

  [Fact]
  public void AreaIsTheSameEitherWayRound() {
    Point[] square = { new Point(0, 0), new Point(4, 0), new Point(4, 3), new Point(0, 3) };
    Assert.Equal(12, Helper.Area(square));
    System.Array.Reverse(square);
    // Reversing the corners flips the winding, yet the area stays a positive 12.
    Assert.Equal(12, Helper.Area(square));
  }

  [Fact]
  public void RotateTurnsTheContentAndSwapsTheSizeForQuarterTurns() {
    Mat image = new Mat(60, 100, CvType.CV_8UC4, new Scalar(0, 0, 0, 255));
    for (int y = 0; y < 10; y++) {
      for (int x = 0; x < 10; x++) {
        image.put(y, x, 255, 0, 0, 255);
      }
    }
    Mat clockwise = Helper.Rotate(image, ImageOrientation.Rotate90CW);
    // A quarter turn swaps the 100 by 60 size, and clockwise moves the top-left red square to the
    // top right.
    Assert.Equal(new[] { 60, 100 }, new[] { clockwise.cols(), clockwise.rows() });
    Assert.Equal(255, clockwise.get(4, 54)[0]);
    Assert.Equal(0, clockwise.get(4, 4)[0]);
    Mat half = Helper.Rotate(image, ImageOrientation.Rotate180);
    Assert.Equal(new[] { 100, 60 }, new[] { half.cols(), half.rows() });
    Assert.Equal(255, half.get(54, 94)[0]);
    Mat square = Helper.Rotate(image.submat(0, 60, 0, 60), ImageOrientation.Rotate90CCW);
    Assert.Equal(new[] { 60, 60 }, new[] { square.cols(), square.rows() });
    Assert.Equal(255, square.get(54, 4)[0]);
  }

  [Fact]
  public void ImageOrientationToAngleTurnsClockwiseTheOtherWayAndIgnoresMirroring() {
    Assert.Equal(270, Helper.ImageOrientationToAngle(ImageOrientation.Rotate90CW));
    Assert.Equal(90, Helper.ImageOrientationToAngle(ImageOrientation.Rotate90CCW));
    Assert.Equal(270, Helper.ImageOrientationToAngle(ImageOrientation.Rotate90CWMirrored));
    Assert.Equal(180, Helper.ImageOrientationToAngle(ImageOrientation.Rotate180Mirrored));
    // Clockwise quarter turns map to 270 and anticlockwise ones to 90; mirrored orientations give
    // the same angle as plain ones.
    Assert.Equal(0, Helper.ImageOrientationToAngle(ImageOrientation.Up));
  }
}
