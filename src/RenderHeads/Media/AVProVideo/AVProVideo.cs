using UnityEngine;



//============================================================
// AVPROVIDEO
//============================================================
namespace RenderHeads.Media.AVProVideo
{
//-----------------------------------------------------------------------------
// CLASS ENUMS
//-----------------------------------------------------------------------------
public enum ErrorCode
{
	/// <summary>
	/// Codes are spaced in hundreds. Zero means no error.
	/// </summary>
	None = 0,
	// Loading and opening the file failed (file may be missing)
	LoadFailed = 100,
	// Decoding failed (file may be corrupt -or- video codec not installed -or- attempted playback on unsupported platform)
	DecodeFailed = 200,
}

public enum Platform
{
	Windows,
	MacOSX,
	iOS,
	tvOS,
	Android,
	WindowsPhone,
	WindowsUWP,
	WebGL,
	/// <summary>
	/// Count equals the number of platforms listed before it, eight. Unknown is 100, so it stays
	/// outside 0 to Count.
	/// </summary>
	Count,
	Unknown = 100,
};

public static class Windows
{
	/// <summary>
	/// These are exact device names compared as strings.
	/// </summary>
	public const string AudioDeviceOutputName_Vive = "HTC VIVE USB Audio";
	public const string AudioDeviceOutputName_Rift = "Rift Audio";

	public enum VideoApi
	{
		MediaFoundation,
		DirectShow,
	};
}

public enum AlphaPacking
{
	/// <summary>
	/// None is 0, so an unset field means no alpha packing.
	/// </summary>
	None,
	TopBottom,
	LeftRight,
}

public enum StereoPacking
{
	/// <summary>
	/// None is 0, so an unset field means mono video.
	/// </summary>
	None,
	TopBottom,
	LeftRight,
}


//-----------------------------------------------------------------------------
// INTERFACES
//-----------------------------------------------------------------------------
public interface IMediaInfo
{
	float GetDurationMs();
	int GetVideoWidth();
	int GetVideoHeight();
	float GetVideoFrameRate();
	float GetVideoDisplayRate();
	bool HasVideo();
	bool HasAudio();
	int GetAudioTrackCount();
	string GetCurrentAudioTrackId();
	int GetCurrentAudioTrackBitrate();
	int GetVideoTrackCount();
	string GetCurrentVideoTrackId();
	int GetCurrentVideoTrackBitrate();
	string GetPlayerDescription();
	bool PlayerSupportsLinearColorSpace();
	bool IsPlaybackStalled();
}

public interface IMediaProducer
{
	// Monoscopic or left eye of stereo
	Texture GetTexture(int index = 0);

	// return -1 if no frame has been decoded yet
	int GetTextureFrameCount();

	/// <summary>
	/// The timestamp is a long, so large values don't overflow an int.
	/// </summary>
	long GetTextureTimeStamp();

	bool RequiresVerticalFlip();
}

public interface IMediaPlayer
{
	// Update is called once per frame
	void Update();

	// Render is called once per frame
	void Render();
}

public interface IMediaSubtitles
{
	bool LoadSubtitlesSRT(string data);
	int GetSubtitleIndex();
	string GetSubtitleText();
}

}  // RenderHeads.Media.AVProVideo
