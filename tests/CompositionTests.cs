/*
 * Checks how stickers turn into placed, blurred and numbered frames. ActorPhtoto works out a
 * sticker's rectangles from four corners and an angle, and CPhoto builds its frame list when
 * driven through InitializeResultList, DrawBlurs and DrawActors in that order. GetRelativePos
 * turns a RectTransform into a top-left offset.
 */
using System.Collections;
using OpenCVForUnity;
using UnityEngine;
using Xunit;

/// <summary>The rules of placing the stickers on the photo's frames.</summary>
public class CompositionTests {
  static StickerController Box(int blurFactor) {
    StickerController box = ((GameObject)Object.Instantiate(Resources.Load("Sticker"))).GetComponent<StickerController>();
    box.ResourceTextureFolder = "Box";
    box.FramesCount = 91;
    box.BlurFactor = blurFactor;
    return box;
  }

  /// <summary>
  /// Steps a coroutine to its end in one call and ignores what it yields, so no frames have to
  /// pass.
  /// </summary>
  static void Run(IEnumerator routine) {
    while (routine.MoveNext()) {
    }
  }

  [Fact]
  public void ActorPhtotoCentresASquareBlurBoxAndTurnsTheCornersAboutTheirCentre() {
    App.Launch();
    Point[] corners = { new Point(100, 50), new Point(300, 50), new Point(300, 150), new Point(100, 150) };
    ActorPhtoto flat = new ActorPhtoto(Box(4), corners, 0);
    // The RectOffset fields hold x, y, width and height here: the 200 by 100 box centred on (200,
    // 100) gets a 50-pixel square starting at (175, 75).
    Assert.Equal(new[] { 175, 75, 50, 50 }, new[] { flat.BlurRect.left, flat.BlurRect.right, flat.BlurRect.top, flat.BlurRect.bottom });
    Assert.Null(new ActorPhtoto(Box(0), corners, 0).BlurRect);

    ActorPhtoto turned = new ActorPhtoto(Box(0), corners, 90);
    // Turned 90 degrees about its centre (200, 100), the box becomes 100 wide and 200 tall, so it
    // starts at (150, 0).
    Assert.Equal(new[] { 150, 0, 100, 200 }, new[] { turned.StickerRect.left, turned.StickerRect.right, turned.StickerRect.top, turned.StickerRect.bottom });
  }

  [Fact]
  public void CPhotoMakesDurationTimesRateFramesAndLeavesTheLastOneUntouched() {
    App.Launch();
    byte[] photo = new byte[40 * 30 * 4];
    for (int i = 0; i < photo.Length; i++) {
      photo[i] = (byte)(i % 4 == 3 ? 255 : 40);
    }
    CPhoto cPhoto = new CPhoto(0.5f, 10);
    // NumFrames is read from the type: 0.5 seconds at 10 frames a second gives 5.
    Assert.Equal(5, CPhoto.NumFrames);
    cPhoto.Add(photo, new RectOffset(0, 0, 40, 30), 40, 30, TextureFormat.RGBA32);
    StickerController box = Box(4);
    cPhoto.StickerList.Add(box);
    cPhoto.AddActor("Box", new[] { new Point(0, 0), new Point(40, 0), new Point(40, 30), new Point(0, 30) }, 0);
    Run(cPhoto.InitializeResultList(CvType.CV_8UC4, (i, n) => { }, done => { }));
    Run(cPhoto.DrawBlurs(null, (i, n) => { }, done => { }));
    Run(cPhoto.DrawActors(null, (i, n) => { }, done => { }));
    Assert.Equal(5, cPhoto.ResultList.Count);
    Assert.Equal(new double[] { 255, 6, 0, 255 }, cPhoto.ResultList[3].get(1, 1));
    Assert.Equal(new double[] { 40, 40, 40, 255 }, cPhoto.ResultList[4].get(1, 1));
  }

  [Fact]
  public void GetRelativePosGivesTheTopLeftCornerFromTheParentsTopLeft() {
    RectTransform parent = (RectTransform)new GameObject("parent").transform;
    parent.sizeDelta = new Vector2(720, 1280);
    RectTransform child = (RectTransform)new GameObject("child").transform;
    child.sizeDelta = new Vector2(100, 100);
    // With the default centred pivot, the 100-square child starts at ((720 − 100) / 2, (1280 −
    // 100) / 2) = (310, 590).
    Assert.Equal(new Vector2(310, 590), StickersController.GetRelativePos(child, parent));
    child.localScale = new Vector3(2, 2, 1);
    child.localPosition = new Vector3(10.5f, 20, 0);
    // Scaled to 200 and moved by (10.5, 20), the left is 360 + 10.5 − 100 = 270.5, cut to 270, and
    // the top is 640 − 20 − 100 = 520, because y runs down from the parent's top.
    Assert.Equal(new Vector2(270, 520), StickersController.GetRelativePos(child, parent));
  }
}
