// OpenCV binding replacement: own managed code written from the app's calls.
using System.Collections.Generic;

namespace OpenCVForUnity {
/// <summary>Matches, N x 1 CV_32FC4: queryIdx, trainIdx, imgIdx, distance.</summary>
public class MatOfDMatch : Mat {
  public MatOfDMatch() {
  }

  public List<DMatch> toList() {
    List<DMatch> result = new List<DMatch>();
    for (int i = 0; i < Length; i += 4) {
      result.Add(new DMatch { queryIdx = (int)Get(i), trainIdx = (int)Get(i + 1), distance = (float)Get(i + 3) });
    }
    return result;
  }
}
}
