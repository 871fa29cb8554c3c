/*
 * Turns a list of OpenCV Mats into a video through the VideoConverter component on the same
 * GameObject. Initialize must run first to fetch and configure the converter. Encode then runs as
 * a coroutine, sending one frame per yield, and End raises SavedEnd.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using OpenCVForUnity;
using OpenCVForUnitySample;
using tw.com.championtek;

public delegate void GartevioVideoEncoderEventHandler(object sender);

public class GartevioVideoEncoder : MonoBehaviour {
  private tw.com.championtek.VideoConverter _videoConverter;

  public event GartevioVideoEncoderEventHandler SavedEnd;

  public void Initialize(string outputVideoName, int frameRate, int imageWidth, int imageHeight) {
    _videoConverter = (tw.com.championtek.VideoConverter)gameObject.GetComponent("VideoConverter");
    var gameObjectName = "default";
    if (gameObject != null) {
      gameObjectName = gameObject.name;
    }
    // Passes this object's name and the string "End", the name of the End method below, together
    // with the frame size and frame rate.
    _videoConverter.InitVars(gameObjectName, "End", outputVideoName, string.Empty, imageWidth, imageHeight, frameRate, false, true);
  }

  public IEnumerator Encode(List<Mat> imageList, Action<int, int> resumeCallBack, Action<bool> finishCallBack) {
    for (int i = 1; i <= imageList.Count; ++i) {
      // Each Mat gets a fresh texture in the format last stored in ScenesPassingValues. The
      // texture is destroyed after sending, so only one exists at a time.
      Texture2D _texture = new Texture2D(imageList[i - 1].cols(), imageList[i - 1].rows(), ScenesPassingValues.InitialTextureFormat, false, true);
      Utils.matToTexture2D(imageList[i - 1], _texture);

      byte[] bytesarr;
      // Formats with 4 bytes per pixel go out as PNG, which keeps alpha. All others go out as JPG.
      if (Helper.BytesOf(_texture.format) == 4) {
        bytesarr = _texture.EncodeToPNG();
      } else {
        bytesarr = _texture.EncodeToJPG();
      }

      // The converter receives a 1-based frame index, while the progress callback gets the 0-based
      // index and the total. An empty list goes straight to finishing.
      _videoConverter.ConvertImageToVideo(bytesarr, i);
      DestroyImmediate(_texture);
      resumeCallBack(i - 1, imageList.Count);
      yield return null;
    }
    _videoConverter.ConvertImagesFinished();
    finishCallBack(true);
    yield return null;
  }

  public void End(string videoPath) {
    if (SavedEnd != null) {
      SavedEnd(this);
    }
  }
}
