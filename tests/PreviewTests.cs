/*
 * Drives the Preview screen, reached by composing one Box sticker. The first frame shows still,
 * Play loops the 139 frames at 20 a second, Save writes an mp4 that ffprobe checks, and Back or Go
 * to Take leave the screen.
 */
using System.Diagnostics;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 15 to 17: the preview of the composed clip.</summary>
public class PreviewTests {
  /// <summary>A photo with Box on it, composed by Done, on the Preview screen.</summary>
  static void ToPreview() {
    App.ToStickers();
    App.Do("click Dick");
    App.Do("click Button 2");
    App.Do("click DoneButton");
    App.WaitFor("Preview", 30);
    App.Wait(0.5f);
  }

  /// <summary>The green of Box's ring in the preview: twice the sticker frame shown.</summary>
  static int RingGreen() {
    // Reads the green channel of the pixel at (10, 80) of the displayed texture.
    return App.Pixel(App.Find<RawImage>("DisplayImage").texture, 10, 80)[1];
  }

  [Fact]
  public void PreviewShowsTheFirstFrameAndPlayLoopsTheClip() {
    ToPreview();
    Assert.Equal(0, RingGreen());
    Assert.Equal(139, ScenesPassingValues.ResutlMatList.Count);
    App.Do("click PlayButton");
    App.Wait(1f);
    // One second at 20 frames a second reaches frame 20.
    Assert.Equal(2 * 20, RingGreen());
    App.Wait(7f);
    // After 8 seconds, frame 160 wraps to 160 % 139 = 21, which shows the clip loops.
    Assert.Equal(2 * (160 % 139), RingGreen());
  }

  [Fact]
  public void SaveShowsProgressWritesTheVideoShowsDoneAndReturnsToWelcome() {
    ToPreview();
    // Old videos are cleared so that Assert.Single below finds only the file this save writes.
    foreach (string old in Directory.GetFiles(Host.DataFolder, "*.mp4")) {
      File.Delete(old);
    }
    App.Do("click SaveButton");
    App.Wait(2f);
    Assert.EndsWith("%", App.Text("Title"));
    App.Do("click GotoTakeButton");
    // Steps frames one at a time, at most 500, until the title reads DONE!, while the save runs
    // on.
    for (int frames = 0; frames < 500 && App.Text("Title") != "DONE!"; frames++) {
      Host.Frame();
    }
    Assert.Equal("DONE!", App.Text("Title"));
    string video = Assert.Single(Directory.GetFiles(Host.DataFolder, "*.mp4"));
    // The CSV line holds codec, width, height, frame rate and counted frames: 139 frames of 112 by
    // 160 at 20 a second.
    Assert.Equal("h264,112,160,20/1,139", Probe(video));
    App.Wait(0.5f);
    Assert.Equal("Welcome", App.Scene);
  }

  [Fact]
  public void BackReturnsToStickersToComposeAnewAndGoToTakeReturnsToTake() {
    ToPreview();
    App.Do("click BackButton");
    App.Wait(1f);
    Assert.Equal("Stickers", App.Scene);
    Assert.Null(App.Find("ProcessingCanvas"));
    App.Do("click DoneButton");
    App.WaitFor("Preview", 30);
    App.Wait(0.5f);
    Assert.Equal(139, ScenesPassingValues.ResutlMatList.Count);
    // Composing a second time gives the same frame count and pixel, so the earlier result is not
    // added to.
    Assert.Equal(new double[] { 255, 10, 0, 255 }, ScenesPassingValues.ResutlMatList[5].get(80, 10));
    App.Do("click GotoTakeButton");
    App.Wait(1.5f);
    Assert.Equal("Take", App.Scene);
    Assert.True(App.Find<OpenCVForUnitySample.WebCamTextureToMatHelper>("CameraView").IsPlaying());
  }

  /// <summary>codec, size, rate and frame count as ffprobe reads them.</summary>
  static string Probe(string video) {
    ProcessStartInfo start = new ProcessStartInfo("ffprobe", "-v error -count_frames -select_streams v:0 -show_entries stream=codec_name,width,height,r_frame_rate,nb_read_frames -of csv=p=0 \"" + video + "\"");
    start.RedirectStandardOutput = true;
    Process probe = Process.Start(start);
    // The output is read to the end before waiting, so a full pipe cannot stall the child process.
    string output = probe.StandardOutput.ReadToEnd().Trim();
    probe.WaitForExit();
    return output;
  }
}
