/*
 * Previews the result frames kept in ScenesPassingValues.ResutlMatList, loops them at the stored
 * FPS, and saves them as an MP4 through the video encoder. Start sizes the display, shows the
 * first frame and prepares the encoder. Play starts a loop driven by FixedUpdate, and Save fades
 * in a progress overlay and then encodes. The encoder's SavedEnd event clears every frame and
 * temporary texture file and returns to the Welcome scene. Every button handler ignores clicks
 * while saving and when this scene is not the current one.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
public class PreviewController : MonoBehaviour {

	private const string KStringProcessingVideo = "YOUR TRICKPIC IS BEING SAVED";
	private const string KStringProcessedVideo = "YOUR TRICKPIC HAS BEEN SAVED";
	private const string KStringDone = "DONE!";

	public GameObject SceneTransition;
	public GameObject DisplayImage;
	public GameObject PlayButton;

	public Text   Title;
	public Text   SubTitle; 
	public Image  CheckedImage;

	public GameObject ResultGameObject;
	public RectTransform ContentRT;
	public RectTransform ButtonContent;
	public GartevioVideoEncoder VideoEncoder;

	private const float KEndTime = 1.0f;
	private const int KDisplayMargin = 90;
	/// <summary>
	/// _play gates FixedUpdate, and _saving locks every button once a save starts.
	/// </summary>
	private bool _play,_saving;
	private float _playStartTime;
	private Texture2D _texture;

	/// <summary>
	/// The handler is subscribed only while the component is enabled, so a disabled preview ignores
	/// a finished save.
	/// </summary>
	private void OnEnable(){
		VideoEncoder.SavedEnd += OnSaved;
	}

	private void OnDisable(){
		VideoEncoder.SavedEnd -= OnSaved;
	}

	/// <summary>
	/// When the scene starts hidden, the transition panel is pushed right by the full canvas width
	/// so it sits off screen.
	/// </summary>
	public void Awake () {
		//pantalla de transicion ocultada
		if (!NavigationManager.CurrentSceneHidenOnAwake) {
			return;
		}
		Transform canvas = SceneTransition.transform.parent;
		float canvasWidth = canvas.GetComponent <RectTransform>().rect.width;
		Vector2 offsetMin = SceneTransition.transform.GetComponent<RectTransform> ().offsetMin;
		Vector2 offsetMax = SceneTransition.transform.GetComponent<RectTransform> ().offsetMax;
		SceneTransition.transform.GetComponent<RectTransform> ().offsetMin = new Vector2 (canvasWidth, offsetMin.y);
		SceneTransition.transform.GetComponent<RectTransform> ().offsetMax = new Vector2 (canvasWidth, offsetMax.y);
	}

	IEnumerator Start () {
		_play = false;
		_saving = false;
		yield return null;
		SetDisplaySizes ();
        
		// The texture matches the crop size, taking width from top and height from bottom, in the
		// stored initial texture format.
		_texture = new Texture2D (ScenesPassingValues.TextureCutRectOffset.top, ScenesPassingValues.TextureCutRectOffset.bottom, ScenesPassingValues.InitialTextureFormat, false, true);
		DisplayImage.GetComponent <RawImage>().texture = _texture;


        

		// Shows the first frame, then disposes and removes the last mat, which leaves one frame
		// fewer for playback and encoding.
		OpenCVForUnity.Utils.fastMatToTexture2D (ScenesPassingValues.ResutlMatList [0], _texture);
		ScenesPassingValues.ResutlMatList [ScenesPassingValues.ResutlMatList.Count - 1].Dispose ();
		ScenesPassingValues.ResutlMatList.RemoveAt (ScenesPassingValues.ResutlMatList.Count - 1);

		// The file name is built from the current local time, and the frame rate and size come
		// from the stored FPS and the texture.
		VideoEncoder.Initialize ("TP_" + DateTime.Now.ToString ("yyyy-MM-dd_HH-mm-ss") + ".mp4",
			(int)ScenesPassingValues.FPS, _texture.width, _texture.height);
        
		InitResult();
		yield return null;
		GC.Collect ();

        
	}

	public void FixedUpdate(){
		if (!_play) {
			return;
		}
        
		// Elapsed seconds times FPS, wrapped by the frame count and truncated: at 30 FPS after 2.5
		// s with 40 frames, 75 % 40 gives frame 35.
		int currentFrame = (int)((Time.time - _playStartTime) * ScenesPassingValues.FPS % (ScenesPassingValues.ResutlMatList.Count));
        
		OpenCVForUnity.Utils.fastMatToTexture2D (ScenesPassingValues.ResutlMatList [currentFrame], _texture);
	}

	public void BackButtonClick(){
		if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
			return;
		}
		if (_saving) {
			return;
		}
		_play = false;
		
		NavigationManager.PopScene (TransitionType.Right, string.Empty);
	}

	public void PlayButtonClick(){
		if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
			return;
		}
		if (_saving) {
			return;
		}
		PlayButton.SetActive (false);
		_playStartTime = Time.time;
		_play = true;
	}

	public void SaveButtonClick(){
		if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
			return;
		}
		if (_saving) {
			return;
		}
		_saving = true;
		_play = false;

		GC.Collect ();

		// Encoding starts only after the overlay reports its fade finished. The progress callback
		// shows the percentage, so 15 and 60 show 25.0%, and the final callback switches to the
		// done text and check mark.
		ShowResult ((finish) => {
            
			StartCoroutine (VideoEncoder.Encode (ScenesPassingValues.ResutlMatList,
				( currentFrame,  totalFrame) => {
					float percentajeCompleted = (100.0f * currentFrame) / totalFrame;
					Title.text = percentajeCompleted.ToString ("0.0") + "%";
				}, (savedFinish) => {
					GC.Collect();
					Title.text = KStringDone;
					SubTitle.text = KStringProcessedVideo.Replace("\\n", "\n");
					CheckedImage.gameObject.SetActive (true);
				}));
		});


	}

	public void GotoTakeButtonClick(){
		if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
			return;
		}
		if (_saving) {
			return;
		}
		_play = false;
		// Frames and files are cleared before going back to the Take scene.
		ClearFrames ();
		NavigationManager.PopScene (TransitionType.DisolveOutModal, "Take");
	}

	/// <summary>
	/// The display takes the content width minus both margins and keeps the visor aspect ratio.
	/// Content 900 wide with a 1080x1920 visor gives 720x1280. The button area takes the height
	/// that is left, placed below the center.
	/// </summary>
	private void SetDisplaySizes(){
        

		float widthTextureMat = ScenesPassingValues.VisorSizeDelta.x;
		float heighthTextureMat = ScenesPassingValues.VisorSizeDelta.y;

		float contentWidth = ContentRT.GetComponent <RectTransform>().rect.width;
		float contentHeight = ContentRT.GetComponent <RectTransform>().rect.height;

		float displayWidth = contentWidth - 2 * KDisplayMargin;
		float displayHeight = heighthTextureMat * displayWidth / widthTextureMat;
		DisplayImage.transform.GetComponent<RectTransform> ().sizeDelta = new Vector2 (displayWidth, displayHeight);
		DisplayImage.transform.localPosition = new Vector3 (DisplayImage.transform.localPosition.x, ((contentHeight - displayHeight) / 2.0f) - KDisplayMargin, DisplayImage.transform.localPosition.z);

		float buttonHeight = contentHeight - displayHeight;
		ButtonContent.sizeDelta = new Vector2 (ButtonContent.sizeDelta.x, buttonHeight);
		ButtonContent.localPosition = new Vector3 (ButtonContent.localPosition.x, (buttonHeight - contentHeight) / 2.0f, ButtonContent.localPosition.z);
	}

	private void InitResult(){
		ResultGameObject.SetActive (false);
	}

	private void OnSaved(System.Object sender){
		ScreenshotSaved ();
	}
	/// <summary>
	/// Resets the overlay to transparent with 0% and the processing text, then calls back only when
	/// the fade reports it finished.
	/// </summary>
	private void ShowResult(Action<bool> CallBack){
		CanvasGroup canvasGroup = ResultGameObject.transform.Find ("ToFade").GetComponent<CanvasGroup> ();
		canvasGroup.alpha = 0.0f;
        
		Title.text = "0%";
		SubTitle.text = KStringProcessingVideo.Replace("\\n", "\n");
		CheckedImage.gameObject.SetActive (false);
		ResultGameObject.SetActive (true);
		NavigationManager.FadeInCanvasGroup (canvasGroup,(finish) =>{
			if(finish){
                
				CallBack.Invoke(true);
			}
		});
        
	}

	/// <summary>
	/// Reached through SavedEnd via OnSaved once the encoder finishes.
	/// </summary>
	private void ScreenshotSaved(){
		ClearFrames ();
		NavigationManager.PopScene (TransitionType.DisolveModal, "Welcome");
	}

	/// <summary>
	/// Removes the byte list, the texture files for every CMovie and CPhoto index, and all result
	/// mats, then sets the list to null, so the preview has no frames left after this.
	/// </summary>
	private void ClearFrames(){
		if (ScenesPassingValues.ImgeByteList != null) {
			ScenesPassingValues.ImgeByteList.Clear ();
			ScenesPassingValues.ImgeByteList = null;
		}
		for (int i = 0; i < CMovie.TextureCount; i++) {
			Helper.removImageFromDisk (CMovie.KTextureFilePrefix + i);
		}
		for (int i = 0; i < CPhoto.NumFrames; i++) {
			Helper.removImageFromDisk (CPhoto.KTextureFilePrefix + i);
		}

		for (int i = ScenesPassingValues.ResutlMatList.Count - 1; i >= 0; i--) {
			ScenesPassingValues.ResutlMatList [i].Dispose ();
		}
		ScenesPassingValues.ResutlMatList.Clear ();
        
		ScenesPassingValues.ResutlMatList = null;
	}
}
