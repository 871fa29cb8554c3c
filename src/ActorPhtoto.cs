/*
 * Places one sticker in the output frames. The constructor rotates the sticker's four corner
 * points about their centroid and takes their bounding box. It then stores the corners relative to
 * that box as a perspective target. GetMat warps the controller's frame for a given index into
 * that box through Helper.PerspectiveCrop, and the box origin tells the caller where to merge the
 * result. When the controller's BlurFactor is positive, a square blur box centred in the sticker
 * box is also derived.
 */
using UnityEngine;
using OpenCVForUnity;

public class ActorPhtoto
{
    private RectOffset _stickerRect;
    private RectOffset _blurRect;

    private Point[] _stickerPoints;
    private Mat _dstMat;
    /// <summary>
    /// Rotation in degrees; GetRotatePoints turns the points by its negative.
    /// </summary>
    private double _angle;

    public ActorPhtoto(StickerController stickerController, Point[] stickerPoints, double angle)
    {
        _angle = angle;
        StickerC = stickerController;
        // Rotation must come first, because both the bounding box and the destination corners are
        // built from the rotated points.
        _stickerPoints = GetRotatePoints(stickerPoints);
        // The RectOffset fields are reused as a box: left and right hold x and y, top and bottom
        // hold width and height, as GetDstMat and MergeMatsWithBoundaries use them.
        _stickerRect = Helper.PointsToRect(_stickerPoints);
        // With BlurFactor zero or below, _blurRect stays null; CPhoto.DrawBlurs checks the same
        // condition before reading BlurRect.
        if (StickerC.BlurFactor > 0)
        {
            // The blur square's side is the larger box side divided by BlurFactor, rounded up, and
            // it is offset by half the leftover so it sits centred. Example: a 100x60 box with
            // BlurFactor 4 gives a side of 25, an x offset of ceil(37.5)=38 and a y offset of
            // ceil(17.5)=18.
            int extend = Mathf.CeilToInt((float)Mathf.Max(_stickerRect.top, _stickerRect.bottom) / StickerC.BlurFactor);
            _blurRect = new RectOffset(
                _stickerRect.left + Mathf.CeilToInt((_stickerRect.top - extend) / 2f),
                _stickerRect.right + Mathf.CeilToInt((_stickerRect.bottom - extend) / 2f),
                extend, extend);
        }
        _dstMat = GetDstMat(_stickerRect, _stickerPoints);
    }

    public Mat GetMat(int index)
    {
        // The box width and height size the warped output so it matches the box-relative corners
        // held in _dstMat.
        return Helper.PerspectiveCrop(StickerC.GetMat(index), StickerC.SourceMat, _dstMat, _stickerRect.top, _stickerRect.bottom);
    }

    public RectOffset StickerRect
    {
        get { return _stickerRect; }
    }

    public RectOffset BlurRect
    {
        get { return _blurRect; }
    }

    public StickerController StickerC
    {
        get;
        set;
    }

    private Mat GetDstMat(RectOffset enclosedRect, Point[] points)
    {
        Mat dstMat = new Mat(4, 1, CvType.CV_32FC2);
        // Subtracting the box origin puts each corner in the box's own coordinates, keeping the
        // input order, as two-channel float entries.
        dstMat.put(0, 0,
            points[0].x - enclosedRect.left, points[0].y - enclosedRect.right,
            points[1].x - enclosedRect.left, points[1].y - enclosedRect.right,
            points[2].x - enclosedRect.left, points[2].y - enclosedRect.right,
            points[3].x - enclosedRect.left, points[3].y - enclosedRect.right);
        return dstMat;
    }

    private Point[] GetRotatePoints(Point[] squaredCorners)
    {
        // The centre is the mean of the first four points, so at least four are required and any
        // further points are ignored.
        Vector2 center = new Vector2(
                (float)(squaredCorners[0].x + squaredCorners[1].x + squaredCorners[2].x + squaredCorners[3].x) / 4,
                (float)(squaredCorners[0].y + squaredCorners[1].y + squaredCorners[2].y + squaredCorners[3].y) / 4);

        Vector2[] diffs = new Vector2[4]{  new Vector2((float)squaredCorners[0].x, (float)squaredCorners[0].y) - center,
                                           new Vector2((float)squaredCorners[1].x, (float)squaredCorners[1].y) - center,
                                           new Vector2((float)squaredCorners[2].x, (float)squaredCorners[2].y) - center,
                                           new Vector2((float)squaredCorners[3].x, (float)squaredCorners[3].y) - center};
        // Each offset from the centre is turned by -_angle degrees about the z axis, and adding
        // the centre back gives the rotated corners.
        Quaternion quaternion = Quaternion.Euler(0, 0, (float)-_angle);
        Vector2[] rotatedDiffs = new Vector2[4]{quaternion *(Vector3)diffs[0],
                                        quaternion *(Vector3)diffs[1],
                                        quaternion *(Vector3)diffs[2],
                                        quaternion *(Vector3)diffs[3]};
        Vector2[] targetCorners = new Vector2[4]{   rotatedDiffs[0]+center,
                                                   rotatedDiffs[1]+center,
                                                   rotatedDiffs[2]+center,
                                                   rotatedDiffs[3]+center};

        return new Point[4]{   new Point(targetCorners[0].x, targetCorners[0].y),
                                           new Point(targetCorners[1].x, targetCorners[1].y),
                                           new Point(targetCorners[2].x, targetCorners[2].y),
                                           new Point(targetCorners[3].x, targetCorners[3].y)};
    }

    public void ClearStickerMat()
    {
        // CPhoto.GetStickerBy can hand the same controller to several actors, so this call reaches
        // a controller that other actors may still use.
        StickerC.UnloadMat();
    }
}
