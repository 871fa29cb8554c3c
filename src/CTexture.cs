/*
 * Builds per-frame feature data for matching a sampled quad between one stored texture and the
 * next. Homography loads a texture from disk, crops it to a rect and masks it to the quad. It then
 * runs the shared CMovie detector and extractor to get keypoints and descriptors. A target
 * Homography does this in its constructor, and any other does it on first property read. CTexture
 * clamps the sampled points and builds a source Homography on the current texture. It builds a
 * target Homography over a wider search rect on the next texture, and a zoomed rect and corner set
 * for the perspective sticker crop. Its staged Dispose methods release these pieces as later steps
 * stop needing them.
 */
using System.Collections.Generic;
using OpenCVForUnity;
using UnityEngine;

/// <summary>
/// Feature data for one quad region of a stored texture: keypoints, descriptors and a corner
/// matrix.
/// </summary>
public class Homography {
	private System.Collections.Generic.List<KeyPoint> _keypointsList;
	private int  _textureIndex;
    private OpenCVForUnity.Mat _descriptors;
	private MatOfPoint2f _pointMat;
	private RectOffset _sampledRect;

	private int _textureWidth;
	private int _textureHeight;

	private bool _isTargetHomography;

	public Homography(int textureIndex,  OpenCVForUnity.Point[] sampledPoints, RectOffset sampledRect,int textureWidth, int textureHeight, bool isTargetHomography){
		_textureIndex = textureIndex;
		_sampledPoints = sampledPoints;
		_sampledRect = sampledRect;
		_textureWidth = textureWidth;
		_textureHeight = textureHeight;
		_isTargetHomography = isTargetHomography;

		if (isTargetHomography) {
			GenerateData ();
		}

	}

	//////PROPIEDADES

	public System.Collections.Generic.List<KeyPoint> KeypointsList {
		// Each of the three getters calls GenerateData when its own field is null, and
		// GenerateData fills all three, so the first read of any one loads the others too.
		get {
			if (_keypointsList == null) {
				GenerateData ();
			}
			return _keypointsList;
		}
	}
	public Mat Descriptors {
		get {
			if (_descriptors == null) {
				GenerateData ();
			}
			return _descriptors;
		}
	}

	public MatOfPoint2f PointMat {
		get {
			if (_pointMat == null) {
				GenerateData ();
			}
			return _pointMat;
		}
	}
	private OpenCVForUnity.Mat _textureMat;
	private MatOfKeyPoint _keypoints;
	private OpenCVForUnity.Point[] _corners;
	private Point[] _sampledPoints;
	private Mat _maskMat;

	/////METODOS
	private void GenerateData(){

		// In this code RectOffset carries x in left, y in right, width in top and height in
		// bottom, so this loads the texture saved under the CMovie prefix and index, cropped to
		// that box.
		_textureMat  = Helper.getCuttedMatFromDisk (CMovie.KTextureFilePrefix + _textureIndex,
			_sampledRect,
			_textureWidth,
			_textureHeight,
			CvType.CV_8UC4,
			TextureFormat.RGBA32);


		_keypoints  = new MatOfKeyPoint ();
		_descriptors = new Mat ();

		// A target region gets an empty point matrix and an unfilled corner array. A source region
		// gets the four crop corners clockwise from the origin, so a 40x30 crop gives (0,0),
		// (40,0), (40,30), (0,30).
		if (_isTargetHomography) {
			_corners = new Point[4];
			_pointMat = new MatOfPoint2f ();
		} else {
			_corners = new Point[] {
				new Point (0, 0),
				new Point (_textureMat.cols (), 0),
				new Point (_textureMat.cols (), _textureMat.rows ()),
				new Point (0, _textureMat.rows ())
			};
			_pointMat = new MatOfPoint2f (_corners);
		}

		// Shifts the four sampled points into crop coordinates: with left 100 and right (the y
		// origin) 200, point (130,250) becomes (30,50).
		Point[] sampledPoints = {
			new Point (_sampledPoints [0].x - _sampledRect.left, _sampledPoints [0].y - _sampledRect.right),
			new Point (_sampledPoints [1].x - _sampledRect.left, _sampledPoints [1].y - _sampledRect.right),
			new Point (_sampledPoints [2].x - _sampledRect.left, _sampledPoints [2].y - _sampledRect.right),
			new Point (_sampledPoints [3].x - _sampledRect.left, _sampledPoints [3].y - _sampledRect.right)
		};


		// The mask spans the crop width and height and limits keypoint detection to the sampled
		// quad. It is released right after detection.
		_maskMat = Helper.GetMaskMat (_sampledRect.top, _sampledRect.bottom, sampledPoints);
		CMovie.Detector.detect (_textureMat, _keypoints, _maskMat);
		_maskMat.Dispose ();

		CMovie.Extractor.compute (_textureMat, _keypoints, _descriptors);
        

		// The texture and keypoint mats are released once the keypoints are copied into a list.
		// Descriptors and the point matrix stay until Dispose.
		_keypointsList = _keypoints.toList();
		_textureMat.Dispose ();
		_keypoints.Dispose ();
	}

	/// <summary>
	/// Releases only the two mats that GenerateData keeps.
	/// </summary>
	public void Dispose(){
        
		if (_descriptors != null) {
			_descriptors.Dispose ();
		}
		if (_pointMat != null) {
			_pointMat.Dispose ();
		}
	}
}
/// <summary>
/// One sampled frame: the region in the current texture, a wider search region in the next texture,
/// and where the sticker lands under perspective.
/// </summary>
public class CTexture {

	private RectOffset _sampledRect;
	private RectOffset _toSampledRect;

	public OpenCVForUnity.Mat _perspectiveStickerMat;
	private OpenCVForUnity.Mat _stickerControllerMat;
	private Mat _stickerControllerSourceMat;


	public CTexture (StickerController stickerController, float movieTime, OpenCVForUnity.Point[] sampledPoints, 
		int textureIndex, int nextTextureIndex, int textureWidth, int textureHeight, float textureWidtDelta, float textureHeightDelta) {
		Initialize (stickerController, movieTime, sampledPoints, null, textureIndex, nextTextureIndex, textureWidth, textureHeight, textureWidtDelta, textureHeightDelta);

	}

	public CTexture (StickerController stickerController, float movieTime, OpenCVForUnity.Point[] sampledPoints, OpenCVForUnity.Point[] prevSampledRawPoints,
		int textureIndex, int nextTextureIndex, int textureWidth, int textureHeight, float textureWidtDelta, float textureHeightDelta) {
		Initialize (stickerController, movieTime, sampledPoints, prevSampledRawPoints, textureIndex, nextTextureIndex, textureWidth, textureHeight, textureWidtDelta, textureHeightDelta);
	}

	//PROPIEDADES

	public Homography SampledHomography { get; set;}

	public Homography ToSampledHomography { get; set;}

	public OpenCVForUnity.Point[] SampledPoints { get; set; }

	public OpenCVForUnity.Point[] SampledRawPoints { get; set; }

    public RectOffset SampledRawRect { get; set; }

    public double SampledArea { get; set; }

	public RectOffset PerspectiveStickerRectOffset { get; set; }

	public OpenCVForUnity.Point[] PerspectiveStickerPoints { get; set; }

	public RectOffset SampledRect
	{
		get { return _sampledRect; }
		set { _sampledRect = value; }
	}

	public RectOffset ToSampledRect
	{
		get { return _toSampledRect; }
		set { _toSampledRect = value; }
	}

	/// <summary>
	/// Each read crops the sticker frame again through Helper.PerspectiveCrop and replaces the
	/// stored mat. The Dispose methods release that stored mat, so they expect this getter to have
	/// been read.
	/// </summary>
	public OpenCVForUnity.Mat PerspectiveStickerMat {
		get {

			_perspectiveStickerMat = Helper.PerspectiveCrop (_stickerControllerMat,_stickerControllerSourceMat, PerspectiveStickerPoints, PerspectiveStickerRectOffset.top, PerspectiveStickerRectOffset.bottom);
			return _perspectiveStickerMat;
		}
	}

	/// <summary>
	/// The order matters. The raw rect is taken before the points are clamped to the texture. With
	/// previous points, the search rect comes from motion. Without them, it is built from the
	/// clamped rect once that rect exists.
	/// </summary>
	private void Initialize (StickerController stickerController, float movieTime, OpenCVForUnity.Point[] sampledPoints, OpenCVForUnity.Point[] prevSampledRawPoints,
		int textureIndex, int nextTextureIndex, int textureWidth, int textureHeight, float textureWidtDelta, float textureHeightDelta) {

		SampledRawPoints = sampledPoints;
        SampledRawRect = Helper.PointsToRect(sampledPoints);

        if (prevSampledRawPoints != null) {
			ToSampledRect = GetToSampledRectWithVelocity(SampledRawRect,prevSampledRawPoints, textureWidth, textureHeight);
			// CheckRectZeros works on the backing field by ref, because a property can't be passed
			// by ref.
			CheckRectZeros (ref _toSampledRect);
        }

		CMovie.CheckPointsBoundaries (ref sampledPoints,textureWidth, textureHeight);
		SampledPoints = sampledPoints;
        SampledArea = Helper.Area(SampledPoints);
        

		SampledRect = Helper.PointsToRect (SampledPoints);
		CheckRectZeros (ref _sampledRect);

		// The source homography stays lazy, while the target one over the next texture index
		// computes its features right away.
		SampledHomography = new Homography (textureIndex, SampledPoints, SampledRect, textureWidth, textureHeight,false);
		if (prevSampledRawPoints == null) {
			ToSampledRect = GetToSampledRect (SampledRect, textureWidth, textureHeight, textureWidtDelta, textureHeightDelta, stickerController.TargetImageSize);
			CheckRectZeros (ref _toSampledRect);
		}

		// Helper.GetRelativePoints takes the sampled points and both rects, and its result becomes
		// the target region's points.
		OpenCVForUnity.Point[] relativePoints = Helper.GetRelativePoints (SampledRect, SampledPoints, ToSampledRect);
		ToSampledHomography = new Homography (nextTextureIndex, relativePoints,ToSampledRect,textureWidth,textureHeight,true);



		// Keeps the sticker frame for movieTime and the controller's source mat for the later
		// perspective crop.
		_stickerControllerMat = stickerController.GetMat (movieTime);
		_stickerControllerSourceMat = stickerController.SourceMat;

		//PERSPECTIVE STICKER
		float zoomWidth = stickerController.StickerSize.x * stickerController.StickerZoom.x/(stickerController.TargetImageSize.x);
		float zoomHeight = stickerController.StickerSize.y * stickerController.StickerZoom.y/(stickerController.TargetImageSize.y);

		// Zoom maps texture pixels to sticker pixels: sticker width 200, zoom 1.5 and target width
		// 100 give 3, so a 40-wide rect becomes 120 wide.
		float perspectiveWidthCut = SampledRect.top * zoomWidth;
		float perspectiveHeightCut = SampledRect.bottom * zoomHeight;

		// Centers the enlarged rect on the sampled one by moving its origin back by half the
		// growth. Left 40 with width growing from 40 to 120 gives 40 - 40 = 0. Values are rounded
		// up.
		float perspectiveLeft = SampledRect.left - (perspectiveWidthCut - SampledRect.top)/2;
		float perspectiveRight = SampledRect.right - (perspectiveHeightCut - SampledRect.bottom)/2;
		PerspectiveStickerRectOffset = new RectOffset (Mathf.CeilToInt(perspectiveLeft), Mathf.CeilToInt(perspectiveRight), Mathf.CeilToInt(perspectiveWidthCut), Mathf.CeilToInt(perspectiveHeightCut));


		// Each corner keeps its distance to the nearest rect edges, scaled by zoom. Corners 0 and
		// 3 measure from the left edge and 1 and 2 from the right edge. Corners 0 and 1 measure
		// from the top and 2 and 3 from the bottom.
		PerspectiveStickerPoints = new OpenCVForUnity.Point[] {
			new OpenCVForUnity.Point(PerspectiveStickerRectOffset.left +  (SampledPoints[0].x - SampledRect.left) * zoomWidth	, PerspectiveStickerRectOffset.right + 	 (SampledPoints[0].y - SampledRect.right) * zoomHeight),
			new OpenCVForUnity.Point(PerspectiveStickerRectOffset.left + PerspectiveStickerRectOffset.top - (SampledRect.left + SampledRect.top - SampledPoints[1].x) * zoomWidth, 	PerspectiveStickerRectOffset.right + 	 (SampledPoints[1].y - SampledRect.right) * zoomHeight),
			new OpenCVForUnity.Point(PerspectiveStickerRectOffset.left + PerspectiveStickerRectOffset.top - (SampledRect.left + SampledRect.top - SampledPoints[2].x) * zoomWidth, 	PerspectiveStickerRectOffset.right + PerspectiveStickerRectOffset.bottom - (SampledRect.right + SampledRect.bottom - SampledPoints[2].y) * zoomHeight),
			new OpenCVForUnity.Point(PerspectiveStickerRectOffset.left + 	  (SampledPoints[3].x - SampledRect.left) * zoomWidth, 	PerspectiveStickerRectOffset.right + PerspectiveStickerRectOffset.bottom -  (SampledRect.right + SampledRect.bottom -  SampledPoints[3].y) * zoomHeight)
		};
	}

	/// <summary>
	/// Full release: both homographies, the perspective mat, and the point and rect references.
	/// </summary>
	public void Dispose(){
		SampledHomography.Dispose ();
		ToSampledHomography.Dispose ();
		_perspectiveStickerMat.Dispose ();

		SampledPoints = null;
		SampledRect = null;
		ToSampledRect = null;
        
		
	}

	/// <summary>
	/// First stage: releases only the next-texture homography, and the source side stays usable.
	/// </summary>
	public void DisposeAfterFirstCalculations(){
		ToSampledHomography.Dispose ();
		
	}

	/// <summary>
	/// Second stage: releases the source homography and the perspective mat and clears the points
	/// and search rect. SampledRect and the raw points and rect are kept.
	/// </summary>
	public void DisposeAfterSecondCalculations(){
		SampledHomography.Dispose ();
		_perspectiveStickerMat.Dispose ();

		SampledPoints = null; 
		ToSampledRect = null;
		
	}

	/// <summary>
	/// Grows the crop by a margin that scales with the crop's size relative to the target image,
	/// caps that margin at the full texture delta, then fits the result to the texture. Width 50,
	/// delta 20 and target width 100 give a margin of 10, so left 100 and width 50 become left 90
	/// and width 70.
	/// </summary>
	private RectOffset GetToSampledRect(RectOffset cutTextureRect, int textureWidth, int textureHeight, float textureWidthDelta, float textureHeightDelta, Vector2 targetImageSize){
		//Primero crecemos un nuevo marco en funcion de la variacion entre la textura y la camara con la aspect ratio de la pantalla
		      

		float deltaRectWidth = (cutTextureRect.top * textureWidthDelta/(targetImageSize.x));
		float deltaRectHeight = (cutTextureRect.bottom*textureHeightDelta/(targetImageSize.y));

		deltaRectWidth = Mathf.Min(deltaRectWidth,textureWidthDelta);
		deltaRectHeight = Mathf.Min(deltaRectHeight,textureHeightDelta);


		int leftEvolution = Mathf.FloorToInt(cutTextureRect.left - deltaRectWidth);
		int rightEvolution = Mathf.FloorToInt(cutTextureRect.right - deltaRectHeight);

		int topEvolution = Mathf.FloorToInt(cutTextureRect.top + deltaRectWidth * 2);
		int bottomEvolution = Mathf.FloorToInt(cutTextureRect.bottom + deltaRectHeight * 2);

		return Helper.CheckRectBoundaries (leftEvolution, rightEvolution, topEvolution,bottomEvolution, textureWidth,textureHeight);
	}

	/// <summary>
	/// Only width and height are floored at zero, and the position values are left as they are.
	/// </summary>
	private void CheckRectZeros(ref RectOffset rectOffset){
		rectOffset.top = Mathf.Max (rectOffset.top, 0);
		rectOffset.bottom = Mathf.Max (rectOffset.bottom, 0);
	}

	/// <summary>
	/// Predicts the next search rect by applying the last motion once more and padding it by
	/// CMovie's static deltas. Previous left 100 and width 50, current left 110 and width 50, with
	/// delta 5, give left 115 and width 50 + (10 - 10) + 10 = 60.
	/// </summary>
	private RectOffset GetToSampledRectWithVelocity(RectOffset sampledRawRect,OpenCVForUnity.Point[] prevSampledRawPoints, int textureWidth, int textureHeight){

		RectOffset prevSampledRect = Helper.PointsToRect (prevSampledRawPoints);

		int deltaLeft = sampledRawRect.left - prevSampledRect.left;
		int deltaRight = sampledRawRect.right - prevSampledRect.right;
		// deltaTop and deltaBottom track the far edges (origin plus size), so subtracting the
		// origin shift below leaves only the change in size.
		int deltaTop = (sampledRawRect.left + sampledRawRect.top) - (prevSampledRect.left + prevSampledRect.top);
		int deltaBottom = (sampledRawRect.right + sampledRawRect.bottom) - (prevSampledRect.right + prevSampledRect.bottom);

		int leftEvolution = Mathf.CeilToInt (sampledRawRect.left + deltaLeft - CMovie.TextureWidthDelta);
		int rightEvolution = Mathf.CeilToInt (sampledRawRect.right + deltaRight - CMovie.TextureHeightDelta);

		int topEvolution = Mathf.CeilToInt (sampledRawRect.top + deltaTop - deltaLeft + 2 * CMovie.TextureWidthDelta);
		int bottomEvolution = Mathf.CeilToInt (sampledRawRect.bottom + deltaBottom - deltaRight + 2 * CMovie.TextureHeightDelta);

		return Helper.CheckRectBoundaries (leftEvolution, rightEvolution, topEvolution, bottomEvolution, textureWidth, textureHeight);
	}

}
