// OpenCV binding replacement: own managed code written from the app's calls.
using System.Collections.Generic;

namespace OpenCVForUnity {
/// <summary>
/// Keypoints, N x 1 with OpenCV's 7 float channels: x, y, size, angle (degrees), response, octave,
/// class id.
/// </summary>
public class MatOfKeyPoint : Mat {
  public MatOfKeyPoint() {
  }

  public List<KeyPoint> toList() {
    List<KeyPoint> result = new List<KeyPoint>();
    for (int i = 0; i < Length; i += 7) {
      result.Add(new KeyPoint { pt = new Point(Get(i), Get(i + 1)) });
    }
    return result;
  }
}
}
