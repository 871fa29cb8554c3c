/*
 * Drives the Take screen over a supplied camera picture: the live view and its cover, the error
 * when there is no picture, the Video mode placeholder, switching facing, taking a photo, picking
 * from the gallery and going back.
 */
using OpenCVForUnitySample;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 4 to 9: the camera screen.</summary>
public class TakeTests {
  [Fact]
  public void CameraViewShowsThePictureAndTheCoverHides() {
    App.ToTake(App.Photo());
    Texture view = App.Find<RawImage>("CameraView").texture;
    // Pixels match the supplied picture at three points across the view.
    Assert.Equal(new byte[] { 0, 255, 0, 255 }, App.Pixel(view, 5, 5));
    Assert.Equal(new byte[] { 255, 0, 0, 255 }, App.Pixel(view, 5, 100));
    Assert.Equal(new byte[] { 0, 0, 255, 255 }, App.Pixel(view, 115, 100));
    // While a picture is playing, the Opturer cover is gone.
    Assert.Null(App.Find("Opturer"));
    Assert.True(App.Find<Button>("GalleryButton").interactable);
  }

  [Fact]
  public void WithoutACameraPictureTheErrorIsLoggedAndTheCoverStays() {
    string log = App.Log(() => App.ToTake("missing.png"));
    Assert.Contains("OnWebCamTextureToMatHelperErrorOccurred NoPicture", log);
    Assert.NotNull(App.Find("Opturer"));
    // Without a picture the cover stays and capture stays off.
    Assert.False(App.Find<Button>("TakeButton").interactable);
  }

  [Fact]
  public void VideoModeShowsComingSoonAndHidesCapture() {
    App.ToTake(App.Photo());
    App.Do("click Video");
    Assert.NotNull(App.Find("CommingSoon"));
    Assert.Null(App.Find("TakeButton"));
    Assert.False(App.Find<Button>("CameraButton").interactable);
    // The gallery button is hidden through alpha 0 rather than removed.
    Assert.Equal(0f, App.Find<Image>("GalleryButton").color.a);
    App.Do("click Photo");
    Assert.Null(App.Find("CommingSoon"));
    Assert.NotNull(App.Find("TakeButton"));
    Assert.True(App.Find<Button>("CameraButton").interactable);
  }

  [Fact]
  public void SwitchCameraReopensWithTheOtherFacing() {
    App.ToTake(App.Photo());
    WebCamTextureToMatHelper camera = App.Find<WebCamTextureToMatHelper>("CameraView");
    App.Do("click CameraButton");
    Assert.True(camera.requestIsFrontFacing);
    // Switching to front facing keeps the camera playing.
    Assert.True(camera.IsPlaying());
    App.Do("click CameraButton");
    Assert.False(camera.requestIsFrontFacing);
    // Back on rear facing, the mat is again 120 columns wide.
    Assert.Equal(120, camera.GetMat().cols());
  }

  [Fact]
  public void APhotoGoesToStickers() {
    App.ToStickers();
    Assert.Equal("Stickers", App.Scene);
    Texture photo = App.Find<RawImage>("PhotoImage").texture;
    Assert.Equal(new byte[] { 0, 255, 0, 255 }, App.Pixel(photo, 5, 5));
    Assert.Equal(new byte[] { 0, 0, 255, 255 }, App.Pixel(photo, 115, 100));
  }

  [Fact]
  public void AGalleryPictureGoesToStickersAtTheCameraSizeAndAFileThatIsNotOneIsReported() {
    App.ToTake(App.Photo());
    System.IO.File.WriteAllText(System.IO.Path.Combine(App.Folder, "notes.png"), "not a picture");
    App.Do("click GalleryButton");
    // The text file named .png is rejected with a logged error, and the app stays on Take.
    Assert.Contains("Error : Not a picture", App.Log(() => App.Do("pick notes.png")));
    App.Wait(1);
    Assert.Equal("Take", App.Scene);

    App.Picture("wide.png", 320, 160, (x, y) => x < 160 ? new byte[] { 255, 255, 0, 255 } : new byte[] { 0, 255, 255, 255 });
    App.Do("click GalleryButton");
    App.Do("pick wide.png");
    App.Wait(1.5f);
    Assert.Equal("Stickers", App.Scene);
    Texture photo = App.Find<RawImage>("PhotoImage").texture;
    Assert.Equal(160, photo.width);
    // The 320 by 160 picture arrives halved to 160 by 80, and x 150 lies in its right half.
    Assert.Equal(80, photo.height);
    Assert.Equal(new byte[] { 0, 255, 255, 255 }, App.Pixel(photo, 150, 40));
  }

  [Fact]
  public void BackReleasesTheCameraAndReturnsToWelcome() {
    App.ToTake(App.Photo());
    WebCamTextureToMatHelper camera = App.Find<WebCamTextureToMatHelper>("CameraView");
    App.Do("click BackButton");
    // The camera mat is released at once, before the transition to Welcome ends.
    Assert.Null(camera.GetMat());
    App.Wait(0.5f);
    Assert.Equal("Welcome", App.Scene);
    Assert.Null(App.Find("CameraView"));
  }
}
