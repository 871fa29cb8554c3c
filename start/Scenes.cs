/*
 * Builds, in code, the object trees of six scenes and two prefabs on a fixed 720 by 1280 layout,
 * and registers each builder with the host by name. Most scene builders follow one pattern. Canvas
 * makes a screen-sized root, SceneTransition adds a full-size child with a CanvasGroup, and
 * Controller puts the scene's controller on its own SceneController object. The remaining calls
 * create children and store them in that controller's fields. Child and Button make named children
 * with a size and an offset from the parent, and Set writes private fields by reflection. A
 * controller must exist before any Button call that names its methods, since each listener is a
 * delegate bound to that instance.
 */
using System.Reflection;
using OpenCVForUnitySample;
using tw.com.championtek;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The host's part of the scenes: each builder makes the objects that the code looks up or that
/// its fields need, and wires the buttons and the camera's events as a scene's inspector would.
/// </summary>
public static class Scenes {
  /// <summary>
  /// Offsets below are local positions from a parent's, with rects centred on them; as the root
  /// sits at the screen's centre, a full-size child spans -360..360 across and -640..640 up.
  /// </summary>
  public const int Width = 720;
  public const int Height = 1280;

  public static void Register() {
    Host.RegisterScene("Splash", Splash);
    Host.RegisterScene("Welcome", Welcome);
    Host.RegisterScene("HelpMain", HelpMain);
    Host.RegisterScene("Take", Take);
    Host.RegisterScene("Stickers", Stickers);
    Host.RegisterScene("Preview", Preview);
    Host.RegisterPrefab("Sticker", Sticker);
    Host.RegisterPrefab("StickerButton", StickerButton);
  }

  static void Splash() {
    GameObject camera = new GameObject("Main Camera");
    camera.tag = "MainCamera";
    camera.AddComponent<Camera>();
    GameObject eventSystem = new GameObject("EventSystem");
    // No field keeps the NavigationManager; its own object is created here for other code to find.
    new GameObject("NavigationManager").AddComponent<NavigationManager>();
    SceneTransition(Canvas());
    SplashController splash = Controller<SplashController>();
    splash.MainCamera = camera.GetComponent<Camera>();
    splash.EventSystem = eventSystem;
  }

  static void Welcome() {
    GameObject transition = SceneTransition(Canvas());
    GameObject controller = new GameObject("SceneController");
    WelcomeController welcome = controller.AddComponent<WelcomeController>();
    welcome.SceneTransition = transition;
    welcome.SwipeGestureController = controller.AddComponent<SwipeGesture>();
    // HelpButton sits 400 below the centre and DebugButton 120 lower; DebugButton is kept in a
    // field but starts hidden.
    Button(transition, "HelpButton", 0, -400, welcome.HelpButtonClick);
    welcome.DebugButton = Button(transition, "DebugButton", 0, -520, welcome.DbugButtonClick);
    welcome.DebugButton.SetActive(false);
  }

  /// <summary>Help has no code of its own: its panel waits above the screen for ModelIn.</summary>
  static void HelpMain() {
    RectTransform panel = (RectTransform)SceneTransition(Canvas()).transform;
    panel.offsetMin = new Vector2(0, Height);
    panel.offsetMax = new Vector2(0, Height);
  }

  static void Take() {
    GameObject transition = SceneTransition(Canvas());
    TakeController take = Controller<TakeController>();
    take.SceneTransition = transition;
    // Visor, 960 high at y 160, spans -320..640, and ControlPanel below, 320 high at y -480, spans
    // -640..-320, so the two tile the 1280-pixel height with no gap.
    GameObject content = Child(transition, "Content", Width, Height, 0, 0);
    GameObject visor = Child(content, "Visor", 720, 960, 0, 160);
    GameObject view = Child(visor, "CameraView", 720, 960, 0, 0);
    view.AddComponent<RawImage>();
    GartevioCamera camera = view.AddComponent<GartevioCamera>();
    WebCamTextureToMatHelper helper = view.AddComponent<WebCamTextureToMatHelper>();
    // Each of the helper's three events goes to the matching handler of the camera on the same
    // object.
    helper.onInited.AddListener(camera.OnWebCamTextureToMatHelperInited);
    helper.onDisposed.AddListener(camera.OnWebCamTextureToMatHelperDisposed);
    helper.onErrorOccurred.AddListener(camera.OnWebCamTextureToMatHelperErrorOccurred);
    take.GartevioCamera = camera;
    camera.FixedImage = visor.AddComponent<Image>();
    // Opturer is a later sibling of CameraView with the same 720x960 rect, while FixedImage sits
    // on their parent Visor.
    camera.Opturer = Child(visor, "Opturer", 720, 960, 0, 0);
    camera.Opturer.AddComponent<Image>();

    GameObject panel = Child(content, "ControlPanel", Width, 320, 0, -480);
    GameObject modes = Child(panel, "UpControls", Width, 80, 0, 120);
    // Each mode's 8-pixel IndicatorImage at y -30 spans -34..-26, just inside the bottom of the
    // 80-pixel button (-40..40).
    Child(Button(modes, "Photo", -100, 0, take.PhotoButtonClick), "IndicatorImage", 100, 8, 0, -30).AddComponent<Image>();
    Child(Button(modes, "Video", 100, 0, take.VideoButtonClick), "IndicatorImage", 100, 8, 0, -30).AddComponent<Image>();
    take.CommingSoon = Child(panel, "CommingSoon", 400, 80, 0, 0);
    take.CommingSoon.AddComponent<Text>().text = "COMING SOON";
    // Camera and Gallery buttons call the camera, not the take controller; take keeps their
    // GameObjects and the camera keeps their Button components.
    take.CameraButton = Button(panel, "CameraButton", 240, 0, camera.OnChangeCameraButton);
    camera.ChangeCameraButton = take.CameraButton.GetComponent<Button>();
    take.GalleryButton = Button(panel, "GalleryButton", -240, 0, camera.OnGalleryButton);
    camera.GalleryButton = take.GalleryButton.GetComponent<Button>();
    // TakeButton gets no click listener here; it holds three image layers and the
    // TakeButtonController that the camera is given.
    take.TakeButton = Button(panel, "TakeButton", 0, 0, null);
    foreach (string layer in new[] { "NormalImage", "ActiveImage", "LoadingImage" }) {
      Child(take.TakeButton, layer, 120, 120, 0, 0).AddComponent<Image>();
    }
    camera.TakeButtonController = take.TakeButton.AddComponent<TakeButtonController>();
    Button(panel, "BackButton", -300, -120, take.BackButtonClick);
    // Separators at x -300, -120, 120 and 300 fall on the gaps and outer edges of the 120-wide
    // buttons at -240, 0 and 240.
    take.SeparatorImage1 = Child(panel, "SeparatorImage1", 2, 60, -300, 0);
    take.SeparatorImage2 = Child(panel, "SeparatorImage2", 2, 60, -120, 0);
    take.SeparatorImage3 = Child(panel, "SeparatorImage3", 2, 60, 120, 0);
    take.SeparatorImage4 = Child(panel, "SeparatorImage4", 2, 60, 300, 0);
  }

  static void Stickers() {
    GameObject canvas = Canvas();
    // Only this canvas is tagged and given a CanvasScaler, whose reference resolution matches the
    // layout.
    canvas.tag = "StickersCanvas";
    canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(Width, Height);
    GameObject transition = SceneTransition(canvas);
    StickersController stickers = Controller<StickersController>();
    stickers.SceneTransition = transition;
    GameObject content = Child(transition, "Content", Width, Height, 0, 0);
    stickers.ContentPanelRT = (RectTransform)content.transform;
    stickers.Display = Child(content, "Display", Width, 960, 0, 160);
    GameObject photo = Child(stickers.Display, "PhotoImage", Width, 960, 0, 0);
    stickers.PhotoImage = photo.AddComponent<RawImage>();
    photo.AddComponent<PhotoImageController>();
    stickers.DragMessage = Child(stickers.Display, "DragMessage", 400, 60, 0, -400).AddComponent<Image>();

    stickers.ControlPanel = Child(content, "ControlPanel", Width, 320, 0, -480);
    GameObject modes = Child(stickers.ControlPanel, "UpControls", Width, 80, 0, 120);
    // Each mode gets a 200x80 IndicatorImage, wider than its 120-wide button, with an 8-pixel
    // Indicator at y -36 on the bottom edge (-40..-32).
    foreach (GameObject mode in new[] { Button(modes, "Vagina", -240, 0, stickers.VaginaButtonClick),
      Button(modes, "Boobs", 0, 0, stickers.BoobsButtonClick), Button(modes, "Dick", 240, 0, stickers.DickButtonClick) }) {
      GameObject indicator = Child(mode, "IndicatorImage", 200, 80, 0, 0);
      indicator.AddComponent<Image>();
      Child(indicator, "Indicator", 200, 8, 0, -36).AddComponent<Image>();
    }
    stickers.StickersSectionsButtonsPanel = Child(stickers.ControlPanel, "SectionsPanel", Width, 160, 0, 0);
    // StickersPanel is 560 wide, spanning -280..280 of the 720-wide ControlPanel, which leaves 80
    // pixels on each side for the scroll buttons.
    stickers.StickersButtonPanel = Child(stickers.ControlPanel, "StickersPanel", 560, 160, 0, 0);
    ScrollRect list = stickers.StickersButtonPanel.AddComponent<ScrollRect>();
    ScrollRectScript scroll = stickers.StickersButtonPanel.AddComponent<ScrollRectScript>();
    // ScrollRectScript's scrollRect field is private, so Set fills it with the ScrollRect on the
    // same object.
    Set(scroll, "scrollRect", list);
    stickers.ContentStickerPanel = Child(stickers.StickersButtonPanel, "ContentStickerPanel", 560, 160, 0, 0);
    // The 60-wide Next and Prev buttons at x 320 and -320 span 290..350 and -350..-290, inside
    // those margins.
    stickers.NextButton = ScrollButton(stickers.ControlPanel, "NextButton", 320, scroll, true);
    stickers.PrevButton = ScrollButton(stickers.ControlPanel, "PrevButton", -320, scroll, false);
    // At y 590 the 80-high Done and Close buttons reach 630, 10 pixels below the top edge at 640.
    stickers.DoneButton = Button(content, "DoneButton", 300, 590, stickers.DoneButtonClick).GetComponent<Button>();
    Button(stickers.ControlPanel, "TrashButton", 0, -120, stickers.TrashButtonClick);
    Button(content, "CloseButton", -300, 590, stickers.CloseButtonClick);
    GameObject processing = Child(content, "ProcessingCanvas", Width, Height, 0, 0);
    stickers.ProcessingCanvas = processing.AddComponent<Canvas>();
    stickers.StepText1 = Child(processing, "StepText1", 600, 200, 0, 0).AddComponent<Text>();
  }

  static void Preview() {
    GameObject transition = SceneTransition(Canvas());
    PreviewController preview = Controller<PreviewController>();
    preview.SceneTransition = transition;
    GameObject content = Child(transition, "Content", Width, Height, 0, 0);
    preview.ContentRT = (RectTransform)content.transform;
    preview.DisplayImage = Child(content, "DisplayImage", 540, 720, 0, 0);
    preview.DisplayImage.AddComponent<RawImage>();
    // ButtonContent, 200 high at y -540, spans -640..-440 along the bottom edge.
    GameObject buttons = Child(content, "ButtonContent", Width, 200, 0, -540);
    preview.ButtonContent = (RectTransform)buttons.transform;
    Button(buttons, "BackButton", -240, 0, preview.BackButtonClick);
    Button(buttons, "SaveButton", 0, 0, preview.SaveButtonClick);
    Button(buttons, "GotoTakeButton", 240, 0, preview.GotoTakeButtonClick);
    preview.PlayButton = Button(content, "PlayButton", 0, 0, preview.PlayButtonClick);
    preview.ResultGameObject = Child(content, "ResultGameObject", Width, Height, 0, 0);
    GameObject fade = Child(preview.ResultGameObject, "ToFade", Width, Height, 0, 0);
    fade.AddComponent<CanvasGroup>();
    preview.Title = Child(fade, "Title", 600, 100, 0, 100).AddComponent<Text>();
    preview.SubTitle = Child(fade, "SubTitle", 600, 100, 0, 0).AddComponent<Text>();
    preview.CheckedImage = Child(fade, "CheckedImage", 100, 100, 0, -150).AddComponent<Image>();
    preview.ResultGameObject.SetActive(false);
    GameObject encoder = new GameObject("VideoEncoder");
    preview.VideoEncoder = encoder.AddComponent<GartevioVideoEncoder>();
    encoder.AddComponent<VideoConverter>();
  }

  static GameObject Sticker() {
    GameObject sticker = new GameObject("Sticker");
    GameObject stretchable = Child(sticker, "Stretchable", 100, 100, 0, 0);
    Child(stretchable, "StickerContent", 100, 100, 0, 0).AddComponent<Image>();
    Child(stretchable, "Image", 100, 100, 0, 0).AddComponent<Image>();
    Child(sticker, "TargetImage", 100, 100, 0, 0).AddComponent<Image>();
    // Added after its children, so they are in place if the component is enabled as soon as it is
    // added.
    sticker.AddComponent<StickerController>();
    return sticker;
  }

  static GameObject StickerButton() {
    GameObject button = new GameObject("StickerButton");
    Child(Button(button, "Button", 0, 0, null), "Image", 100, 100, 0, 0).AddComponent<Image>();
    button.AddComponent<StickerButtonController>();
    return button;
  }

  /// <summary>A screen-sized root, centred on the screen.</summary>
  static GameObject Canvas() {
    GameObject canvas = new GameObject("Canvas");
    ((RectTransform)canvas.transform).sizeDelta = new Vector2(Width, Height);
    // Width / 2f and Height / 2f give (360, 640), the centre of the screen.
    canvas.transform.localPosition = new Vector3(Width / 2f, Height / 2f, 0);
    canvas.AddComponent<Canvas>();
    return canvas;
  }

  static GameObject SceneTransition(GameObject canvas) {
    GameObject transition = Child(canvas, "SceneTransition", Width, Height, 0, 0);
    transition.AddComponent<CanvasGroup>();
    return transition;
  }

  static T Controller<T>() where T : MonoBehaviour, new() {
    return new GameObject("SceneController").AddComponent<T>();
  }

  static GameObject Child(GameObject parent, string name, float width, float height, float x, float y) {
    GameObject child = new GameObject(name);
    // Size and offset are written after SetParent, as local values measured from the parent's
    // position; the RectTransform cast holds because every GameObject is created with one.
    child.transform.SetParent(parent.transform);
    ((RectTransform)child.transform).sizeDelta = new Vector2(width, height);
    child.transform.localPosition = new Vector3(x, y, 0);
    return child;
  }

  static GameObject Button(GameObject parent, string name, float x, float y, UnityAction onClick) {
    GameObject button = Child(parent, name, 120, 80, x, y);
    button.AddComponent<Image>();
    // A null onClick still gets a Button, only without a listener; StickerButton and TakeButton
    // use this.
    if (onClick != null) {
      button.AddComponent<Button>().onClick.AddListener(onClick);
    } else {
      button.AddComponent<Button>();
    }
    return button;
  }

  static GameObject ScrollButton(GameObject parent, string name, float x, ScrollRectScript scroll, bool right) {
    GameObject button = Child(parent, name, 60, 160, x, 0);
    Child(button, "Image", 40, 40, 0, 0).AddComponent<Image>();
    ScrollRectButtonScript script = button.AddComponent<ScrollRectButtonScript>();
    // Both fields are private, so Set writes them; isRightButton is true for NextButton.
    Set(script, "scrollRectScript", scroll);
    Set(script, "isRightButton", right);
    return button;
  }

  /// <summary>Sets a private serialized field, as the scene file does.</summary>
  static void Set(object target, string field, object value) {
    // GetField sees only instance fields declared on the runtime type itself, so a private field
    // of a base class is not found; a missing name makes GetField return null and the call throw
    // NullReferenceException.
    target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
  }
}
