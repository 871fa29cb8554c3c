/*
 * Drives the take button. In photo mode each click raises PhotoClicked. In video mode a first
 * click starts a timed recording, and a second click or the timer ending stops it. Video progress
 * shows in the LoadingImage fill, and the three child images are shown or hidden by alpha alone.
 * When the timer runs out, a 2-second cooldown starts, during which clicks and Update do nothing
 * else.
 */
using UnityEngine;
using UnityEngine.UI;

public delegate void TakeButtonEventHandler(object sender);

public class TakeButtonController : MonoBehaviour {
  /// <summary>
  /// Cooldown after a video ends by timeout. Clicks are ignored until it counts down to zero.
  /// </summary>
  private const float KAvoidDoubleClickTime = 2f;

  private TakeMode _mode;
  private Image _activeImage;
  private Image _loadingImage;
  private Image _normalImage;
  private bool _clicked;
  /// <summary>
  /// Recording length in seconds, 5 unless VideoTime changes it.
  /// </summary>
  private float _videoTime = 5f;
  /// <summary>
  /// Seconds left in the current recording, counted down by Update.
  /// </summary>
  private float _videoDeltaTime;
  private float _avoidDoubleClickTime;

  public event TakeButtonEventHandler PhotoClicked;
  public event TakeButtonEventHandler VideoStarted;
  public event TakeButtonEventHandler VideoFinished;

  //**********************************//
  //  GETTER/SETTERS
  //**********************************//
  public TakeMode Mode {
    get { return _mode; }
    set { _mode = value; }
  }

  public float VideoTime {
    get { return _videoTime; }
    set { _videoTime = value; }
  }

  public bool interactable {
    get { return gameObject.GetComponent<Button>().interactable; }
    set {
      gameObject.GetComponent<Button>().interactable = value;
      Color _currentColor = _normalImage.color;
      // A disabled button keeps its normal image but makes it partly transparent.
      _currentColor.a = value == true ? 1 : .17254902f;
      _normalImage.color = _currentColor;
    }
  }

  //**********************************//
  //  PRIVATE
  //**********************************//
  void Awake() {
    // The children must be named NormalImage, ActiveImage and LoadingImage. The interactable
    // setter relies on the _normalImage found here.
    _normalImage = gameObject.transform.Find("NormalImage").GetComponent<Image>();
    _activeImage = gameObject.transform.Find("ActiveImage").GetComponent<Image>();
    _loadingImage = gameObject.transform.Find("LoadingImage").GetComponent<Image>();
    ActiveButtonLayer(_normalImage, true);
    ActiveButtonLayer(_activeImage, false);
    ActiveButtonLayer(_loadingImage, false);
  }

  // Use this for initialization
  void Start () {
    _clicked = false;
    _avoidDoubleClickTime = 0f;
  }

  void OnEnable() {
    Button _myButton = gameObject.GetComponent<Button>();
    _myButton.onClick.AddListener(ButtonClick);
  }

  void OnDisable() {
    Button _myButton = gameObject.GetComponent<Button>();
    _myButton.onClick.RemoveListener(ButtonClick);
  }

  // Update is called once per frame
  void Update () {
    // During the cooldown only the countdown runs.
    if (_avoidDoubleClickTime > 0f) { _avoidDoubleClickTime -= Time.deltaTime; return; }
    if (_mode == TakeMode.Photo) { return; }

    if (_clicked == false) { return; }

    _videoDeltaTime = _videoDeltaTime - Time.deltaTime;
    if (_videoDeltaTime > 0f) {
      // Example: with VideoTime 5 and 3.5 s left, fillAmount is (5-3.5)/5 = 0.3.
      _loadingImage.fillAmount = (_videoTime - _videoDeltaTime) / _videoTime;
    } else {
      // On timeout, resets the visuals and starts the cooldown before reporting the end.
      _avoidDoubleClickTime = KAvoidDoubleClickTime;
      _clicked = false;
      _loadingImage.fillAmount = 0;
      ActiveButtonLayer(_normalImage, true);
      ActiveButtonLayer(_activeImage, false);
      ActiveButtonLayer(_loadingImage, false);
      if (VideoFinished != null) {
        VideoFinished(this);
      }
    }
  }

  private void ButtonClick() {
    if (_avoidDoubleClickTime > 0f) { return; }
    if (_mode == TakeMode.Photo) {
      if (PhotoClicked != null) {
        PhotoClicked(this);
      }
    } else {
      if (_clicked == false) {
        _videoDeltaTime = _videoTime;
        _clicked = true;
        _loadingImage.fillAmount = 0;
        ActiveButtonLayer(_normalImage, false);
        ActiveButtonLayer(_activeImage, true);
        ActiveButtonLayer(_loadingImage, true);
        if (VideoStarted != null) {
          VideoStarted(this);
        }
      } else {
        // A second click stops the recording early without starting the cooldown.
        _clicked = false;
        _loadingImage.fillAmount = 0;
        ActiveButtonLayer(_normalImage, true);
        ActiveButtonLayer(_activeImage, false);
        ActiveButtonLayer(_loadingImage, false);
        if (VideoFinished != null) {
          VideoFinished(this);
        }
      }
    }
  }

  //**********************************//
  //  UTIL
  //**********************************//
  void ActiveButtonLayer(Image layerImage, bool active) {
    Color _tmpColor = layerImage.color;
    // Only alpha changes, so hidden layers stay active objects.
    _tmpColor.a = active == true ? 1 : 0;
    layerImage.color = _tmpColor;
  }
}
