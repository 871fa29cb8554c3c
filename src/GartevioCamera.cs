/*
 * Shows the live webcam feed in a RawImage, captures frames for a photo or a video, and hands the
 * results to later scenes through ScenesPassingValues. Play fetches and initializes the
 * WebCamTextureToMatHelper. OnWebCamTextureToMatHelperInited then sizes the display texture, the
 * crop offsets and the camera zoom, and Update copies each new webcam frame into that texture.
 * TakeButtonController events switch capture on and off: while _isEncoder is set, FixedUpdate
 * appends the texture's raw bytes to ImgeByteList, and StopEncoder raises RecordEnd and pauses the
 * feed. A gallery pick replaces the live feed until PlayAfterPause resumes it. Play must run
 * before the helper is used, and Update and FixedUpdate check _started for this.
 */
using UnityEngine;
using UnityEngine.UI;
using ImageAndVideoPicker;
using OpenCVForUnity;
using OpenCVForUnitySample;
using Rect = UnityEngine.Rect;

public delegate void GartevioCameraEventHandler(object sender);

[RequireComponent(typeof(WebCamTextureToMatHelper))]
public class GartevioCamera : MonoBehaviour {
  /// <summary>
  /// Frame rate assumed for a single photo. StopEncoder stores its inverse, 1/20 = 0.05 s, as
  /// ScenesPassingValues.FPS.
  /// </summary>
  private const float KFPSPhoto = 20f;

  private TakeMode _takeMode;
  public Image FixedImage;
  public GameObject Opturer;
  public Button ChangeCameraButton;
  public TakeButtonController TakeButtonController;
  public Button GalleryButton;

  private Texture2D texture;
  private Mat hsvMat;
  WebCamTextureToMatHelper webCamTextureToMatHelper;

  /// <summary>
  /// True between StartEncoder and StopEncoder. FixedUpdate captures frames only while it is set.
  /// </summary>
  private bool _isEncoder = false;
  private int _cols;
  private int _rows;
  private bool _started = false;
  /// <summary>
  /// Set while a gallery image is shown. It halts both the live copy in Update and frame capture in
  /// FixedUpdate.
  /// </summary>
  private bool _isGalleryPhoto = false;
  /// <summary>
  /// True until the first webcam frame arrives, so the Opturer cover and the disabled buttons are
  /// lifted only once.
  /// </summary>
  private bool _showOpturer = true;

  /// <summary>
  /// Raised by StopEncoder when capture ends: after one photo frame, when a video finishes, or
  /// after a gallery pick in photo mode.
  /// </summary>
  public event GartevioCameraEventHandler RecordEnd;

  //**************************
  //  GETTER/SETTERS
  //**************************
  public TakeMode TakeMode {
    get { return _takeMode; } 
    // Forwarding the mode keeps the take button's photo or video behaviour in step with this
    // camera's capture logic.
    set { 
      _takeMode = value; 
      TakeButtonController.Mode = value;
    }
  }

  //**************************
  //  PUBLIC
  //**************************
  public void OnEnable() {
    TakeButtonController.PhotoClicked += OnPhotoButtonClick;
    TakeButtonController.VideoStarted += OnVideoStarted;
    TakeButtonController.VideoFinished += OnVideoFinished;
    PickerEventListener.onImageLoad += OnImageLoad;
    PickerEventListener.onError += OnError;
  }

  public void OnDisable() {
    TakeButtonController.PhotoClicked -= OnPhotoButtonClick;
    TakeButtonController.VideoStarted -= OnVideoStarted;
    TakeButtonController.VideoFinished -= OnVideoFinished;
    webCamTextureToMatHelper.Dispose();
    PickerEventListener.onImageLoad -= OnImageLoad;
    PickerEventListener.onError -= OnError;
  }

  // Use this for initialization
  void Start() {
    Opturer.SetActive(true);
    EnableButtons(false);
    _showOpturer = true;
    _started = false;
    _isEncoder = false;
    _isGalleryPhoto = false;
  }

  /// <summary>
  /// Marks the camera as started so Update and FixedUpdate may use the helper, which is fetched
  /// here rather than in Start.
  /// </summary>
  public void Play() {
    _started = true;
    webCamTextureToMatHelper = gameObject.GetComponent<WebCamTextureToMatHelper>();
    webCamTextureToMatHelper.Init();
  }

  /// <summary>
  /// Reads the frame size from the helper's Mat, then rebuilds the display texture and crop before
  /// it sets the orthographic zoom.
  /// </summary>
  public void OnWebCamTextureToMatHelperInited() {
    Mat webCamTextureMat = webCamTextureToMatHelper.GetMat();
    _cols = webCamTextureMat.cols();
    _rows = webCamTextureMat.rows();
    InitVisor();

    float _viewportHorizontalScale = (float)UnityEngine.Screen.width / ScenesPassingValues.OriginalTextureWidth;
    float _viewportVerticalScale = (float)UnityEngine.Screen.height / ScenesPassingValues.OriginalTextureHeight;
    // Picks the zoom that fits the whole texture on screen. Example: a 640x480 texture on a
    // 1080x1920 screen gives scales 1.6875 and 4. The width branch runs, and orthographicSize
    // becomes 640*1920/1080*0.5 ≈ 568.9, which makes the view exactly 640 units wide.
    if (_viewportHorizontalScale < _viewportVerticalScale) {
      UnityEngine.Camera.main.orthographicSize = (float)ScenesPassingValues.OriginalTextureWidth * UnityEngine.Screen.height / UnityEngine.Screen.width * 0.5f;
    } else {
      UnityEngine.Camera.main.orthographicSize = (float)(ScenesPassingValues.OriginalTextureHeight / 2);
    }

    hsvMat = new Mat(webCamTextureMat.rows(), webCamTextureMat.cols(), CvType.CV_8UC4);
  }

  public void OnWebCamTextureToMatHelperDisposed() {
    hsvMat.Dispose();
  }

  public void OnWebCamTextureToMatHelperErrorOccurred(WebCamTextureToMatHelper.ErrorCode errorCode) {
    Debug.Log("OnWebCamTextureToMatHelperErrorOccurred " + errorCode);
  }

  // Update is called once per frame
  void Update() {
    // Copies a frame only when capture has started, the camera is playing, a new frame arrived
    // this frame, and no gallery image is displayed.
    if (_started == true && webCamTextureToMatHelper.IsPlaying() && webCamTextureToMatHelper.DidUpdateThisFrame() && _isGalleryPhoto == false) {
      // On the first real frame, hides the cover and lets the user press buttons.
      if (_showOpturer == true) {
        _showOpturer = false;
        Opturer.SetActive(false);
        EnableButtons(true);
      }

      Mat rgbaMat = webCamTextureToMatHelper.GetMat();
      Utils.matToTexture2D(rgbaMat, texture, webCamTextureToMatHelper.GetBufferColors());
    }
  }

  /// <summary>
  /// Runs at the fixed time step, so a video gets one frame per physics step rather than one per
  /// rendered frame.
  /// </summary>
  void FixedUpdate() {
    if (_started == true && _isEncoder == true && _isGalleryPhoto == false) {
      // Inside FixedUpdate, Time.deltaTime returns the fixed step, which is recorded as the
      // seconds per captured frame.
      ScenesPassingValues.FPS = Time.deltaTime;
      // Appends the texture's raw pixel bytes. Their layout follows InitialTextureFormat and the
      // _cols x _rows size.
      ScenesPassingValues.ImgeByteList.Add(texture.GetRawTextureData());
      // Photo mode keeps one frame, because StopEncoder runs right after the first capture.
      if (_takeMode == TakeMode.Photo) {
        StopEncoder();
      }
    }
  }

  public void OnChangeCameraButton() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    // Reinitializes the helper at the same requested size with the opposite facing direction. The
    // guard above ignores the click unless this scene is current.
    webCamTextureToMatHelper.Init(null, webCamTextureToMatHelper.requestWidth, webCamTextureToMatHelper.requestHeight, !webCamTextureToMatHelper.requestIsFrontFacing);
  }

  public void OnGalleryButton() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    AndroidPicker.BrowseImage(false, 1, 1);
  }

  public void OnStopEncoder(GameObject button) {
    StopEncoder();
  }

  /// <summary>
  /// Resumes after a pause or a gallery pick. It rebuilds the texture, which also clears
  /// GalleryTexture, and leaves gallery mode so Update copies frames again.
  /// </summary>
  public void PlayAfterPause() {
    InitVisor();
    _isGalleryPhoto = false;
    webCamTextureToMatHelper.Play();
  }

  /// <summary>
  /// Stops and releases the camera. TakeController calls this before popping the scene.
  /// </summary>
  public void KillWebCam() {
    webCamTextureToMatHelper.Stop();
    webCamTextureToMatHelper.Dispose();
  }

  //**************************
  //  PRIVATE
  //**************************
  void InitVisor() {
    // Publishes the frame size and crop for later scenes. VisorSizeDelta takes the top and bottom
    // fields, which SetDisplayDims fills with the cropped width and height.
    ScenesPassingValues.TextureCutRectOffset = SetDisplayDims(_cols, _rows);
    ScenesPassingValues.OriginalTextureWidth = _cols;
    ScenesPassingValues.OriginalTextureHeight = _rows;
    ScenesPassingValues.ReferenceTextureDimension = Mathf.Max(_cols, _rows);
    ScenesPassingValues.InitialTextureFormat = TextureFormat.RGBA32;
    ScenesPassingValues.GalleryTexture = null;
    ScenesPassingValues.VisorSizeDelta = new Vector2(ScenesPassingValues.TextureCutRectOffset.top, ScenesPassingValues.TextureCutRectOffset.bottom);
    
    // Destroys the old texture before replacing it, so repeated inits do not pile up textures.
    if (texture != null) {
      DestroyImmediate(texture);
    }
    texture = new Texture2D(_cols, _rows, ScenesPassingValues.InitialTextureFormat, false);
    gameObject.GetComponent<RawImage>().texture = texture;
  }

  void StartEncoder() {
    ScenesPassingValues.ImgeByteList = new System.Collections.Generic.List<byte[]>();
    _isEncoder = true;
  }

  void StopEncoder() {
    if (_takeMode == TakeMode.Photo) {
      // Photo mode overrides the per-step FPS from FixedUpdate with 0.05 s.
      ScenesPassingValues.FPS = 1f / KFPSPhoto;
    }
    _isEncoder = false;

    if (RecordEnd != null) {
      RecordEnd(this);
    }
    // Pausing stops Update from copying frames, so the texture keeps the last captured frame until
    // PlayAfterPause.
    webCamTextureToMatHelper.Pause();
  }

  /// <summary>
  /// Calculate texture dimension based on canvas.
  /// Ouput rect dimension, to cut the texture later.
  /// </summary>
  RectOffset SetDisplayDims(float width, float height) {
    // Aspect-fills the FixedImage rect. The display size matches the rect's height, or its width
    // when the texture is relatively narrower, so the other side overflows.
    Rect _rect = FixedImage.GetComponent<RectTransform>().rect;
    float _referenceRatio = _rect.width / _rect.height;
    float _textureRatio = width / height;

    float _displayHeight = _rect.height;
    float _displayWidth = _displayHeight * _textureRatio;
    if (_textureRatio < _referenceRatio) {
      _displayWidth = _rect.width;
      _displayHeight = _rect.width / _textureRatio;
    }

    RectTransform myRectTransform = gameObject.GetComponent<RectTransform>();
    myRectTransform.sizeDelta = new Vector2(_displayWidth, _displayHeight);

    // Each hole is zero or a negative half of the overflow, in canvas units. Scaling by texture
    // size over display size turns it into texture pixels, and Abs makes it positive.
    float _realWidthHole = (_rect.width - _displayWidth) / 2f;
    float _realHeightHole = (_rect.height - _displayHeight) / 2f;

    int _rightOffset = Mathf.Abs(Mathf.FloorToInt(_realWidthHole * width / _displayWidth));
    int _topOffset = Mathf.Abs(Mathf.FloorToInt(_realHeightHole * height / _displayHeight));
    int _textureWidth = Mathf.Abs(Mathf.FloorToInt(width - 2 * _rightOffset));
    int _textureHeight = Mathf.Abs(Mathf.FloorToInt(height - 2 * _topOffset));

    // RectOffset's order is left, right, top, bottom. So left holds the horizontal crop, right the
    // vertical crop, top the cropped width and bottom the cropped height. Example: a 640x480
    // texture in a 1080x1920 rect displays at 2560x1920. The width hole is -740, which crops 185
    // pixels per side and gives 270x480.
    return new RectOffset(_rightOffset, _topOffset, _textureWidth, _textureHeight);
  }

  public void EnableButtons(bool enable) {
    ChangeCameraButton.interactable = enable;
    TakeButtonController.interactable = enable;
    GalleryButton.interactable = enable;
  }

  //**************************
  //  EVENTS
  //**************************
  private void OnPhotoButtonClick(object sender) {
    StartEncoder();
  }

  private void OnVideoStarted(object sender) {
    StartEncoder();
  }

  private void OnVideoFinished(object sender) {
    StopEncoder();
  }

  /// <summary>
  /// On a gallery pick, stops the live copy and capture, and hands the picked texture and its
  /// orientation to later scenes.
  /// </summary>
  private void OnImageLoad(string imgPath, Texture2D tex, ImageAndVideoPicker.ImageOrientation imgOrientation) {
    _isGalleryPhoto = true;
    ScenesPassingValues.GalleryTexture = tex;
    ScenesPassingValues.GalleryImageOrientation = imgOrientation;
    ScenesPassingValues.InitialTextureFormat = tex.format;
    
    // The crop is measured from the current camera texture size, not from the picked image.
    ScenesPassingValues.TextureCutRectOffset = SetDisplayDims(texture.width, texture.height);
    _isEncoder = false;

    // In photo mode the pick counts as the shot, so StopEncoder raises RecordEnd right away.
    if (_takeMode == TakeMode.Photo) {
      StopEncoder();
    }
  }

  private void OnError(string errorMsg) {
    Debug.Log("Error : " + errorMsg);
  }
}
