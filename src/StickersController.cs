/*
 * Runs the sticker editing screen: it lays out the photo preview, lets the user place animated
 * stickers on it, and then renders them into the frames through CPhoto or CMovie. Start sizes the
 * display and photo and computes the texture cut rectangle in ScenesPassingValues, which every
 * later corner calculation depends on. Mode and sticker buttons create StickerButtonControllers in
 * the panel and StickerController objects under Display. DoneButtonClick starts a chain of
 * coroutines, each of which advances _currentStep and reports progress before it calls the next
 * stage. The final stage stores the result list and pushes the Preview scene.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using OpenCVForUnity;
using Rect = UnityEngine.Rect;

/// <summary>
/// Unity component that drives the sticker scene and implements the navigation callbacks. All of
/// its work reads and writes the shared static ScenesPassingValues state.
/// </summary>
public class StickersController : MonoBehaviour, ICustomNavigation
{
	public GameObject SceneTransition;
	public GameObject Display;
	public RawImage PhotoImage;
	public Image DragMessage;
	public GameObject ControlPanel;
	public GameObject ContentStickerPanel;
	public RectTransform ContentPanelRT;
	public Canvas ProcessingCanvas;
	public Text StepText1;
	public Button DoneButton;
	public GameObject StickersSectionsButtonsPanel;
	public GameObject StickersButtonPanel;
	public GameObject NextButton;
	public GameObject PrevButton;

	/// <summary>
	/// The selected section; it decides which sticker buttons are built and how many stickers may
	/// be placed.
	/// </summary>
	private StickerMode _stickerMode;
	private GameObject _dickModeButton;
	private GameObject _boobsModeButton;
	private GameObject _vaginaModeButton;

	private CMovie _cMovie;
	private CPhoto _cPhoto;

	/// <summary>
	/// Index of the processing stage shown on screen; each stage method increments it before it
	/// starts its coroutine.
	/// </summary>
	private int _currentStep;
	/// <summary>
	/// Stage count shown as the denominator in the progress text; CalcTotalSteps computes it.
	/// </summary>
	private int _totalSteps;

	/// <summary>
	/// Prefix of every progress message; its trailing newline puts the step counter on a second
	/// line.
	/// </summary>
	private const string KStringProcessing = "YOUR TRICKPIC IS BEING CREATED\n";
	private const int KVideoResumenSteps = 3;
	private const int KPhotoResumeSteps = 2;

	private Color KModeButtonColorOn = Color.white;
	private Color KVaginaSectionColor = new Color (236f / 255f, 158f / 255f, 146f / 255f);
	private Color KBoobsSectionColor = new Color (99f / 255f, 195f / 255f, 191f / 255f);
	private Color KDickSectionColor = new Color (58f / 255f, 50f / 255f, 61f / 255f);

	/// <summary>
	/// Folder name of the most recently activated placed sticker, or empty when none is selected;
	/// ActivateSpriteStickerButton compares button folders against it.
	/// </summary>
	private string _activeStickerController;
	private RectTransform _displayImageRT;
	/// <summary>
	/// Texture pixels per display unit along x, taken from the cut width; GetCutCorners uses it to
	/// turn UI positions into texture coordinates.
	/// </summary>
	private float _wFactor;
	private float _hFactor;

	public StickersController() {
	}

	#region Awake

	/// <summary>
	/// Runs once when the scene loads, before Start, and caches the section buttons under the
	/// transition root.
	/// </summary>
	public void Awake() {

		// Replaces the shared FPS with its reciprocal, so 30 becomes about 0.033; every CPhoto,
		// CMovie and sticker button created afterwards receives this inverted value.
		ScenesPassingValues.FPS = 1f / ScenesPassingValues.FPS;

		// Children 0, 1 and 2 of UpControls must stay in the vagina, boobs, dick order, because
		// each button is looked up by index alone.
		_vaginaModeButton = SceneTransition.transform.Find ("Content/ControlPanel/UpControls").GetChild (0).gameObject;
		_boobsModeButton = SceneTransition.transform.Find ("Content/ControlPanel/UpControls").GetChild (1).gameObject;
		_dickModeButton = SceneTransition.transform.Find ("Content/ControlPanel/UpControls").GetChild (2).gameObject;

		// The first grandchild of each section button stays hidden until a section is chosen in
		// SetModelButtonsVisualState.
		_vaginaModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
		_boobsModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);
		_dickModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (false);

		// Starts fully transparent when the navigation manager asks for a hidden scene, presumably
		// so that the transition can fade it in.
		CanvasGroup canvasGroup = SceneTransition.transform.GetComponent<CanvasGroup>();
		canvasGroup.alpha = (NavigationManager.CurrentSceneHidenOnAwake ? 0f : 1f);

		_activeStickerController = string.Empty;
	}
		
	#endregion

	#region ICustomNavigation implementation//ICustomNavigation的接口实施


	public void PushDidEnd() {
	}
	
	/// <summary>
	/// When the user comes back from Preview, this drops the generated frames but keeps the CPhoto
	/// or CMovie, so the next Done reuses the already loaded source.
	/// </summary>
	public void WillPopToThisScene() {

		if (_cMovie != null)
			_cMovie.ClearGenerated ();
		if (_cPhoto != null)
			_cPhoto.ClearGenerated ();

		_currentStep = 0;
		// Passing false drops the extra load stage for video, because _cMovie already exists and
		// Initialize will be skipped: 3 stages instead of 4.
		_totalSteps = CalcTotalSteps (false);

		InitProcessingScreen ();
	}
	
	public void DidPopToThisScene() {
	}

	#endregion

	public void OnEnable() {
	}

	public void OnDisable() {

	}
    
	/// <summary>
	/// Coroutine start-up. The order matters: display sizes come first, then the photo size, then
	/// the cut offset, which reads both rects, and finally the factors, which read the cut offset.
	/// </summary>
	public IEnumerator Start() {

		DoneButton.interactable = false;

		_stickerMode = StickerMode.Dick;

		_currentStep = 0;
		_totalSteps = CalcTotalSteps (true);

		ActiveSectionsButtons (true);
		SetDisplaySizes ();

		// The yield that follows lets the "Loading Image" overlay render for one frame before the
		// gallery image is rescaled and rotated.
		ProcessingCanvas.gameObject.SetActive (true);
		StepText1.text = "Loading Image";
		yield return null;
		if (ScenesPassingValues.GalleryTexture != null)
			ProcessGalleryImage (ScenesPassingValues.GalleryTexture, ScenesPassingValues.GalleryImageOrientation);

		// setPhotoImageSizes must run before setCutRectOffset, because the offset is derived from
		// the photo rect that it sets.
		setPhotoImageSizes();
        setCutRectOffset();

        // Rebuilds a full, uncropped preview texture from the first raw byte buffer, using the
        // stored original size and format.
        Texture2D nonCuttedTexture = new Texture2D(ScenesPassingValues.OriginalTextureWidth, ScenesPassingValues.OriginalTextureHeight, ScenesPassingValues.InitialTextureFormat, false, true);
		nonCuttedTexture.LoadRawTextureData (ScenesPassingValues.ImgeByteList[0]);
		nonCuttedTexture.Apply ();
		PhotoImage.texture = nonCuttedTexture;

        _displayImageRT = Display.GetComponent<RectTransform>();
        // TextureCutRectOffset.top holds the cut width and bottom holds the cut height, because
        // setCutRectOffset passes them in those RectOffset slots; so a 1080-wide display and an
        // 810-pixel cut give 0.75.
        _wFactor = ScenesPassingValues.TextureCutRectOffset.top / _displayImageRT.rect.width;
        _hFactor = ScenesPassingValues.TextureCutRectOffset.bottom / _displayImageRT.rect.height;

        InitProcessingScreen ();
		
		yield return null;
	}
    #region ButtonsClick

    /// <summary>
    /// Every button handler first returns unless this object's scene is NavigationManager's current
    /// scene, so clicks are ignored while another scene is active.
    /// </summary>
    public void CloseButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;
		
		NavigationManager.PopScene (TransitionType.DisolveOutModal, string.Empty);

		// The byte buffers are nulled one by one before the list is cleared, which releases the
		// shared list's references to the frame data.
		for (int i = ScenesPassingValues.ImgeByteList.Count-1; i >= 0; i--)
			ScenesPassingValues.ImgeByteList[i] = null;
		ScenesPassingValues.ImgeByteList.Clear();

		if (_cMovie != null)
			_cMovie.Dispose ();
		if (_cPhoto != null)
			_cPhoto.Dispose ();
	}

	/// <summary>
	/// Each section button sets the mode and then rebuilds the button panel through
	/// SetModelButtonsVisualState.
	/// </summary>
	public void DickButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;
		
		_stickerMode = StickerMode.Dick;
		SetModelButtonsVisualState ();
	}

	public void BoobsButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;

		_stickerMode = StickerMode.Boobs;
		SetModelButtonsVisualState ();
	}

	public void VaginaButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;

		_stickerMode = StickerMode.Vagina;
		SetModelButtonsVisualState ();
	}

	/// <summary>
	/// Places the sticker for a clicked button. A double sticker names two folders and gets one
	/// instance at each side; a single sticker has an empty second folder, which
	/// CreateStickerController skips.
	/// </summary>
	public void StickerButtonClick(StickerButtonController senderSBC) {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;

        // For example, {"Knocker", "Knocker"} is double and produces two stickers, while {"Hours",
        // ""} produces one centred sticker.
        bool isDouble = senderSBC.ResourceTextureFolder[1] != string.Empty;
        CreateStickerController(senderSBC, senderSBC.ResourceTextureFolder[0], -1, isDouble);
        CreateStickerController(senderSBC, senderSBC.ResourceTextureFolder[1], 1, isDouble);

        // Button availability and photo dragging both depend on the new sticker count, so they are
        // refreshed after placement.
        ActivateStickerButtons ();
		ActivateImageDrag ();
	}

    /// <summary>
    /// Instantiates the Sticker prefab under Display, copies the animation settings from the
    /// button, sizes it from its texture's aspect ratio, and activates it.
    /// </summary>
    private void CreateStickerController(StickerButtonController senderSBC, string resourceTextureFolder, int position, bool isDouble)
    {
        if (resourceTextureFolder == string.Empty)
            return;

        GameObject sticker = Instantiate(Resources.Load("Sticker")) as GameObject;
        StickerController sc = sticker.GetComponent<StickerController>();
        sc.ResourceTextureFolder = resourceTextureFolder;
        sc.FramesCount = senderSBC.FramesCount;
        sc.FramesPerSecond = senderSBC.FramesPerSecond;
        sc.Mode = ScenesPassingValues.TakeMode;
        sc.OnStickerControllerActivated.AddListener(scon =>
            {
                OnStickerControllerActivated(scon);
            });

        sc.BlurFactor = senderSBC.BlurFactor;
        sticker.transform.SetParent(Display.gameObject.transform);
        sticker.transform.localScale = Vector3.one;
        // Double stickers sit a quarter of the display width left (position -1) or right (+1) of
        // centre: on a 1080-wide display that is x = -270 or 270. Single stickers stay at 0.
        float xPos = isDouble ? (position) * Display.gameObject.transform.GetComponent<RectTransform>().rect.width / 4 : 0;
        sticker.transform.localPosition = new Vector3(xPos, 0, 0);

        Texture2D tex = sticker.transform.Find("Stretchable/StickerContent").GetComponent<Image>().sprite.texture;
        int width = tex.width;
        int height = tex.height;
        // The longer side is fixed to a third of the display width and the other side is scaled by
        // the aspect ratio: with a 1080 display and a 200x100 texture, w = 360 and h = 180.
        float w = Display.GetComponent<RectTransform>().rect.width / 3;
        float h = Display.GetComponent<RectTransform>().rect.width / 3;
        if (width > height)
            h = w * height / width;
        else
            w = h * width / height;

        sticker.transform.Find("Stretchable").GetComponent<RectTransform> ().sizeDelta = new Vector2(w, h);

        // geometric reference
        float refSize = Display.gameObject.transform.GetComponent<RectTransform>().rect.width / 5;
        sticker.transform.Find("TargetImage").GetComponent<RectTransform>().sizeDelta = new Vector2(refSize, refSize);

        // Set before VisualActiveThis so the sticker can use the button's starting scale when it
        // activates.
        sc.InitialiLocalScale = senderSBC.InitialiLocalScale;
        sc.VisualActiveThis();
    }

	/// <summary>
	/// Removes the sticker placed last, meaning the highest-index child of Display that has a
	/// StickerController, and refreshes the buttons, dragging and highlight.
	/// </summary>
	public void TrashButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;

		if (StickersCount () == 0)
			return;

		GameObject lastChild = GetLastSiblingOfThisType ();
		_activeStickerController = string.Empty;
		// DestroyImmediate, rather than Destroy, removes the child at once, so the StickersCount
		// calls below no longer count it; Destroy would leave it in place until the end of the
		// frame.
		Object.DestroyImmediate (lastChild);

		ActivateStickerButtons ();
		ActivateImageDrag ();
		ActivateSpriteStickerButton ();
	}

	/// <summary>
	/// The take mode recorded by the earlier scene chooses between the video pipeline and the photo
	/// pipeline.
	/// </summary>
	public void DoneButtonClick() {
		if (gameObject.scene.name != NavigationManager.CurrentSceneName)
			return;

		if (ScenesPassingValues.TakeMode == TakeMode.Video)
			StartCoroutine (DoneButtonProssesVideo ());
		else
			StartCoroutine (DoneButtonProssesPhoto ());
	}

	#endregion
	#region ProcessVideo
	/// <summary>
	/// Photo pipeline: build or reuse CPhoto, collect the sticker corners, build the result list,
	/// then draw blurs and stickers, for 2 stages in all.
	/// </summary>
	public IEnumerator DoneButtonProssesPhoto() {
		ProcessingCanvas.gameObject.SetActive (true);
		yield return null;

		// The CPhoto is rebuilt when none exists or when the photo was dragged since the last
		// build, because its source was added with the cut offset of that time.
		if (_cPhoto == null || PhotoImage.GetComponent<PhotoImageController> ().HasDragged) {
			PhotoImage.GetComponent<PhotoImageController> ().HasDragged = false;
			Initialize (_cPhoto, ScenesPassingValues.InitialTextureFormat);
		} else
			GetInitValues (_cPhoto);
	}

	/// <summary>
	/// Creates a new CPhoto in _cPhoto from the first byte buffer and the current cut rectangle,
	/// then collects the stickers; the cPhoto argument is not read.
	/// </summary>
	public void Initialize(CPhoto cPhoto, TextureFormat format) {
		_cPhoto = new CPhoto (7f, ScenesPassingValues.FPS);
		_cPhoto.Add (ScenesPassingValues.ImgeByteList [0], ScenesPassingValues.TextureCutRectOffset, ScenesPassingValues.OriginalTextureWidth, ScenesPassingValues.OriginalTextureHeight, format);

		GetInitValues (_cPhoto);
	}

	/// <summary>
	/// Collects every StickerController child of Display into the CPhoto: for each, it finds the
	/// texture-space corners of its Stretchable rect and its z rotation, then starts the result
	/// list stage.
	/// </summary>
	public void GetInitValues(CPhoto cPhoto) {

		// Clearing first keeps a sticker from being added twice on a repeated Done; the
		// GetStickerBy check below also skips folders that are already listed, so a double sticker
		// adds its controller once but its actor twice.
		if (cPhoto.StickerList != null)
			cPhoto.StickerList.Clear ();

		for (int i = 0; i < Display.transform.childCount; i++) {

			Transform child = Display.transform.GetChild (i);
			if (child.GetComponent<StickerController>() == null)
				continue;

            // The inner rect's top-left within the sticker plus the sticker's top-left within the
            // display gives the inner rect's top-left in display units, with y pointing down.
            RectTransform childRT = child.GetComponent<RectTransform>();
            RectTransform srickerRT = child.transform.Find("Stretchable").GetComponent<RectTransform>();
            Vector2 localRelativePos = GetRelativePos(srickerRT, childRT);
            Vector2 childRelativePos = GetRelativePos(childRT, _displayImageRT);
            Vector2 relativePos = new Vector2(localRelativePos.x + childRelativePos.x, localRelativePos.y + childRelativePos.y);
            Point[] corners = GetCutCorners(srickerRT, relativePos, ScenesPassingValues.TextureCutRectOffset.top, ScenesPassingValues.TextureCutRectOffset.bottom, _wFactor, _hFactor);
            StickerController sc = child.GetComponent<StickerController>();

            if (cPhoto.GetStickerBy(sc.ResourceTextureFolder) == null)
                cPhoto.StickerList.Add(sc);

            // The photo actor also carries the Stretchable rotation, so the rendered sticker
            // matches the on-screen tilt.
            cPhoto.AddActor(sc.ResourceTextureFolder, corners, child.transform.Find("Stretchable").localEulerAngles.z);

		}

		InitializeResultList (cPhoto);
	}

    /// <summary>
    /// Converts a child's anchoredPosition, taken as an offset from the parent's centre with y up,
    /// into the top-left corner of its scaled rect, measured from the parent's top-left with y
    /// down.
    /// </summary>
    public static Vector2 GetRelativePos(RectTransform childRT, RectTransform parentRT)
    {
        float parentWidth2 = parentRT.rect.width / 2;
        float parentHeight2 = parentRT.rect.height / 2;
        // For example, a 1080x1440 parent and a child anchored at (100, 200) give an absolute
        // centre of (640, 520); a 300x300 child at scale 1 then has its top-left at (490, 370).
        Vector2 absolutePos = new Vector2(childRT.anchoredPosition.x + parentWidth2, parentHeight2 - childRT.anchoredPosition.y);
        float width = childRT.rect.width * childRT.localScale.x;
        float height = childRT.rect.height * childRT.localScale.y;
        int x = Mathf.FloorToInt(absolutePos.x - width / 2);
        int y = Mathf.FloorToInt(absolutePos.y - height / 2);

        return new Vector2(x,y);
    }

	/// <summary>
	/// Result-list stage of the photo pipeline; it reports the progress of each frame and hands
	/// over to DrawStickers when finished.
	/// </summary>
	public void InitializeResultList(CPhoto cPhoto) {
		_currentStep++;
		// The CV type passed in comes from the initial texture format, so the result matrices
		// match how the source bytes were laid out.
		StartCoroutine (cPhoto.InitializeResultList(Helper.TextureFormatToCvType(ScenesPassingValues.InitialTextureFormat), (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100f * currentFrame / totalFrame);
		}, 
		finish => {
			SetProcessingScreen (_currentStep, 100);
			DrawStickers (cPhoto);
		}));
	}

	/// <summary>
	/// Final photo stage: drawing the blurs and then the actors both count as one step, after which
	/// the sticker textures are released and Preview is pushed.
	/// </summary>
	public void DrawStickers(CPhoto cPhoto) {
		_currentStep++;
		// Blurs go first, within the same step, so the stickers are drawn sharp on top of them.
		StartCoroutine (cPhoto.DrawBlurs(this, (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100 * (currentFrame / (float)totalFrame));
		}, 
		blurred => StartCoroutine (cPhoto.DrawActors(this, (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100 * (currentFrame / (float)totalFrame));
		}, 
		finish => {
			// ClearStickers runs before the push; this releases the placed stickers' textures, and
			// the result list alone carries the rendered output.
			SetProcessingScreen (_currentStep, 100);
			ClearStickers ();
			ScenesPassingValues.ResutlMatList = cPhoto.ResultList;
			NavigationManager.PushScene("Preview", TransitionType.Left);
		}))));
	}

	/// <summary>
	/// Video pipeline: load the frames into CMovie, collect the sticker corners, generate raw
	/// points, build the result list, then draw, for up to 4 stages.
	/// </summary>
	public IEnumerator DoneButtonProssesVideo() {
		ProcessingCanvas.gameObject.SetActive (true);
		yield return null;


		// Frames are loaded only on the first Done; after a return from Preview the existing
		// CMovie is reused and the load stage is skipped.
		if (_cMovie == null)
			Initialize (_cMovie);
		else
			GetInitValues (_cMovie);
	}

	/// <summary>
	/// First video stage: creates _cMovie and adds every buffer in ImgeByteList, cropped to the cut
	/// rectangle, then moves on to GetInitValues when done.
	/// </summary>
	public void Initialize(CMovie cMovie) {

		_currentStep++;

		_cMovie = new CMovie (ScenesPassingValues.FPS);
		StartCoroutine (_cMovie.Add(ScenesPassingValues.InitialTextureFormat, ScenesPassingValues.ImgeByteList, ScenesPassingValues.TextureCutRectOffset, ScenesPassingValues.OriginalTextureWidth, ScenesPassingValues.OriginalTextureHeight, (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100 * ((float)currentFrame / totalFrame));
		}, 
		finish => {

			SetProcessingScreen (_currentStep, 100);
			GetInitValues (_cMovie);

		}));
	}

	/// <summary>
	/// Video version of the corner collection: it uses the square TargetImage reference rather than
	/// Stretchable and passes no rotation, then starts raw point generation.
	/// </summary>
	public void GetInitValues(CMovie cMovie) {

		if (cMovie.StickerList != null)
			cMovie.StickerList.Clear ();

		// The loop stops two short of childCount and reads a StickerController from each child
		// without checking it.
		for (int i = 0; i < Display.transform.childCount - 2; i++) {

			Transform child = Display.transform.GetChild (i);
            
            RectTransform childRT = child.GetComponent<RectTransform>();
            RectTransform srickerRT = child.transform.Find("TargetImage").GetComponent<RectTransform>();
            Vector2 localRelativePos = GetRelativePos(srickerRT, childRT);
            Vector2 childRelativePos = GetRelativePos(childRT, _displayImageRT);
            Vector2 relativePos = new Vector2(localRelativePos.x + childRelativePos.x, localRelativePos.y + childRelativePos.y);
            Point[] corners = GetCutCorners(srickerRT, relativePos, ScenesPassingValues.TextureCutRectOffset.top, ScenesPassingValues.TextureCutRectOffset.bottom, _wFactor, _hFactor);
            StickerController sc = child.GetComponent<StickerController>();

            if (cMovie.GetStickerBy(sc.ResourceTextureFolder) == null)
                cMovie.StickerList.Add(sc);

            cMovie.AddActor(sc.ResourceTextureFolder, corners);
		}

		GenerateRawPoints (cMovie);
	}

	/// <summary>
	/// Raw points stage, reached only on the video path; the coroutine receives this component, and
	/// GenerateRawPoints runs before the result list is built.
	/// </summary>
	public void GenerateRawPoints(CMovie cMovie) {

		_currentStep++;

		StartCoroutine (cMovie.GenerateRawPoints(this, (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100 * (currentFrame / (float)totalFrame));
		}, 
		finish => {
			SetProcessingScreen (_currentStep, 100);
			InitializeResultList (cMovie);
		}));
	}

	/// <summary>
	/// Video result-list stage; unlike the photo overload it passes no CV type.
	/// </summary>
	public void InitializeResultList(CMovie cMovie) {
		_currentStep++;
		StartCoroutine (cMovie.InitializeResultList((currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100f * currentFrame / totalFrame);
		}, 
		finish => {
			SetProcessingScreen (_currentStep, 100);
			DrawStickers (cMovie);
		}));
	}

	/// <summary>
	/// Final video stage: draws the actors with no blur pass, releases the sticker textures,
	/// publishes the result list and pushes Preview.
	/// </summary>
	public void DrawStickers(CMovie cMovie) {
		_currentStep++;
		StartCoroutine (cMovie.DrawActors(this, (currentFrame, totalFrame) => {
			SetProcessingScreen (_currentStep, 100 * (currentFrame / (float)totalFrame));
		}, 
		finish => {
			SetProcessingScreen (_currentStep, 100);
			ClearStickers ();
			ScenesPassingValues.ResutlMatList = cMovie.ResultList;
			NavigationManager.PushScene("Preview", TransitionType.Left);
		}));
	}

	/// <summary>
	/// Tells every placed sticker to release its textures; the sticker objects themselves stay
	/// under Display.
	/// </summary>
	private void ClearStickers() {
		for (int i = 0; i < Display.transform.childCount ; i++) {

			Transform child = Display.transform.GetChild (i);
			if (child.GetComponent<StickerController>() == null)
				continue;

			child.GetComponent<StickerController>().ClearTextures ();
		}
	}

	#endregion
	#region Utility And Visual functions

	/// <summary>
	/// Video counts 3 stages, or 4 when arriving from the take scene, because the frame load stage
	/// still has to run; photo always counts 2.
	/// </summary>
	private int CalcTotalSteps(bool fromTakeScene) {
		int count = (ScenesPassingValues.TakeMode == TakeMode.Video) ? KVideoResumenSteps : KPhotoResumeSteps;
		return (ScenesPassingValues.TakeMode != TakeMode.Video) ? count : (fromTakeScene) ? count + 1 : count;
	}

	/// <summary>
	/// Formats, for example, step 2 of 4 at 37.5 as "(2/4) : 37.5%" after the prefix; exactly 0 and
	/// exactly 100 print without a decimal.
	/// </summary>
	private void SetProcessingScreen(int stepIndex, float percentaje) {
		if (percentaje == 100)
			StepText1.text = string.Format("{0} ({1}/{2}) : 100%", KStringProcessing, stepIndex, _totalSteps);
		else if (percentaje == 0)
			StepText1.text = string.Format("{0} ({1}/{2}) : 0%", KStringProcessing, stepIndex, _totalSteps);
		else
			StepText1.text = string.Format("{0} ({1}/{2}) : {3}%", KStringProcessing, stepIndex, _totalSteps, percentaje.ToString("0.0"));
	}

	/// <summary>
	/// Hides the overlay and resets the text to step 1 at 0%, ready for the next Done.
	/// </summary>
	private void InitProcessingScreen() {
		ProcessingCanvas.gameObject.SetActive (false);
		SetProcessingScreen (1, 0);
	}

	/// <summary>
	/// Switches from the section buttons to the sticker panel, shows all three indicators in their
	/// section colours, marks the chosen mode white, sets the arrow sprites, and rebuilds the
	/// sticker buttons.
	/// </summary>
	private void SetModelButtonsVisualState() {
		ActiveSectionsButtons (false);

		_vaginaModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (true);
		_boobsModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (true);
		_dickModeButton.transform.GetChild (0).GetChild (0).gameObject.SetActive (true);

		// All three buttons are first reset to their own colours, so only the selected one remains
		// white after the switch.
		SetButtonVisualState (_dickModeButton, KDickSectionColor);
		SetButtonVisualState (_boobsModeButton, KBoobsSectionColor);
		SetButtonVisualState (_vaginaModeButton, KVaginaSectionColor);

		Sprite indicatorSprite = null;
		switch (_stickerMode) {

		case StickerMode.Dick:
			SetButtonVisualState (_dickModeButton, KModeButtonColorOn);
			indicatorSprite = Resources.Load<Sprite>("3_right");
			break;
		case StickerMode.Boobs:
			SetButtonVisualState (_boobsModeButton, KModeButtonColorOn);
			indicatorSprite = Resources.Load<Sprite>("2_right");
			break;
		case StickerMode.Vagina:
			SetButtonVisualState (_vaginaModeButton, KModeButtonColorOn);
			indicatorSprite = Resources.Load<Sprite>("1_right");
			break;
		}

		// The same sprite goes to both Next and Prev; if the mode matched no case, it would be
		// null.
		NextButton.transform.Find ("Image").GetComponent<Image> ().sprite = indicatorSprite;
		PrevButton.transform.Find ("Image").GetComponent<Image> ().sprite = indicatorSprite;

		// Rebuilding the panel destroys the old buttons, so button interactivity must be applied
		// again afterwards.
		InitializeStickers (_stickerMode);

		ActivateStickerButtons ();
	}

	private void SetButtonVisualState(GameObject buttonObject, Color color) {

		buttonObject.transform.Find ("IndicatorImage").GetComponent<Image> ().color = color;
	}

	/// <summary>
	/// Fits the display to the content width while keeping the visor's aspect ratio, then gives the
	/// control panel the remaining height.
	/// </summary>
	private void SetDisplaySizes() {

		// Visor sizes
		float visorWidht = ScenesPassingValues.VisorSizeDelta.x;
		float visorHeight = ScenesPassingValues.VisorSizeDelta.y;

		// Content sizes
		float contentWidht = ContentPanelRT.rect.width;
		float contentHeight = ContentPanelRT.rect.height;

		// For example, a 1080x1920 content panel and a 1080x1440 visor give a display height of
		// 1440 and a y of (1920-1440)/2 = 240.
		float displayHeight = visorHeight * contentWidht / visorWidht;
		Display.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidht, displayHeight);

		Display.transform.localPosition = new Vector3(Display.transform.localPosition.x, (contentHeight - displayHeight) / 2f, Display.transform.localPosition.z);

        // Continuing the example, the control panel is 480 high and sits at y = (480-1920)/2 =
        // -720, which fills the space below the display.
        float controlHeigth = contentHeight - displayHeight;
        ControlPanel.transform.GetComponent<RectTransform>().sizeDelta = new Vector2(contentWidht, controlHeigth);

        ControlPanel.transform.localPosition = new Vector3(ControlPanel.transform.localPosition.x, (controlHeigth - contentHeight) / 2f, ControlPanel.transform.localPosition.z);
    }

	/// <summary>
	/// Sizes the photo so that it covers the display area without distortion: the texture's aspect
	/// ratio is kept, and the side that overflows extends past the display.
	/// </summary>
	private void setPhotoImageSizes() {

		// Texture sizes
		float textureWidth = ScenesPassingValues.OriginalTextureWidth;
		float textureHeight = ScenesPassingValues.OriginalTextureHeight;

		// Visor sizes
		float visorWidht = ScenesPassingValues.VisorSizeDelta.x;
		float visorHeight = ScenesPassingValues.VisorSizeDelta.y;

		// Content sizes
		float contentWidht = ContentPanelRT.rect.width;
		float contentHeight = ContentPanelRT.rect.height;

		float photoH = visorHeight * contentWidht / visorWidht;
		float textureAspect = textureWidth / textureHeight;
		float viewportAspect = contentWidht / photoH;

		float photoWidth = contentWidht;
		float photoHeight = photoH;
		// For example, a viewport of 1080x1440 (aspect 0.75) and a 1920x1080 texture (aspect about
		// 1.78) give a photo of 2560x1440, wider than the display.
		if (textureAspect > viewportAspect)
			photoWidth = photoHeight * textureAspect;
		else
			photoHeight = photoWidth / textureAspect;

		PhotoImage.transform.GetComponent<RectTransform>().sizeDelta = new Vector2( photoWidth, photoHeight ); 
	}

	/// <summary>
	/// Maps the visible display window, centred on the photo, from UI units back to original
	/// texture pixels and stores it in TextureCutRectOffset as the x offset, y offset, width and
	/// height.
	/// </summary>
	private void setCutRectOffset() {

		Rect photoImageRect = PhotoImage.GetComponent<RectTransform>().rect;
		Rect displayRect = Display.GetComponent<RectTransform>().rect;

		// With a 2560x1440 photo and a 1080x1440 display, the local x offset is 740 and the y
		// offset is 0; scaled to a 1920-wide texture, they become 555 and 0.
		float xOffsetLocal = (photoImageRect.width - displayRect.width) / 2f;
		float yOffsetLocal = (photoImageRect.height - displayRect.height) / 2f;

		float widthLocal = displayRect.width;
		float heightLocal = displayRect.height;

		// R2 = (r1 *width1)/width2
		float xOffsetGlobal = (xOffsetLocal * ScenesPassingValues.OriginalTextureWidth) / photoImageRect.width;
		float yOffsetGlobal = (yOffsetLocal * ScenesPassingValues.OriginalTextureHeight) / photoImageRect.height;
		float widthGlobal = (widthLocal * ScenesPassingValues.OriginalTextureWidth) / photoImageRect.width;
		float heightGlobal = (heightLocal * ScenesPassingValues.OriginalTextureHeight) / photoImageRect.height;

		// The width and height are passed through Helper.RoundToLowestMultiple with 16 and 2
		// before they are stored.
		int cutWidth = Helper.RoundToLowestMultiple (Mathf.CeilToInt (widthGlobal), 16);
		int cutHeight = Helper.RoundToLowestMultiple (Mathf.CeilToInt (heightGlobal), 2);

		// The RectOffset constructor takes (left, right, top, bottom), so the width ends up in top
		// and the height in bottom; Start and the GetInitValues methods read them from those
		// slots.
		ScenesPassingValues.TextureCutRectOffset = new RectOffset (Mathf.CeilToInt (xOffsetGlobal), Mathf.CeilToInt (yOffsetGlobal), cutWidth, cutHeight);
	}

    /// <summary>
    /// Returns the four texture-space corners of a rect whose top-left sits at childRelativePos,
    /// scaling position and scaled size by the factors; the textureWidth and textureHeight
    /// parameters are not read.
    /// </summary>
    private Point[] GetCutCorners(RectTransform childRT, Vector2 childRelativePos, int textureWidth, int textureHeight, float wFactor, float hFactor)
    {
        float width = (childRT.rect.width * childRT.localScale.x);
        float height = (childRT.rect.height * childRT.localScale.y);
        // The x and y of the top-left corner and the cut width and height, all in texture pixels.
        // The points run clockwise from the top-left.
        int x = Mathf.FloorToInt(childRelativePos.x * wFactor);
        int y = Mathf.FloorToInt(childRelativePos.y * hFactor);
        // With wFactor 0.75, a rect at x 490 and 300 units wide maps to x 367 with a cut width of
        // 225.
        int cutWidth = Mathf.FloorToInt(width * wFactor);
        int cutHeight = Mathf.FloorToInt(height * hFactor);

        return new Point[]{
            new Point(x, y),
            new Point(x + cutWidth, y),
            new Point(x + cutWidth, y + cutHeight),
            new Point(x, y + cutHeight)
        };
    }
		
	/// <summary>
	/// Iterating from the last child keeps the indices valid while each child is destroyed
	/// immediately.
	/// </summary>
	private void RemoveStickersFromPanel() {

		for (int i = ContentStickerPanel.transform.childCount - 1; i > -1; i--)
			Object.DestroyImmediate (ContentStickerPanel.transform.GetChild (i).gameObject);
	}
    //Creacion de pegatinas en el panel -- para agregar pegatina se crea la pegatina aqui(template)

    private void InitializeStickers(StickerMode mode) {
		
		// Old buttons are removed first, so that switching modes never leaves buttons from another
		// section in the panel.
		RemoveStickersFromPanel ();

		switch (mode) {
			case StickerMode.Dick: 
				// The arguments are the folder pair, the frame count, the shared FPS, the blur
				// factor and the initial sticker scale; "Box", for example, has 91 frames, blur 4
				// and scale 2.7.
				InitializeSticker(new string[] {"Berenjena", string.Empty}, 26, ScenesPassingValues.FPS, 2, 1);
				InitializeSticker(new string[] {"Box", string.Empty}, 91, ScenesPassingValues.FPS, 4, 2.7f);
				InitializeSticker(new string[] {"Saber", string.Empty}, 90, ScenesPassingValues.FPS, 0, 2f);
				InitializeSticker(new string[] {"Bottle", string.Empty}, 82, ScenesPassingValues.FPS, 0, 2.8f);	
				InitializeSticker(new string[] {"Cobra", string.Empty}, 61, ScenesPassingValues.FPS, 0, 2f);	
				InitializeSticker(new string[] {"Trump2", string.Empty}, 80, ScenesPassingValues.FPS, 0, 1f);	
				break;
			case StickerMode.Boobs: 
				InitializeSticker(new string[] {"Knocker", "Knocker"}, 22, ScenesPassingValues.FPS, 0, 1f);
				InitializeSticker(new string[] {"Mountain", "Mountain"}, 100, ScenesPassingValues.FPS, 0, 1f);	
				InitializeSticker(new string[] {"Airplane", "Airplane"}, 90, ScenesPassingValues.FPS, 0, 1f);	
				InitializeSticker(new string[] {"ZepellingLeft", "ZepellingRight"}, 91, ScenesPassingValues.FPS, 0, 1f);	
				InitializeSticker(new string[] {"MetralletaLeft", "MetralletaRight"}, 168, ScenesPassingValues.FPS, 0, 1f);	
				break;
			case StickerMode.Vagina: 
				InitializeSticker(new string[] {"Hours", string.Empty}, 25, ScenesPassingValues.FPS, 0, 1f);
				InitializeSticker(new string[] {"Castity", string.Empty}, 30, ScenesPassingValues.FPS, 0, 1f);
				InitializeSticker(new string[] {"Shell", string.Empty}, 91, ScenesPassingValues.FPS, 0, 1f);	
				InitializeSticker(new string[] {"Sauron", string.Empty}, 72, ScenesPassingValues.FPS, 0, 1f);	
				InitializeSticker(new string[] {"Trump", string.Empty}, 80, ScenesPassingValues.FPS, 0, 1f);	
				break;
		}
		ActivateSpriteStickerButton ();
	}
    //Pegatinas

    private void InitializeSticker(string[] resourceTextureFolder, int frameCount, float fps, int blurFactor, float initialiLocalScale) {

		// Each button is built from the StickerButton resource prefab and stores its settings,
		// which CreateStickerController later copies onto the placed sticker.
		GameObject sticker =  Instantiate (Resources.Load ("StickerButton")) as GameObject;
		StickerButtonController sbc = sticker.GetComponent<StickerButtonController> ();
		sbc.ResourceTextureFolder = resourceTextureFolder;
		sbc.FramesCount = frameCount;
		sbc.FramesPerSecond = fps;
		// The button passes itself back, so StickerButtonClick can read its folders and settings.
		sbc.OnButtonClick.AddListener (sc => {
			StickerButtonClick (sc);
		});

		sbc.transform.SetParent (ContentStickerPanel.transform);
		sbc.transform.localScale = Vector3.one;

		sbc.BlurFactor = blurFactor;
		sbc.InitialiLocalScale = initialiLocalScale;
	}

	/// <summary>
	/// Limits placement: in boobs mode fewer than 2 stickers keeps the buttons enabled, otherwise
	/// fewer than 3; Done is enabled whenever at least one sticker is placed.
	/// </summary>
	private void ActivateStickerButtons() {

		int stickersCount = StickersCount ();
		// One double sticker adds 2 children, so in boobs mode a single pair already reaches the
		// limit and disables the panel.
		bool isOn = (_stickerMode == StickerMode.Boobs) ? stickersCount < 2 : stickersCount < 3;

		for (int i = 0; i < ContentStickerPanel.transform.childCount; i++) 
			ContentStickerPanel.transform.GetChild (i).GetComponent<StickerButtonController>().Interactable = isOn;

		DoneButton.interactable = stickersCount > 0;
	}

	/// <summary>
	/// The drag hint and photo dragging are available only while no sticker is placed, which keeps
	/// the image from moving under stickers that are already positioned.
	/// </summary>
	private void ActivateImageDrag() {

		float alpha = (StickersCount () == 0) ? 1 : 0; 

		Color color = DragMessage.color;
		color.a = alpha;

		DragMessage.color = color;

		PhotoImage.GetComponent<PhotoImageController> ().CanDrag = StickersCount () == 0;
	}

	/// <summary>
	/// Counts the Display children that have a StickerController, skipping the photo and any other
	/// non-sticker children.
	/// </summary>
	private int StickersCount() {

		int result = 0;

		for (int i = 0; i < Display.transform.childCount; i++) {

			Transform child = Display.transform.GetChild (i);
			if (child.GetComponent<StickerController>() == null)
				continue;

			result++;
		}

		return result;
	}

	/// <summary>
	/// Returns the highest-index Display child with a StickerController, or null when there is
	/// none; TrashButtonClick checks the count first.
	/// </summary>
	private GameObject GetLastSiblingOfThisType() {

		int lastChild = -1;
		for (int i = 0; i < Display.transform.childCount; i++) {

			Transform child = Display.transform.GetChild (i);
			if (child.GetComponent<StickerController>() != null)
				lastChild = i;
		}
			
		return lastChild == -1 ? null : Display.transform.GetChild (lastChild).gameObject;
	}

	/// <summary>
	/// The section buttons and the sticker panel with its arrows are mutually exclusive: true shows
	/// the sections, false shows the stickers.
	/// </summary>
	private void ActiveSectionsButtons(bool active) {

		StickersSectionsButtonsPanel.SetActive (active);
		StickersButtonPanel.SetActive (!active);
		NextButton.SetActive (!active);
		PrevButton.SetActive (!active);
	}

	/// <summary>
	/// Fired by a placed sticker when it becomes active; it records the sticker's folder and
	/// updates the button highlights.
	/// </summary>
	private void OnStickerControllerActivated(StickerController sc) {
		_activeStickerController = sc.ResourceTextureFolder;
		ActivateSpriteStickerButton ();
	}

	private void ActivateSpriteStickerButton() {
		for (int i = 0; i < ContentStickerPanel.transform.childCount; i++) {

			StickerButtonController button = ContentStickerPanel.transform.GetChild (i).GetComponent<StickerButtonController> ();

			// A button lights up when either of its folders matches the active one; the empty
			// check stops a single sticker's empty second folder from matching when nothing is
			// active.
			button.SetButtonActive(button.ResourceTextureFolder[0] == _activeStickerController ||                                    
                                 (button.ResourceTextureFolder[1] == _activeStickerController && _activeStickerController != string.Empty));
		}
	}

	/// <summary>
	/// Rescales the gallery texture to the reference dimension and rotates it through OpenCV unless
	/// its orientation is Up or Downr, then stores its size and raw bytes as the only entry of
	/// ImgeByteList.
	/// </summary>
	private void ProcessGalleryImage(Texture2D tex, ImageAndVideoPicker.ImageOrientation imgOrientation) {

		Texture2D newTexture = Helper.ReescaleImage (tex, new Size (tex.width, tex.height), ScenesPassingValues.ReferenceTextureDimension);

		Texture2D textureToAdd = newTexture;

		// In the rotated case, the intermediate Mats and the rescaled texture are released as soon
		// as the rotated copy exists.
		if (imgOrientation != ImageAndVideoPicker.ImageOrientation.Up && imgOrientation != ImageAndVideoPicker.ImageOrientation.Downr)
		{
			Mat imgMatRef = new Mat (newTexture.height, newTexture.width, Helper.TextureFormatToCvType (newTexture.format));
			Utils.texture2DToMat (newTexture, imgMatRef);

			Mat imgMatRes = Helper.Rotate (imgMatRef, imgOrientation);

			Texture2D rotatedTexture = new Texture2D (imgMatRes.cols (), imgMatRes.rows (), newTexture.format, false, true);
			Utils.matToTexture2D (imgMatRes, rotatedTexture);
			imgMatRef.Dispose ();
			imgMatRes.Dispose ();
			Object.DestroyImmediate (newTexture);

			textureToAdd = rotatedTexture;
		}

		// The stored width and height come from the rescaled or rotated texture, so that later
		// size and cut calculations match the bytes added below.
		ScenesPassingValues.OriginalTextureWidth = textureToAdd.width;
		ScenesPassingValues.OriginalTextureHeight = textureToAdd.height;

		// Clearing an existing list rather than appending guarantees that index 0, which Start and
		// the photo pipeline read, is this image.
		if (ScenesPassingValues.ImgeByteList == null)
			ScenesPassingValues.ImgeByteList = new List<byte[]> ();
		else
			ScenesPassingValues.ImgeByteList.Clear ();

		ScenesPassingValues.ImgeByteList.Add (textureToAdd.GetRawTextureData ());
	}

	#endregion
}
