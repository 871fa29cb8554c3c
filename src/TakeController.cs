/*
 * Controls the Take scene. It switches between photo and video mode, starts or resumes the camera
 * when navigation reports the scene shown, and moves to the Stickers scene when the camera reports
 * a finished capture. Setting TakeMode passes the mode to GartevioCamera, which passes it on to
 * the take button, and then enables or hides the matching controls. Navigation callbacks arrive
 * through ICustomNavigation. Button handlers ignore clicks unless this scene is the current one.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TakeController : MonoBehaviour, ICustomNavigation {

  private TakeMode _takeMode;
  public GameObject SceneTransition;
  public GartevioCamera GartevioCamera;
  public GameObject CommingSoon;
  public GameObject CameraButton;
  public GameObject TakeButton;
  public GameObject GalleryButton;
  public GameObject SeparatorImage1;
  public GameObject SeparatorImage2;
  public GameObject SeparatorImage3;
  public GameObject SeparatorImage4;

  private GameObject _photoModeButton;
  private GameObject _videoModeButton;
  /// <summary>
  /// Indicator color for the selected mode button. The other button's indicator is set to clear.
  /// </summary>
  private Color KModeButtonColorOn = new Color(.2274509f, .1960784f, .2392157f);

  //**************************
  //  GETTER/SETTERS
  //**************************
  public TakeMode TakeMode {
    get { return _takeMode; } 
    set {
      _takeMode = value;
      GartevioCamera.TakeMode = _takeMode;
      ActivateControllers();
    }
  }

  //**************************
  //  PUBLIC
  //**************************
  public void Awake() {  // Should be called before any openScenes awake
    // Children 0 and 1 of UpControls are taken as the photo and video mode buttons.
    _photoModeButton = SceneTransition.transform.Find("Content/ControlPanel/UpControls").GetChild(0).gameObject;
    _videoModeButton = SceneTransition.transform.Find("Content/ControlPanel/UpControls").GetChild(1).gameObject;

    // Scenes not flagged as hidden on awake stay in place.
    if (NavigationManager.CurrentSceneHidenOnAwake == false) {
      return;  // we don't want this funcionality in frist screen loaded
    }

    // Hide content from screen
    Transform _sceneRoot = SceneTransition.transform.parent;
    float _maxDim = _sceneRoot.GetComponent<RectTransform>().rect.width;
    Vector2 _offsetMin = SceneTransition.transform.GetComponent<RectTransform>().offsetMin;
    Vector2 _offsetMax = SceneTransition.transform.GetComponent<RectTransform>().offsetMax;
    // Setting both horizontal offsets to the root's width places the content one full width to the
    // right, while keeping its vertical offsets.
    SceneTransition.transform.GetComponent<RectTransform>().offsetMin = new Vector2(_maxDim, _offsetMin.y);
    SceneTransition.transform.GetComponent<RectTransform>().offsetMax = new Vector2(_maxDim, _offsetMax.y);
  }

  public void PushDidEnd() {
    // The camera starts only from this callback, so GartevioCamera's Update stays idle until then.
    GartevioCamera.Play();
  }

  public void WillPopToThisScene() {
  }

  public void DidPopToThisScene() {
    // Returning from a later scene resumes the paused feed and leaves gallery mode.
    GartevioCamera.PlayAfterPause();
  }


  //**************************
  //  PRIVATE
  //**************************
  public void OnEnable() {
    GartevioCamera.RecordEnd += OnVideoEnd;
  }

  public void OnDisable() {
    GartevioCamera.RecordEnd -= OnVideoEnd;
  }

  // Use this for initialization
  public void Start() {
    // Going through the setter applies photo mode to the camera and the controls.
    TakeMode = TakeMode.Photo;
  }

  public void BackButtonClick() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    // The webcam is released before the scene is popped.
    GartevioCamera.KillWebCam();
    NavigationManager.PopScene(TransitionType.Right, string.Empty);
  }

  public void PhotoButtonClick() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    // Clicking the mode that is already active does nothing.
    if (TakeMode == TakeMode.Photo) { return; }
    TakeMode = TakeMode.Photo;
    SetModelButtonsVisualState();
  }

  public void VideoButtonClick() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    if (TakeMode == TakeMode.Video) { return; }
    TakeMode = TakeMode.Video;
    SetModelButtonsVisualState();
  }

  void SetModelButtonsVisualState() {
    GameObject _activeButton = _takeMode == TakeMode.Photo ? _photoModeButton : _videoModeButton;
    GameObject _inactiveButton = _takeMode == TakeMode.Photo ? _videoModeButton : _photoModeButton;
    Image _activeImage = _activeButton.transform.Find("IndicatorImage").GetComponent<Image>();
    Image _inactiveImage = _inactiveButton.transform.Find("IndicatorImage").GetComponent<Image>();
    _activeImage.color = KModeButtonColorOn;
    _inactiveImage.color = Color.clear;
  }

  void OnVideoEnd(object sender) {
    // Stores the mode for the Stickers scene before pushing it.
    ScenesPassingValues.TakeMode = _takeMode;
    NavigationManager.PushScene("Stickers", TransitionType.DisolveModal);
  }

  void ActivateControllers() {
    // Video mode shows the CommingSoon object and turns off the photo controls.
    CommingSoon.SetActive(_takeMode == TakeMode.Video);

    Color _buttonColor = Color.white;
    _buttonColor.a = _takeMode == TakeMode.Photo ? 1 : 0;
    CameraButton.GetComponent<Button>().interactable = _takeMode == TakeMode.Photo;
    // In video mode the camera and gallery buttons stay active, but they become transparent,
    // non-interactable and stop taking raycasts.
    CameraButton.GetComponent<Image>().raycastTarget = _takeMode == TakeMode.Photo;
    CameraButton.GetComponent<Image>().color = _buttonColor;

    GalleryButton.GetComponent<Button>().interactable = _takeMode == TakeMode.Photo;
    GalleryButton.GetComponent<Image>().raycastTarget = _takeMode == TakeMode.Photo;
    GalleryButton.GetComponent<Image>().color = _buttonColor;

    // The take button and the separators are deactivated outright rather than faded.
    TakeButton.SetActive(_takeMode == TakeMode.Photo);
    SeparatorImage1.SetActive(_takeMode == TakeMode.Photo);
    SeparatorImage2.SetActive(_takeMode == TakeMode.Photo);
    SeparatorImage3.SetActive(_takeMode == TakeMode.Photo);
    SeparatorImage4.SetActive(_takeMode == TakeMode.Photo);
  }
}
