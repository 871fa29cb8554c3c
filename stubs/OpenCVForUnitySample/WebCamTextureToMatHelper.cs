// Camera stand-in: instead of a device it films the picture file that the host names
// (PictureFile). Init opens it as an RGBA Mat at the picture's own size; while playing, each frame
// is a new frame of that picture. The scene wires the three events to the camera's handlers.
using System.IO;
using OpenCVForUnity;
using UnityEngine;
using UnityEngine.Events;

namespace OpenCVForUnitySample {
public class WebCamTextureToMatHelper : MonoBehaviour {
  public enum ErrorCode {
    NoPicture,
    UnreadablePicture
  }

  /// <summary>The picture the camera films; the host's "camera FILE" sets it.</summary>
  public static string PictureFile;

  public int requestWidth = 640;
  public int requestHeight = 480;
  public bool requestIsFrontFacing;
  public UnityEvent onInited = new UnityEvent();
  public UnityEvent onDisposed = new UnityEvent();
  public UnityEvent<ErrorCode> onErrorOccurred = new UnityEvent<ErrorCode>();

  private Mat _frame;
  private Color32[] _bufferColors;
  private bool _playing;

  public void Init() {
    Init(null, requestWidth, requestHeight, requestIsFrontFacing);
  }

  /// <summary>Opening again first releases the camera, as switching devices does.</summary>
  public void Init(string deviceName, int requestWidth, int requestHeight, bool requestIsFrontFacing) {
    Dispose();
    this.requestWidth = requestWidth;
    this.requestHeight = requestHeight;
    this.requestIsFrontFacing = requestIsFrontFacing;
    if (PictureFile == null || !File.Exists(PictureFile)) {
      onErrorOccurred.Invoke(ErrorCode.NoPicture);
      return;
    }
    Texture2D picture = new Texture2D(2, 2);
    if (!picture.LoadImage(File.ReadAllBytes(PictureFile))) {
      onErrorOccurred.Invoke(ErrorCode.UnreadablePicture);
      return;
    }
    _frame = new Mat(picture.height, picture.width, CvType.CV_8UC4);
    Utils.texture2DToMat(picture, _frame);
    _bufferColors = new Color32[picture.width * picture.height];
    _playing = true;
    onInited.Invoke();
  }

  public Mat GetMat() {
    return _frame;
  }

  public bool IsPlaying() {
    return _playing;
  }

  public bool DidUpdateThisFrame() {
    return _playing;
  }

  public Color32[] GetBufferColors() {
    return _bufferColors;
  }

  public void Play() {
    _playing = _frame != null;
  }

  public void Pause() {
    _playing = false;
  }

  public void Stop() {
    _playing = false;
  }

  public void Dispose() {
    _playing = false;
    if (_frame == null) {
      return;
    }
    _frame.Dispose();
    _frame = null;
    _bufferColors = null;
    onDisposed.Invoke();
  }
}
}
