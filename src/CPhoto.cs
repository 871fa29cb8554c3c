/*
 * Builds an animated frame sequence by compositing stickers onto a saved source image. Add saves
 * the cut image to disk and records its size. InitializeResultList then loads one Mat per frame
 * from that file. DrawBlurs blurs each actor's blur box on every frame, and DrawActors warps each
 * actor's sticker frame and merges it at the actor's box. The coroutines yield after every step
 * and report progress as (done, total) before calling finishCallBack(true). StickerList must hold
 * the controllers before AddActor, and InitializeResultList must run before either draw pass.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using OpenCVForUnity;

public class CPhoto : System.IDisposable
{
    /// <summary>
    /// Static, so every new CPhoto overwrites the frame count seen by all code that reads it.
    /// </summary>
    public static int NumFrames = 0;
    public const string KTextureFilePrefix = "TrickPics_texture_";
    private List<ActorPhtoto> _actorList;
    private List<Mat> _resultList;
    private List<StickerController> _stickerList;
    private int _textureWidth;
    private int _textureHeight;
    private float _fPS;
    private float _duration;

    public CPhoto(float duration, float fPS)
    {
        _fPS = fPS;
        _duration = duration;
        // Frames are duration times fps, rounded up: 2.5 s at 12 fps gives 30, and 1.05 s at 10
        // fps gives ceil(10.5)=11.
        NumFrames = Mathf.CeilToInt(_duration * _fPS);
        _actorList = new List<ActorPhtoto>();
        _resultList = new List<Mat>();
        _stickerList = new List<StickerController>();
    }

    public List<ActorPhtoto> ActorList
    {
        get { return _actorList; }
    }

    public List<Mat> ResultList
    {
        get { return _resultList; }
    }

    public List<StickerController> StickerList
    {
        get { return _stickerList; }
    }

    public void Add(byte[] byteArray, RectOffset cutRectOffset, int originalTextureWidth, int originalTextureHeigh, TextureFormat format)
    {
        Helper.SaveTexture(byteArray, 0, cutRectOffset, originalTextureWidth, originalTextureHeigh, format);
        byteArray = null;
        System.GC.Collect();
        // Width and height come from the cut box's top and bottom, the same box layout ActorPhtoto
        // uses; InitializeResultList loads every frame at this size.
        _textureWidth = cutRectOffset.top;
        _textureHeight = cutRectOffset.bottom;
    }

    public void Dispose()
    {
        ClearGenerated();
        // After this, _actorList and _resultList are null, so ClearGenerated and the coroutines
        // cannot run on this instance again.
        _actorList = null;
        _resultList = null;
        Helper.removImageFromDisk(KTextureFilePrefix + 0);

        System.GC.Collect();
    }

    public void ClearGenerated()
    {
        _actorList.Clear();
        for (var i = 0; i < _resultList.Count; i++)
        {
            // Result Mats hold native memory, so each is disposed before the list drops it.
            _resultList[i].Dispose();
        }
        _resultList.Clear();
        // Once the stickers are cleared, GetStickerBy returns null until the list is filled again.
        _stickerList.Clear();
        System.GC.Collect();
    }

    public void AddActor(string resourceTextureFolder, Point[] initialSampledPoints, double angle)
    {
        // A controller for the folder must already be in StickerList; otherwise GetStickerBy
        // yields null and the ActorPhtoto constructor fails when it reads BlurFactor.
        _actorList.Add(new ActorPhtoto(GetStickerBy(resourceTextureFolder), initialSampledPoints, angle));
    }

    public IEnumerator InitializeResultList(int cvType, System.Action<int, int> resumeCallBack, System.Action<bool> finishCallBack)
    {
        for (var i = 0; i < NumFrames; i++)
        {
            // Each frame is a separate load of the same saved texture, so frames can be drawn on
            // independently.
            _resultList.Add(Helper.getMatFromDisk(KTextureFilePrefix + 0, _textureWidth, _textureHeight, cvType));
            resumeCallBack(i, NumFrames);
            yield return null;
        }
        finishCallBack(true);
        yield return null;
    }

    public IEnumerator DrawBlurs(StickersController sc, System.Action<int, int> resumeCallBack, System.Action<bool> finishCallBack)
    {
        // Progress counts one step per actor per frame. For example, with 2 actors and 30 frames,
        // the first frame of the second actor reports 30 of 60.
        int totalFrames = _actorList.Count * NumFrames;
        for (var actorIndex = 0; actorIndex < _actorList.Count; actorIndex++)
        {
            for (var mainIndex = 0; mainIndex < _resultList.Count - 1; mainIndex++)
            {
                if (_actorList[actorIndex].StickerC.BlurFactor > 0)
                {
                    Helper.Blur(_resultList[mainIndex], _actorList[actorIndex].BlurRect, _textureWidth, _textureHeight);
                }
                resumeCallBack(actorIndex * _resultList.Count + mainIndex, totalFrames);
                yield return null;
            }
        }
        System.GC.Collect();
        finishCallBack(true);
        yield return null;
    }

    public IEnumerator DrawActors(StickersController sc, System.Action<int, int> resumeCallBack, System.Action<bool> finishCallBack)
    {
        int totalFrames = _actorList.Count * NumFrames;
        for (var actorIndex = 0; actorIndex < _actorList.Count; actorIndex++)
        {
            for (var mainIndex = 0; mainIndex < _resultList.Count - 1; mainIndex++)
            {
                // GetMat returns a new Mat for this frame; it is disposed right after the merge,
                // because the merge only needs it until the frame holds the pixels.
                Mat theMat = _actorList[actorIndex].GetMat(mainIndex);
                // The sticker box's left and right fields hold its x and y, which place the warped
                // Mat in the frame.
                Helper.MergeMatsWithBoundaries(_actorList[actorIndex].StickerRect.left, _actorList[actorIndex].StickerRect.right, _resultList[mainIndex], theMat);
                theMat.Dispose();

                resumeCallBack(actorIndex * _resultList.Count + mainIndex, totalFrames);
                yield return null;
            }
            _actorList[actorIndex].ClearStickerMat();
        }
        // This pass uses up the actors, so AddActor must be called again before another
        // DrawActors.
        _actorList.Clear();
        System.GC.Collect();
        finishCallBack(true);
        yield return null;
    }

    public StickerController GetStickerBy(string resourceTextureFolder)
    {
        // Returns the first controller whose folder matches, or null if none matches.
        return _stickerList.FirstOrDefault(sc => sc.ResourceTextureFolder == resourceTextureFolder);
    }

}
