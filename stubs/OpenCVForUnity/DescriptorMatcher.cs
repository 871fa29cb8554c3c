// OpenCV binding replacement: own managed code written from the app's calls.
using System;
using System.Numerics;

namespace OpenCVForUnity {
/// <summary>Brute-force matching of binary descriptors by Hamming distance (differing bits).</summary>
public class DescriptorMatcher : IDisposable {
  public const int BRUTEFORCE_HAMMINGLUT = 5;

  public static DescriptorMatcher create(int matcherType) {
    if (matcherType != BRUTEFORCE_HAMMINGLUT) {
      throw new NotSupportedException("DescriptorMatcher: only BRUTEFORCE_HAMMINGLUT is supported.");
    }
    return new DescriptorMatcher();
  }

  /// <summary>
  /// One match per query row: the train row at the smallest Hamming distance (the first on ties).
  /// Empty when either side is empty.
  /// </summary>
  public void match(Mat queryDescriptors, Mat trainDescriptors, MatOfDMatch matches) {
    int nq = queryDescriptors.rows(), nt = trainDescriptors.rows(), width = queryDescriptors.cols();
    if (nq == 0 || nt == 0) {
      matches.Take(new Mat());
      return;
    }
    if (trainDescriptors.cols() != width || queryDescriptors.Channels != 1) {
      throw new ArgumentException("match: both sides need one-channel rows of the same width.");
    }
    int words = (width + 7) / 8;
    ulong[] q = Words(queryDescriptors, words), t = Words(trainDescriptors, words);
    Mat result = new Mat(nq, 1, CvType.CV_32FC4);
    for (int i = 0; i < nq; i++) {
      int best = int.MaxValue, bestRow = 0;
      for (int j = 0; j < nt && best > 0; j++) {
        int d = 0;
        for (int k = 0; k < words; k++) {
          d += BitOperations.PopCount(q[i * words + k] ^ t[j * words + k]);
        }
        if (d < best) {
          best = d;
          bestRow = j;
        }
      }
      result.put(i, 0, i, bestRow, 0, best);
    }
    matches.Take(result);
  }

  public void Dispose() {
  }

  /// <summary>The rows packed into 64-bit words, zero-padded.</summary>
  private static ulong[] Words(Mat m, int words) {
    byte[] b = m.Image;
    ulong[] result = new ulong[m.rows() * words];
    for (int row = 0; row < m.rows(); row++) {
      Buffer.BlockCopy(b, row * m.cols(), result, row * words * 8, m.cols());
    }
    return result;
  }
}
}
