/*
 * Turns a list of captured frame images into frames with tracked stickers drawn in. Add saves each
 * frame that differs from the one before it to disk and recomputes the frame rate, and
 * InitializeResultList loads those images back as Mats. For each actor added with AddActor,
 * GenerateRawPoints matches ORB descriptors from frame to frame and fits a homography. It keeps a
 * sticker quad only when its area stays near the last one. DrawActors smooths the quads over time
 * and merges each sticker into its frame, so the calls run in that order, and Dispose deletes the
 * saved images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OpenCVForUnity;
using UnityEngine;

public class CMovie : IDisposable
{
    /// <summary>
    /// Saved frame images are named with this prefix followed by their index, counting from 0.
    /// </summary>
    public const string KTextureFilePrefix = "TrickPics_texture_";
    private int _textureWidth;
    private int _textureHeight;
    /// <summary>
    /// Static, so every instance shares it; Dispose deletes saved files 0 through this value.
    /// </summary>
    public static int TextureCount = 0;
    public List<Actor> ActorList { get; set; }
    public List<Mat> ResultList { get; set; }
    public List<StickerController> StickerList { get; set; }
    /// <summary>
    /// The constructor recreates the detector and extractor and Dispose frees them, so a second
    /// instance replaces the first one's objects.
    /// </summary>
    public static ORB Detector;
    public static DescriptorExtractor Extractor;
    private DescriptorMatcher _matcher;
    private float _fPS;

    /// <summary>
    /// Scratch buffers reused by every GeneratePoints call; _H holds the last fitted homography
    /// until the next call or Dispose.
    /// </summary>
    private MatOfDMatch _matches = new MatOfDMatch();
    private List<DMatch> _matchesList;
    private List<DMatch> _goodMatchesList;
    private Mat _H;
    /// <summary>
    /// Set at the end of Add to eight percent of the frame width and height, and passed to each new
    /// Actor.
    /// </summary>
    public static float TextureWidthDelta { get; set; }
    public static float TextureHeightDelta { get; set; }

    public CMovie(float fPS)
    {
        _fPS = fPS;
        ActorList = new List<Actor>();
        ResultList = new List<Mat>();
        StickerList = new List<StickerController>();
        // Brute-force Hamming matching fits the binary descriptors ORB produces.
        _matcher = DescriptorMatcher.create(DescriptorMatcher.BRUTEFORCE_HAMMINGLUT);
        // ORB with up to 100000 features, scale factor 1.2, 8 pyramid levels, edge threshold 15,
        // first level 0, WTA_K 2, Harris scoring, patch size 31 and FAST threshold 5.
        Detector = ORB.create(100000, 1.2f, 8, 15, 0, 2, ORB.HARRIS_SCORE, 31, 5);
        Extractor = DescriptorExtractor.create(DescriptorExtractor.ORB);
    }

    /// <summary>
    /// Coroutine that yields once per input frame and reports progress as (frame index, frame
    /// count).
    /// </summary>
    public IEnumerator Add(TextureFormat format, List<byte[]> byteList, RectOffset cutRectOffset,
        int originalTextureWidth, int originalTextureHeigh,
        Action<int, int> resumeCallBack, Action<bool> finishCallBack)
    {
        var index = 0;
        for (int i = 0; i < byteList.Count; i++)
        {
            var equal = false;
            // Only neighbours are compared, so a run of identical frames collapses to one saved
            // image, while a frame that recurs later is saved again.
            if (i > 0)
                equal = Helper.UnsafeCompare(byteList[i], byteList[i - 1]);
            if (!equal)
            {
                Helper.SaveTexture(byteList[i], index, cutRectOffset, originalTextureWidth, originalTextureHeigh, format);
                index++;
            }
            resumeCallBack(i, byteList.Count);
            yield return null;

        }

        // The new rate keeps the clip's duration. For example, 60 input frames at FPS 30 last 2 s;
        // if 41 distinct frames were saved, index is 41, TextureCount is 40 and FPS becomes
        // floor(40 / 2) = 20, written back to the shared setting.
        TextureCount = index - 1;
        var timeBefore = byteList.Count / ScenesPassingValues.FPS;
        ScenesPassingValues.FPS = Mathf.FloorToInt(TextureCount / timeBefore);
        _fPS = ScenesPassingValues.FPS;

        // The caller's byte arrays are dropped and a collection is forced once the images are on
        // disk.
        for (int i = byteList.Count - 1; i >= 0; i--)
            byteList[i] = null;

        byteList.Clear();
        byteList = null;
        GC.Collect();
        // Frame size is read from the top and bottom fields of cutRectOffset. AddActor and
        // InitializeResultList use it afterwards.
        _textureWidth = cutRectOffset.top;
        _textureHeight = cutRectOffset.bottom;
        TextureWidthDelta = _textureWidth * 0.08F;
        TextureHeightDelta = _textureHeight * 0.08F;
        finishCallBack(true);
        yield return null;
    }

    /// <summary>
    /// Releases the native OpenCV objects, disposes the result Mats through ClearGenerated and
    /// deletes saved images 0 through TextureCount.
    /// </summary>
    public void Dispose()
    {
        _matcher.Dispose();
        _matches.Dispose();
        if (_H != null)
            _H.Dispose();
        ClearGenerated();
        ActorList = null;
        ResultList = null;
        for (var a = 0; a <= TextureCount; a++)
            Helper.removImageFromDisk(KTextureFilePrefix + a);
        Detector.Dispose();
        Extractor.Dispose();
    }

    /// <summary>
    /// Each result Mat is disposed before the list is cleared, while actors and sticker controllers
    /// are only removed from their lists.
    /// </summary>
    public void ClearGenerated()
    {
        ActorList.Clear();
        for (var a = ResultList.Count - 1; a >= 0; a--)
        {
            ResultList[a].Dispose();
        }
        ResultList.Clear();
        StickerList.Clear();
    }

    /// <summary>
    /// The sticker is looked up by folder name in StickerList, so it must be added there first;
    /// with no match the Actor receives null.
    /// </summary>
    public void AddActor(string resourceTextureFolder, Point[] initialSampledPoints)
    {
        ActorList.Add(new Actor(GetStickerBy(resourceTextureFolder), 0, 1, initialSampledPoints, _textureWidth, _textureHeight, TextureWidthDelta, TextureHeightDelta));
    }

    /// <summary>
    /// Loads frames 0 to TextureCount - 1 from disk as 4-channel 8-bit Mats, one per yield, into
    /// ResultList in frame order.
    /// </summary>
    public IEnumerator InitializeResultList(Action<int, int> resumeCallBack, Action<bool> finishCallBack)
    {
        var i = 0;
        while (i < TextureCount)
        {
            ResultList.Add(Helper.getMatFromDisk(KTextureFilePrefix + i, _textureWidth, _textureHeight, CvType.CV_8UC4));
            resumeCallBack(i, TextureCount);
            yield return null;
            i++;
        }

        finishCallBack(true);

        yield return null;
    }

    /// <summary>
    /// For each actor, walks frames 1 to TextureCount - 1 and builds the next CTexture from points
    /// tracked out of the previous one. sampledIndex carries over from frame to frame, so the
    /// reference frame only moves forward.
    /// </summary>
    public IEnumerator GenerateRawPoints(StickersController sc, Action<int, int> resumeCallBack, Action<bool> finishCallBack)
    {
        var totalFrames = ActorList.Count * TextureCount;
        var i = 0;
        while (i < ActorList.Count)
        {
            var sampledIndex = 0;
            for (var j = 1; j < TextureCount; j++)
            {
                var points = GetRawPoints(j, ref sampledIndex, ActorList[i]);
                Point[] prevSampledRawPoints = ActorList[i].CTextureList[j - 1].SampledRawPoints;
                // The previous texture's first-pass data is released only after this frame's
                // points and its raw points have been taken.
                ActorList[i].CTextureList[j - 1].DisposeAfterFirstCalculations();
                if (j < TextureCount - 1)
                    ActorList[i].AddCTexture(j / _fPS, j, j + 1, points, prevSampledRawPoints);

                resumeCallBack(i * TextureCount + j, totalFrames);
                yield return null;
            }
            i++;
        }
        finishCallBack(true);
        yield return null;
    }


    /// <summary>
    /// Fits the previous frame's features against reference frames from sampledIndex upward. It
    /// stops when ValidatePolygon accepts the quad or the reference reaches the frame being
    /// created. On failure the previous raw points are reused, and on success the quad is shifted
    /// by the previous ToSampledRect. Because sampledIndex is passed by ref, the next frame starts
    /// where this search stopped.
    /// </summary>
    private Point[] GetRawPoints(int frameIndexToCreate, ref int sampledIndex, Actor actor)
    {
        var validSampledIndex = false;

        Point[] points;
        do
        {
            points = GeneratePoints(_matcher,
                     actor.CTextureList[frameIndexToCreate - 1].ToSampledHomography,
                     actor.CTextureList[sampledIndex].SampledHomography);
            validSampledIndex = ValidatePolygon(points, actor.CTextureList[frameIndexToCreate - 1].SampledArea);
            if (!validSampledIndex)
                sampledIndex = (sampledIndex + 1);
        } while (!validSampledIndex && sampledIndex < frameIndexToCreate);


        if (!validSampledIndex)
            points = actor.CTextureList[frameIndexToCreate - 1].SampledRawPoints;    // Keep last raw points
        else
        {
            var tsRect = actor.CTextureList[frameIndexToCreate - 1].ToSampledRect;    // Add offset to last ToSampled matrix is needed
            for (var k = 0; k < points.Count(); k++)
                points[k] = new Point(points[k].x + tsRect.left, points[k].y + tsRect.right);
        }
        return points;
    }


    /// <summary>
    /// Smooths each actor's four sticker corners over time in 15 passes, leaving the first and last
    /// textures fixed. Updates happen in place, so frame l already sees the smoothed frame l - 1
    /// from the same pass. Rect offsets are rebuilt from the final corners.
    /// </summary>
    public void CatmullClarkFilter()
    {
        var times = 15;
        for (var j = 0; j < ActorList.Count; j++)
        {
            for (var i = 0; i < times; i++)
            {
                for (var l = 1; l < ActorList[j].CTextureList.Count - 1; l++)
                {
                    ActorList[j].CTextureList[l].PerspectiveStickerPoints = new[]{

                                CatmullClarkPoint(ActorList[j].CTextureList[l - 1].PerspectiveStickerPoints[0],
                                                  ActorList[j].CTextureList[l].PerspectiveStickerPoints[0],
                                                  ActorList[j].CTextureList[l + 1].PerspectiveStickerPoints[0]),
                                 CatmullClarkPoint(ActorList[j].CTextureList[l - 1].PerspectiveStickerPoints[1],
                                                  ActorList[j].CTextureList[l].PerspectiveStickerPoints[1],
                                                  ActorList[j].CTextureList[l + 1].PerspectiveStickerPoints[1]),
                                 CatmullClarkPoint(ActorList[j].CTextureList[l - 1].PerspectiveStickerPoints[2],
                                                  ActorList[j].CTextureList[l].PerspectiveStickerPoints[2],
                                                  ActorList[j].CTextureList[l + 1].PerspectiveStickerPoints[2]),
                                 CatmullClarkPoint(ActorList[j].CTextureList[l - 1].PerspectiveStickerPoints[3],
                                                  ActorList[j].CTextureList[l].PerspectiveStickerPoints[3],
                                                  ActorList[j].CTextureList[l + 1].PerspectiveStickerPoints[3])};
                }
            }
            for (var l = 1; l < ActorList[j].CTextureList.Count - 1; l++)
                ActorList[j].CTextureList[l].PerspectiveStickerRectOffset = Helper.PointsToRect(ActorList[j].CTextureList[l].PerspectiveStickerPoints);
        }
    }

    /// <summary>
    /// Works out per axis to (prev + 4 * point + next) / 6: for x values 0, 12, 0 the midpoints are
    /// 6 and 6, giving (6 + 12 + 6) / 3 = 8.
    /// </summary>
    private Point CatmullClarkPoint(Point prevPoint, Point point, Point nextPoint)
    {
        var a = new Point((prevPoint.x + point.x) / 2, (prevPoint.y + point.y) / 2);
        var b = new Point((point.x + nextPoint.x) / 2, (point.y + nextPoint.y) / 2);
        return new Point((a.x + point.x + b.x) / 3, (a.y + point.y + b.y) / 3);
    }

    /// <summary>
    /// Smooths first, then merges each actor's sticker Mat into every result frame except the last.
    /// Actors are disposed and the list emptied afterwards, so they cannot be drawn again.
    /// </summary>
    public IEnumerator DrawActors(StickersController sc, Action<int, int> resumeCallBack, Action<bool> finishCallBack)
    {
        CatmullClarkFilter();
        var totalActions = ActorList.Count * TextureCount;
        for (var i = 0; i < ActorList.Count; i++)
        {
            for (int j = 0; j < ResultList.Count - 1; j++)
            {

                Helper.MergeMatsWithBoundaries(ActorList[i].CTextureList[j].PerspectiveStickerRectOffset.left, ActorList[i].CTextureList[j].PerspectiveStickerRectOffset.right, ResultList[j], ActorList[i].CTextureList[j].PerspectiveStickerMat);
                ActorList[i].CTextureList[j].DisposeAfterSecondCalculations();
                resumeCallBack(i * ResultList.Count + j, totalActions);
                yield return null;
            }
            ActorList[i].Dispose();
        }

        ActorList.Clear();

        finishCallBack(true);

        yield return null;
    }

    /// <summary>
    /// Returns the first sticker whose folder matches exactly, or null.
    /// </summary>
    public StickerController GetStickerBy(string resourceTextureFolder)
    {
        return StickerList.FirstOrDefault(sc => sc.ResourceTextureFolder == resourceTextureFolder);
    }

    /// <summary>
    /// Keeps matches no farther than five times the best distance, with the best capped at 100:
    /// best 12 gives a cutoff of 60, and best 150 gives 500. It then fits a RANSAC homography with
    /// a 10-pixel threshold and returns null on no matches, fewer than 4 kept, or an exception. On
    /// success the query points are projected into trainHomography.PointMat, overwriting it.
    /// </summary>
    private Point[] GeneratePoints(DescriptorMatcher matcher, Homography trainHomography, Homography queryHomography)
    {
        matcher.match(queryHomography.Descriptors, trainHomography.Descriptors, _matches);
        _matchesList = _matches.toList();
        if (_matchesList.Count == 0)
            return null;    // Lost tracking

        var min_dist = _matchesList.Min(m => m.distance);

        min_dist = Mathf.Min(100, min_dist) * 5;

        _goodMatchesList = _matchesList.FindAll(m => m.distance <= min_dist);

        // A homography needs at least four point pairs.
        if (_goodMatchesList.Count < 4)
            return null;

        MatOfPoint2f srcPoints;
        MatOfPoint2f dstPoints;
        try
        { // Sometimes we get and exception 
            var pointsObject1 = new List<Point>();
            var pointsObject2 = new List<Point>();
            for (var i = 0; i < _goodMatchesList.Count; i++)
            {
                pointsObject1.Add(queryHomography.KeypointsList[_goodMatchesList[i].queryIdx].pt);
                pointsObject2.Add(trainHomography.KeypointsList[_goodMatchesList[i].trainIdx].pt);
            }

            srcPoints = new MatOfPoint2f(pointsObject1.ToArray());
            dstPoints = new MatOfPoint2f(pointsObject2.ToArray());

        }
        catch
        {
            return null;
        }

        // Frees the previous call's homography before replacing it.
        if (_H != null)
            _H.Dispose();
        _H = null;
        try
        {
            _H = Calib3d.findHomography(srcPoints, dstPoints, Calib3d.RANSAC, 10);
        }
        catch
        {
            srcPoints.Dispose();
            dstPoints.Dispose();
            return null;
        }


        Core.perspectiveTransform(queryHomography.PointMat, trainHomography.PointMat, _H);

        srcPoints.Dispose();
        dstPoints.Dispose();

        return trainHomography.PointMat.toArray();

    }

    /// <summary>
    /// Clamps each point in place into 0..rectWidth by 0..rectHeight; e.g. (-5, 700) in 640 by 480
    /// becomes (0, 480).
    /// </summary>
    public static void CheckPointsBoundaries(ref Point[] points, int rectWidth, int rectHeight)
    {
        for (var i = 0; i < points.Count(); i++)
        {
            if (points[i].x < 0)
                points[i].x = 0;
            else if (points[i].x > rectWidth)
                points[i].x = rectWidth;

            if (points[i].y < 0)
                points[i].y = 0;
            else if (points[i].y > rectHeight)
                points[i].y = rectHeight;
        }

    }

    /// <summary>
    /// Passes areas within 80% to 120% of lastArea, so with lastArea 1000, areas 800 to 1200 pass.
    /// Null points, which GeneratePoints returns on lost tracking, fail.
    /// </summary>
    private bool ValidatePolygon(Point[] points, double lastArea)
    {
        if (points == null)
            return false;

        var area = Helper.Area(points);
        if (area > lastArea * 1.2F) //None sense in perspective look
            return false;

        if (area < lastArea * 0.8F) //None sense in perspective look
            return false;

        return true;
    }


}
