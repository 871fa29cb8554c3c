// Video plugin replacement: keeps each encoded frame in a work folder, then Debian's ffmpeg makes
// the H.264 mp4 in the data folder. As the plugin does, the saved video's path is sent back on a
// later frame to the method and object named in InitVars.
using System.Diagnostics;
using System.IO;
using UnityEngine;

namespace tw.com.championtek {
public class VideoConverter : MonoBehaviour {
  private string _objectName;
  private string _methodName;
  private string _videoName;
  private int _width;
  private int _height;
  private int _frameRate;
  private string _savedPath;

  public void InitVars(string objectName, string methodName, string videoName, string audio, int width, int height, int frameRate, bool option1, bool option2) {
    _objectName = objectName;
    _methodName = methodName;
    _videoName = videoName;
    _width = width;
    _height = height;
    _frameRate = frameRate;
  }

  /// <summary>Frame numbers give the order; the bytes are a PNG or a JPG.</summary>
  public void ConvertImageToVideo(byte[] image, int frameNumber) {
    Directory.CreateDirectory(FramesFolder());
    string extension = image.Length > 0 && image[0] == 0x89 ? ".png" : ".jpg";
    File.WriteAllBytes(Path.Combine(FramesFolder(), frameNumber.ToString("D5") + extension), image);
  }

  public void ConvertImagesFinished() {
    string video = Path.Combine(Application.persistentDataPath, _videoName);
    string[] frames = Directory.Exists(FramesFolder()) ? Directory.GetFiles(FramesFolder()) : new string[0];
    string extension = frames.Length > 0 ? Path.GetExtension(frames[0]) : ".png";
    ProcessStartInfo start = new ProcessStartInfo("ffmpeg");
    foreach (string argument in new[] { "-y", "-loglevel", "error", "-framerate", _frameRate.ToString(), "-start_number", "1",
      "-i", Path.Combine(FramesFolder(), "%05d" + extension), "-s", _width + "x" + _height, "-c:v", "libx264", "-pix_fmt", "yuv420p",
      "-r", _frameRate.ToString(), video }) {
      start.ArgumentList.Add(argument);
    }
    start.RedirectStandardError = true;
    Process ffmpeg = Process.Start(start);
    string errors = ffmpeg.StandardError.ReadToEnd();
    ffmpeg.WaitForExit();
    if (Directory.Exists(FramesFolder())) {
      Directory.Delete(FramesFolder(), true);
    }
    if (ffmpeg.ExitCode != 0) {
      UnityEngine.Debug.Log("VideoConverter: ffmpeg failed: " + errors);
      return;
    }
    _savedPath = video;
  }

  private void Update() {
    if (_savedPath == null) {
      return;
    }
    string path = _savedPath;
    _savedPath = null;
    GameObject.Find(_objectName).SendMessage(_methodName, path);
  }

  private string FramesFolder() {
    return Path.Combine(Application.persistentDataPath, _videoName + ".frames");
  }
}
}
