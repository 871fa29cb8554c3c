/*
 * Holds the chain of CTexture frames sampled for one tracked region, and shares the sticker
 * controller and texture sizes across them. The constructor creates the first frame at movie time
 * 0 with no previous points, so its search rect is grown from the size deltas. AddCTexture appends
 * each later frame with the previous raw points, so its search rect is extrapolated from the
 * motion between frames.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using OpenCVForUnity;


public class Actor : IDisposable {

	public List<CTexture> CTextureList { get; set; }


	private StickerController _stickerController;
	private int _originalTextureWidth;
	private int _originalTextureHeight;
	private float _textureWidthDelta;
	private float _textureHeightDelta;

	public Actor(StickerController stickerController, int firstTextureIndex, int SecondTextureIndex
		, Point[] initialSampledPoints, int originalTextureWidth,int originalTextureHeight, float textureWidtDelta, float textureHeightDelta){
		
		this._stickerController = stickerController;

		this._originalTextureWidth = originalTextureWidth;
		this._originalTextureHeight = originalTextureHeight;
		this._textureWidthDelta = textureWidtDelta;
		this._textureHeightDelta = textureHeightDelta;
		CTextureList = new List<CTexture> ();

		CTextureList.Add(new CTexture (stickerController, 0, initialSampledPoints,
			firstTextureIndex, SecondTextureIndex, this._originalTextureWidth, this._originalTextureHeight, this._textureWidthDelta, this._textureHeightDelta));
	}

	public void AddCTexture(float movieTime,int textureIndex,int nextTextureIndex, Point[] sampledPoints, Point[] prevSampledRawPoints){
		CTextureList.Add (new CTexture (_stickerController, movieTime, sampledPoints, prevSampledRawPoints,
			textureIndex, nextTextureIndex, _originalTextureWidth, _originalTextureHeight, _textureWidthDelta, _textureHeightDelta));
	}

	/// <summary>
	/// Disposes the frames from last to first and then drops the list, so the Actor can't take more
	/// frames after this.
	/// </summary>
	public void Dispose(){
		for(int i = CTextureList.Count - 1; i >= 0; i--){
			CTextureList [i].Dispose ();
		}
		CTextureList.Clear ();
		CTextureList = null;
	}
	 
}
