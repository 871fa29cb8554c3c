/*
 * Lets the user drag a photo inside its parent frame and turns its position into the crop origin
 * stored in ScenesPassingValues.TextureCutRectOffset, with x in left, y in right and the crop size
 * unchanged. Start must find the tagged canvas scaler before any drag, because both scale factors
 * divide by its reference resolution. A press records the grab offset. Each drag applies that
 * offset, bounds the position against the parent, and maps the screen distance to texture pixels.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class PhotoImageController : MonoBehaviour,IPointerDownHandler , IDragHandler {

	private CanvasScaler _canvasScaler;
	private float _initialPositionY;
	public bool CanDrag = true;
	public bool HasDragged {
		get ;
		set;
	}
	private Vector2 _offset = Vector2.zero;
	/// <summary>
	/// The Y position at the first drag is the reference for every later vertical crop offset.
	/// </summary>
	private bool _isFirstTime = true;

	void Start () {
		_canvasScaler = GameObject.FindGameObjectWithTag ("StickersCanvas").GetComponent <CanvasScaler>();
	}

	public  void OnPointerDown (PointerEventData eventData) 
	{
		// The offset from the pointer to the image position keeps the image where it was grabbed
		// instead of snapping its center to the finger.
		_offset =  new Vector2( gameObject.transform.position.x, gameObject.transform.position.y) - eventData.position;
	}
	
	public  void OnDrag (PointerEventData eventData)
	{
		if(!CanDrag){
			return;
		}
		if(_isFirstTime){
			_isFirstTime = false;
			_initialPositionY = transform.position.y;
		}
		Vector3 Position = new Vector3(eventData.position.x + _offset.x, eventData.position.y + _offset.y, 0.0f);
		Position = GetPositionWithParentBounds (Position, gameObject.transform.parent.GetComponent <RectTransform>());
		transform.position = Position;

		// These factors convert screen pixels to canvas units at the reference resolution.
		float widthScaleFactor = Screen.width / _canvasScaler.referenceResolution.x;
		float heightScaleFactor = Screen.height / _canvasScaler.referenceResolution.y;

		RectTransform rectTransform =  transform.GetComponent <RectTransform>();
		Rect rectTransformPhoto =  rectTransform.rect;
		Rect parentRectPhoto = transform.parent.GetComponent <RectTransform>().rect;

		float relationWidth = ScenesPassingValues.OriginalTextureWidth / rectTransformPhoto.width;
		float parentWidthRelation = (rectTransformPhoto.width  - parentRectPhoto.width)/2.0f;
		float phoneWidthRelation = Position.x/widthScaleFactor - parentRectPhoto.width/2.0f;
		// The x offset in canvas units is multiplied by texture pixels per canvas unit, rounded
		// up, and capped so the crop still fits. With texture width 1000 and crop width 600, it
		// never goes past 400.
		int left = Mathf.Min(Mathf.CeilToInt((parentWidthRelation - phoneWidthRelation) * relationWidth),ScenesPassingValues.OriginalTextureWidth - ScenesPassingValues.TextureCutRectOffset.top);

		float relationHeight = ScenesPassingValues.OriginalTextureHeight / rectTransformPhoto.height;
		float parentHeighttRelation = (rectTransformPhoto.height  - parentRectPhoto.height)/2.0f;
		float phoneHeightRelation = (_initialPositionY - Position.y)/heightScaleFactor;
		// The vertical offset is measured from the first-drag Y instead of the parent center, and
		// is capped the same way against the crop height.
		int bottom = Mathf.Min(Mathf.CeilToInt((parentHeighttRelation - phoneHeightRelation) * relationHeight),ScenesPassingValues.OriginalTextureHeight - ScenesPassingValues.TextureCutRectOffset.bottom);

		ScenesPassingValues.TextureCutRectOffset = new RectOffset(left,bottom,ScenesPassingValues.TextureCutRectOffset.top,ScenesPassingValues.TextureCutRectOffset.bottom);
		HasDragged = true;
	}

	/// <summary>
	/// Bounds are worked out in canvas units from the photo and parent sizes, then scaled to screen
	/// pixels before being compared with the position.
	/// </summary>
	private Vector3 GetPositionWithParentBounds (Vector3 originalPosition, RectTransform parentRT) {

		float widthScaleFactor = Screen.width / _canvasScaler.referenceResolution.x;
		float heightScaleFactor = Screen.height / _canvasScaler.referenceResolution.y;
		Rect parentRect = parentRT.rect;
		Rect parentScreenRect = RectTransformToScreenSpace(parentRT);

		float photoWidth = transform.GetComponent <RectTransform>().rect.width;
		Rect photoRectScreen =  RectTransformToScreenSpace(transform.GetComponent <RectTransform>());
		float photoHeightScreen = photoRectScreen.height;

		float left = photoWidth/2.0f;
		float right = parentRect.width - photoWidth/2.0f;
		float bottom = (parentRT.position.y - (parentScreenRect.height - photoHeightScreen)/2.0f)/heightScaleFactor;
		float top =  (parentRT.position.y + (parentScreenRect.height - photoHeightScreen)/2.0f)/heightScaleFactor;

		left *= widthScaleFactor;
		right *= widthScaleFactor;
		bottom *=  heightScaleFactor;
		top *=  heightScaleFactor;

		originalPosition.x = Mathf.Min(originalPosition.x,left);
		originalPosition.x = Mathf.Max(originalPosition.x,right);
		originalPosition.y = Mathf.Min(originalPosition.y,bottom);
		originalPosition.y = Mathf.Max(originalPosition.y,top);
		return originalPosition;
	}

	/// <summary>
	/// Treats the transform's position as the center of the rect and scales its size by lossyScale.
	/// </summary>
	private static Rect RectTransformToScreenSpace(RectTransform transform)
	{
		Vector2 size = Vector2.Scale(transform.rect.size, transform.lossyScale);
		return new Rect( (Vector2)transform.position - (size * 0.5f), size);
	}
		
}
