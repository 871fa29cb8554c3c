/*
 * Shows one draggable, zoomable and rotatable sticker on a UI canvas and supplies its animation
 * frames as OpenCV Mats. Setting ResourceTextureFolder loads the design sprite for display and
 * reads frame 0's size to build a four-corner Mat. GetMat decodes FramesCount frame sprites on
 * first use and then picks a frame by index or by time; ClearTextures and UnloadMat dispose them
 * so the next GetMat reloads. Pointer-down records a grab offset that OnDrag reuses, and Update's
 * pinch flag blocks dragging while two fingers zoom and rotate the top sticker. Drag clamping
 * reads the canvas scaler that Start looks up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using OpenCVForUnity;
using Rect = UnityEngine.Rect;

public class StickerController : MonoBehaviour, IPointerDownHandler,IDragHandler {

    private string _resourceTextureFolder = string.Empty;

    private int _framesCount;
    private float _framesPerSecond;

    private Mat _sourceMat;

    private TakeMode _mode = TakeMode.Video;
    private float _initialiLocalScale = 1f;

    private const float _zoomSpeed = 0.01f;

    private bool _isPinch = false;

    /// <summary>
    /// Width and height of frame 0's texture, used as the corner coordinates in _sourceMat.
    /// </summary>
    private int _cols, _rows;

    /// <summary>
    /// Screen-space gap between the sticker's position and the press point, so a drag keeps the
    /// grab point instead of snapping the sticker's center to the finger.
    /// </summary>
    private Vector2 _offset = Vector2.zero;
    /// <summary>
    /// Decoded frames in index order; an empty list means "not loaded yet" and triggers LoadMats on
    /// the next GetMat.
    /// </summary>
    private List<Mat> _matList = new List<Mat>();

    private CanvasScaler _canvasScaler;

    public StickerControllerEvent OnStickerControllerActivated = new StickerControllerEvent();

    public string ResourceTextureFolder {
        get {
            return _resourceTextureFolder;
        }
        set {
            _resourceTextureFolder = value;
            // If the frame-0 sprite is missing, sprite is null and reading its texture throws.
            var designSprite = Resources.Load<Sprite>("Stickers/" + _resourceTextureFolder + "/design");
            var sprite = Resources.Load<Sprite>("Stickers/" + _resourceTextureFolder + "/0");
            _cols = sprite.texture.width;
            _rows = sprite.texture.height;
            // Four float points (0,0), (cols,0), (cols,rows), (0,rows); a 512x256 frame gives
            // (0,0), (512,0), (512,256), (0,256).
            _sourceMat = new Mat(4, 1, CvType.CV_32FC2);
            _sourceMat.put(0, 0, 0, 0, _cols, 0, _cols, _rows, 0, _rows);
            gameObject.transform.Find("Stretchable/StickerContent").GetComponent<Image>().sprite = designSprite;
        }
    }

    public TakeMode Mode {
        get {
            return _mode;
        }
        set {
            _mode = value;
            // Also changes drag clamping, which OnDrag picks by _mode.
            SetMode(_mode);
        }
    }

    public Vector2 TargetImageSize {
        get {
            var rect = transform.Find("TargetImage").GetComponent<RectTransform>().rect;
            return new Vector2(rect.width, rect.height);
        }
    }

    public Vector2 StickerSize {
        get {
            var rect = transform.Find("Stretchable").GetComponent<RectTransform>().rect;
            return new Vector2(rect.width, rect.height);
        }
    }

    public Vector2 StickerZoom {
        get {
            var localScale = transform.Find("Stretchable").localScale;
            return new Vector2(localScale.x, localScale.y);
        }
    }

    public float InitialiLocalScale {
        get {
            return _initialiLocalScale;
        }
        set {
            _initialiLocalScale = value;
            gameObject.transform.Find("Stretchable").localScale = new Vector3(value, value, 1);
        }
    }

    public int FramesCount {
        get {
            return _framesCount;
        }
        set {
            _framesCount = value;
        }
    }

    public float FramesPerSecond {
        get {
            return _framesPerSecond;
        }
        set {
            _framesPerSecond = value;
        }
    }

    public Mat SourceMat {
        get {
            return _sourceMat;
        }
    }

    public int BlurFactor {
        get;
        set;
    }

    private void Start() {
        _canvasScaler = GameObject.FindGameObjectWithTag("StickersCanvas").GetComponent<CanvasScaler>();
    }

    private void Update() {
        // Two touches act only on the sticker whose rank among sticker siblings equals the sticker
        // count minus one; both helpers skip the parent's final child.
        if (Input.touchCount == 2 && GetSiblingIndexOfThisType() == GetChildCountOfThisThype() - 1) {
            //two finger interaction with the last sticker
            _isPinch = true;
            var localTransform = gameObject.transform.Find("Stretchable");
            Touch touchOne = Input.GetTouch(0);
            Touch touchTwo = Input.GetTouch(1);

            Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;
            Vector2 touchTwoPrevPos = touchTwo.position - touchTwo.deltaPosition;

            float prevTouchDeltaMag = (touchOnePrevPos - touchTwoPrevPos).magnitude;
            float touchDeltaMag = (touchOne.position - touchTwo.position).magnitude;

            //pinch zoom out is positive
            var pinchZoom = prevTouchDeltaMag - touchDeltaMag;

            float zoom = localTransform.localScale.x;
            zoom -= pinchZoom * _zoomSpeed;

            //contraint zoom level in token
            var rectParent = gameObject.transform.parent.GetComponent<RectTransform>().rect;
            var rectSticker = localTransform.GetComponent<RectTransform>().rect;

            //calculate rotation, we take value between -90 and 90 degrees
            var touchCenter = (touchOne.position + touchTwo.position) / 2f;
            var anglePrev = angleBetweenTwoPointsWithFixedPoint(touchOnePrevPos, touchOne.position, touchCenter);
            var angle = angleBetweenTwoPointsWithFixedPoint(touchTwoPrevPos, touchTwo.position, touchCenter);

            // Each angle is the previous minus the current finger angle about the midpoint, in
            // radians. Example: finger A moves 359° to 1° (358°) and finger B moves 179° to 181°
            // (-2°); the average is 178°, and the fold below turns it into -2°.
            var total = (anglePrev + angle) / 2d;
            var totalDegrees = Mathf.Rad2Deg * total;
            totalDegrees %= 360;
            // Shifting by 180 turns a half-turn jump into a small step, so 178 becomes -2.
            totalDegrees = totalDegrees > 90 ? totalDegrees - 180 : totalDegrees;
            totalDegrees = totalDegrees < -90 ? totalDegrees + 180 : totalDegrees;

            if (_mode == TakeMode.Photo) {
                zoom = Mathf.Max(zoom, 0.5f);
            } else {
                //the max is arbitrary, mimic IG
                var minZoomValueBasedWidth = rectParent.width / (4f * rectSticker.width);
                var minZoomValueBasedHeight = rectParent.height / (4f * rectSticker.height);
                var minZoomValueBased = Mathf.Min(minZoomValueBasedHeight, minZoomValueBasedWidth);
                var maxZoomValue = Mathf.Min(rectParent.height * 2, rectParent.width * 2);
                zoom = Mathf.Max(zoom, minZoomValueBased);
                zoom = Mathf.Min(zoom, maxZoomValue);
            }

            localTransform.localScale = new Vector3(zoom, zoom, 1);

            var localEulerAngles = localTransform.localEulerAngles;
            // Subtracting the negative value from the example above raises z, turning the sticker
            // the same way as the fingers.
            localEulerAngles.z = (localEulerAngles.z - (float)totalDegrees) % 360;
            localTransform.localEulerAngles = localEulerAngles;

            // Returning early keeps _isPinch true so OnPointerDown and OnDrag skip position
            // changes this frame.
            return;
        }

        _isPinch = false;
    }

    public void OnPointerDown(PointerEventData eventData) {
        VisualActiveThis();

        // Activation still runs during a pinch; only the offset capture is skipped.
        if (_isPinch) return;

        _offset = new Vector2(transform.position.x, transform.position.y) - eventData.position;
    }

    public void OnDrag(PointerEventData eventData) {
        if (_isPinch) return;

        var resultPosition = new Vector3(eventData.position.x + _offset.x, eventData.position.y + _offset.y, 0);

        // In Video mode the TargetImage rect narrows the clamp by its width and screen height;
        // Photo mode clamps the point to the parent alone.
        if (_mode == TakeMode.Video) {
            resultPosition = GetPositionWithParentBounds(resultPosition, gameObject.transform.parent.GetComponent<RectTransform>(), transform.Find("TargetImage").GetComponent<RectTransform>());
        } else {
            resultPosition = GetPositionWithParentBounds(resultPosition, gameObject.transform.parent.GetComponent<RectTransform>());
        }

        transform.position = resultPosition;
        VisualActiveThis();
    }

    public void VisualActiveThis() {
        //set as last sibling
        var siblingIndex = gameObject.transform.parent.childCount - 3;//3 because -1 -1 -1
        gameObject.transform.SetSiblingIndex(siblingIndex);

        // Clears the highlight on every sticker sibling, this one included; the call below then
        // restores it here and raises the event once.
        for (int i = 0; i < gameObject.transform.parent.childCount; i++) {
            var child = gameObject.transform.parent.GetChild(i);

            if (child.GetComponent<StickerController>() == null) continue;

            VisualActive(child, false);
        }

        VisualActive(gameObject.transform, true);
    }

    public Mat GetMat(int frameIndex) {
        LoadMatsIfEmpty();

        // Wraps the index, so with 25 frames index 27 gives 2; a negative index gives a negative
        // remainder and fails, and zero frames throws DivideByZeroException.
        int index = frameIndex % _matList.Count;
        return _matList[index];
    }

    public Mat GetMat(float time) {
        LoadMatsIfEmpty();

        int index = TimeToIndex(time);
        return _matList[index];
    }

    /// <summary>
    /// Like UnloadMat, frees each Mat's native memory and empties the list; this one also asks
    /// Resources to drop unused assets.
    /// </summary>
    public void ClearTextures() {
        for (int i = 0; i < _matList.Count; i++) {
            _matList[i].Dispose();
        }

        _matList.Clear();

        Resources.UnloadUnusedAssets();
        GC.Collect();
    }

	public void UnloadMat()
	{
		for (int i = _matList.Count - 1; i >= 0; i--) 
		{
			_matList[i].Dispose();
		}
		_matList.Clear();

		GC.Collect();
	}

    private void VisualActive(Transform tr, bool active) {
        // The highlight is the alpha of Stretchable/Image: 1 when active, 0 otherwise.
        var img = tr.Find("Stretchable/Image").GetComponent<Image>();
        var color = img.color;
        color.a = active ? 1 : 0;
        img.color = color;

        if (OnStickerControllerActivated != null && active) {
            OnStickerControllerActivated.Invoke(this);
        }
    }

    private void LoadMatsIfEmpty() {
        if (_matList.Count == 0) {
            LoadMats();
        }
    }

    private void LoadMats() {
        for (int i = 0; i < FramesCount; i++) {
            _matList.Add(LoadMat(i));
        }

        // Run after every frame is converted, once the Mats hold the pixel data.
        Resources.UnloadUnusedAssets();
    }

    private Mat LoadMat(int index) {
        var sprite = Resources.Load<Sprite>("Stickers/" + _resourceTextureFolder + "/" + index);
        var tex = sprite.texture;

        // Rows are height and columns width, with four 8-bit channels to receive the texture's
        // RGBA pixels.
        var mat = new Mat(tex.height, tex.width, CvType.CV_8UC4);
        Utils.texture2DToMat(tex, mat);
        return mat;
    }

    private int TimeToIndex(float time) {
        // Example: 10 fps, 25 frames, time 3.37 s gives 33.7 % 25 = 8.7, truncated to frame 8.
        return (int)((time * _framesPerSecond) % _matList.Count);
    }

    private void SetMode(TakeMode mode) {
        transform.Find("TargetImage").gameObject.SetActive(mode == TakeMode.Video);
    }

    private static Rect RectTransformToScreenSpace(RectTransform transform) {
        // Treats position as the rect's center and scales its size by lossyScale into screen
        // units.
        Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
        return new Rect((Vector2)transform.position - (size * 0.5f), size);
    }

    private Vector3 GetPositionWithParentBounds(Vector3 originalPosition, RectTransform parentRT, RectTransform childRT = null) {
        // Ratios that convert reference-resolution canvas units into screen pixels.
        var widthScaleFactor = Screen.width / _canvasScaler.referenceResolution.x;
        var heightScaleFactor = Screen.height / _canvasScaler.referenceResolution.y;

        //transformar en pixeles de pantalla
        var parentRect = parentRT.rect;
        var parentPosition = RectTransformToScreenSpace(parentRT);

        // X uses the child's canvas-unit width, converted to pixels below; Y uses the child's
        // screen-space height.
        var childWidth = childRT == null ? 0f : childRT.rect.width;//we take child width for bounds
        float stretchedHeight = 0f;
        if (childRT != null) {
            var rectChild = RectTransformToScreenSpace(childRT);
            stretchedHeight = rectChild.height;
        }

        // Calculate terminus for X axis
        float xMax, xMin;
        {
            var halfStickerWidth = childWidth / 2f;

            // The x range runs from 0 to the parent width rather than from the parent's screen
            // left edge. Example: parent width 1080, child 200, factor 0.5 give xMin 50 and xMax
            // 490.
            xMax = parentRect.width - halfStickerWidth;
            xMin = 0f + halfStickerWidth;

            xMax *= widthScaleFactor;
            xMin *= widthScaleFactor;
        }

        // Calculate terminus for Y axis
        float yMax, yMin;
        {
            var halfFreeY = (parentPosition.height - stretchedHeight) / 2f;

            // The division and the multiplication below cancel, leaving the parent's center y plus
            // or minus half its free height.
            yMin = (parentRT.position.y - halfFreeY) / heightScaleFactor;
            yMax = (parentRT.position.y + halfFreeY) / heightScaleFactor;

            yMin *= heightScaleFactor;
            yMax *= heightScaleFactor;
        }
        // Then clamp
        originalPosition.x = Mathf.Max(originalPosition.x, xMin);
        originalPosition.x = Mathf.Min(originalPosition.x, xMax);
        originalPosition.y = Mathf.Max(originalPosition.y, yMin);
        originalPosition.y = Mathf.Min(originalPosition.y, yMax);

        return originalPosition;
    }

    /// <summary>
    /// Each direction from point0 is normalized to [0, 2π) before subtracting, so the result lies
    /// between -2π and 2π.
    /// </summary>
    public static double angleBetweenTwoPointsWithFixedPoint(Vector2 point1, Vector2 point2, Vector2 point0) {
        var vector1 = point1 - point0;
        var vector2 = point2 - point0;

        double angle1 = Math.Atan2(vector1.y, vector1.x);
        angle1 = angle1 < 0 ? angle1 + Mathf.PI * 2 : angle1;
        double angle2 = Math.Atan2(vector2.y, vector2.x);
        angle2 = angle2 < 0 ? angle2 + Mathf.PI * 2 : angle2;

        return angle1 - angle2;
    }

    /// <summary>
    /// Counts StickerController siblings, leaving out the parent's last child.
    /// </summary>
    private int GetChildCountOfThisThype() {
        var result = 0;

        for (int i = 0; i < gameObject.transform.parent.childCount - 1; i++) {
            var child = gameObject.transform.parent.GetChild(i);

            if (child.GetComponent<StickerController>() != null) {
                result++;
            }
        }

        return result;
    }

    /// <summary>
    /// Zero-based rank of this sticker among sticker siblings; if it is not found, the result is
    /// the count minus one.
    /// </summary>
    private int GetSiblingIndexOfThisType() {
        var result = -1;

        for (int i = 0; i < gameObject.transform.parent.childCount - 1; i++) {
            var child = gameObject.transform.parent.GetChild(i);

            //some object we found in hierarchy that is the same as this one
            if (child.GetComponent<StickerController>() != null) {
                result++;//this line is equals to childCountOfThisType

                if (child == transform) {
                    return result;
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Gives the same value as GetChildCountOfThisThype minus one.
    /// </summary>
    private int GetLastSiblingOfThisType() {
        var result = -1;

        for (int i = 0; i < gameObject.transform.parent.childCount - 1; i++) {
            var child = gameObject.transform.parent.GetChild(i);

            //some object we found in hierarchy that is the same as this one
            if (child.GetComponent<StickerController>() != null) {
                result = result + 1;
            }
        }

        return result;
    }
}
