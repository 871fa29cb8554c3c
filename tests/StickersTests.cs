/*
 * Drives the Stickers screen. Choosing a set fills the button panel and recolours the indicators,
 * and buttons add stickers up to the set's limit with the newest highlighted. Stickers can be
 * dragged, pinched and trashed, the photo drags only while no sticker is placed, and Done composes
 * the frames. Count and Highlight find stickers by App.Find's index, counted from 1.
 */
using OpenCVForUnity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Jobs 10 to 14: the stickers screen.</summary>
public class StickersTests {
  [Fact]
  public void ASetShowsItsButtonsIndicatorAndColoursAndTheListScrolls() {
    App.ToStickers();
    App.Do("click Dick");
    Assert.Equal(6, App.Find("ContentStickerPanel").transform.childCount);
    Assert.Same(Resources.Load<Sprite>("3_right"), App.Find("NextButton").transform.Find("Image").GetComponent<Image>().sprite);
    Assert.Equal(Color.white, App.Find("Dick").transform.Find("IndicatorImage").GetComponent<Image>().color);
    Assert.Equal(new Color(99f / 255f, 195f / 255f, 191f / 255f), App.Find("Boobs").transform.Find("IndicatorImage").GetComponent<Image>().color);
    App.Do("click NextButton");
    App.Do("click NextButton");
    // Each Next moves the list by a quarter, so two give 0.5 and one Prev brings it back to 0.25.
    Assert.Equal(0.5f, App.Find<ScrollRect>("StickersPanel").horizontalNormalizedPosition);
    App.Do("click PrevButton");
    Assert.Equal(0.25f, App.Find<ScrollRect>("StickersPanel").horizontalNormalizedPosition);
    App.Do("click Boobs");
    // Switching to Boobs replaces the 6 buttons with its 5.
    Assert.Equal(5, App.Find("ContentStickerPanel").transform.childCount);
    Assert.Same(Resources.Load<Sprite>("2_right"), App.Find("PrevButton").transform.Find("Image").GetComponent<Image>().sprite);
  }

  [Fact]
  public void StickersAreAddedHighlightedUpToTheSetsLimit() {
    App.ToStickers();
    // Done stays off until at least one sticker is placed.
    Assert.False(App.Find<Button>("DoneButton").interactable);
    App.Do("click Dick");
    App.Do("click Button 2");
    Assert.True(App.Find<Button>("DoneButton").interactable);
    Assert.Same(Resources.Load<Sprite>("Stickers/Box/thumb_a"), App.Find("Button", 2).transform.Find("Image").GetComponent<Image>().sprite);
    App.Do("click Button 1");
    App.Do("click Button 3");
    // Only the newest sticker is highlighted; earlier ones drop to alpha 0.
    Assert.Equal(1f, Highlight(3));
    Assert.Equal(0f, Highlight(1));
    App.Do("click Button 4");
    // Four clicks left 3 stickers, and the button that went unused is disabled.
    Assert.Equal(3, Count("Sticker"));
    Assert.False(App.Find("Button", 4).GetComponent<Button>().interactable);

    App.Do("click TrashButton");
    App.Do("click TrashButton");
    App.Do("click TrashButton");
    App.Do("click Boobs");
    App.Do("click Button 1");
    // A single Boobs button places two stickers, mirrored at x −180 and 180, after which the set's
    // other buttons are off.
    Assert.Equal(2, Count("Sticker"));
    Assert.Equal(-180f, App.Find("Sticker", 1).transform.localPosition.x);
    Assert.Equal(180f, App.Find("Sticker", 2).transform.localPosition.x);
    Assert.False(App.Find("Button", 2).GetComponent<Button>().interactable);
  }

  [Fact]
  public void StickersDragPinchAndTrashAndThePhotoDragsOnlyWithoutStickers() {
    // A 120x240 photo overflows the display by 480 of its 1440 units, 80 pixels; the crop starts
    // 40 pixels down, and 10 more once the photo is dragged 60 units up.
    App.ToTake(App.Picture("tall.png", 120, 240, (x, y) => new byte[] { 0, (byte)y, 0, 255 }));
    App.Do("click TakeButton");
    App.Wait(1.5f);
    Assert.Equal(40, ScenesPassingValues.TextureCutRectOffset.right);
    App.Do("drag PhotoImage 360 860");
    Assert.Equal(50, ScenesPassingValues.TextureCutRectOffset.right);

    App.ToTake(App.Photo());
    App.Picture("wide.png", 320, 160, (x, y) => new byte[] { (byte)x, 0, 0, 255 });
    App.Do("click GalleryButton");
    App.Do("pick wide.png");
    App.Wait(1.5f);
    int left = ScenesPassingValues.TextureCutRectOffset.left;
    App.Do("drag PhotoImage 300 800");
    // A wide photo drags sideways, which changes the crop's x.
    Assert.NotEqual(left, ScenesPassingValues.TextureCutRectOffset.left);
    Assert.True(App.Find<PhotoImageController>("PhotoImage").HasDragged);

    App.Do("click Dick");
    App.Do("click Button 3");
    App.Do("click Button 2");
    left = ScenesPassingValues.TextureCutRectOffset.left;
    App.Do("drag PhotoImage 400 800");
    // With stickers placed, a photo drag leaves the crop where it was.
    Assert.Equal(left, ScenesPassingValues.TextureCutRectOffset.left);
    App.Do("drag Sticker 300 900");
    GameObject dragged = App.Find("Sticker", 2);
    Assert.Equal(new Vector2(300, 900), (Vector2)dragged.transform.position);
    App.Do("pinch 0.5 30");
    Transform stretchable = dragged.transform.Find("Stretchable");
    // The pinch turns the sticker by 30 degrees while its scale stays at 1.
    Assert.Equal(1f, stretchable.localScale.x, 3);
    Assert.Equal(30f, stretchable.localEulerAngles.z, 3);
    App.Do("click TrashButton");
    Assert.Equal(1, Count("Sticker"));
    // Trash removed one of the two stickers, and the one left shows Box.
    Assert.Equal("Box", App.Find<StickerController>("Sticker").ResourceTextureFolder);
  }

  [Fact]
  public void DoneDrawsEachStickersFramesAtItsPlaceOverItsBlur() {
    App.ToStickers();
    App.Do("click Dick");
    App.Do("click Button 2");
    App.Do("click DoneButton");
    App.Wait(0.5f);
    // The step text shows the first of two stages soon after Done.
    Assert.Contains("(1/2)", App.Text("StepText1"));
    App.WaitFor("Preview", 30);
    Mat frame = ScenesPassingValues.ResutlMatList[5];
    // The 112x160 cut; Box at 2.7 times a third of the display covers x 5..105, y 26..134, its
    // ring 12 pixels thick, its blur a disc of radius 14 about (56, 80).
    Assert.Equal(new double[] { 255, 10, 0, 255 }, frame.get(80, 10));
    // Ring pixels carry green 10 in frame 5, on the top edge as well as the left.
    Assert.Equal(new double[] { 255, 10, 0, 255 }, frame.get(30, 55));
    Assert.Equal(new double[] { 255, 0, 0, 255 }, frame.get(100, 55));
    double[] blurred = frame.get(80, 58);
    // Inside the blur disc red and blue mix, so each channel lands between the extremes rather
    // than at 0 or 255.
    Assert.InRange(blurred[0], 40, 215);
    Assert.InRange(blurred[2], 40, 215);
    // Beyond the box the photo's pixel is untouched.
    Assert.Equal(new double[] { 0, 0, 255, 255 }, frame.get(80, 108));
  }

  [Fact]
  public void CloseReturnsToTakeAndTheCameraRunsAgain() {
    App.ToStickers();
    App.Do("click CloseButton");
    App.Wait(1.5f);
    Assert.Equal("Take", App.Scene);
    Assert.True(App.Find<OpenCVForUnitySample.WebCamTextureToMatHelper>("CameraView").IsPlaying());
    // The camera view shows the photo again, with the same pixel at (115, 100).
    Assert.Equal(new byte[] { 0, 0, 255, 255 }, App.Pixel(App.Find<RawImage>("CameraView").texture, 115, 100));
    App.Do("click TakeButton");
    App.Wait(1.5f);
    Assert.Equal("Stickers", App.Scene);
  }

  static float Highlight(int n) {
    // The sticker image's alpha is how the highlight is read.
    return App.Find("Sticker", n).transform.Find("Stretchable/Image").GetComponent<Image>().color.a;
  }

  static int Count(string name) {
    int count = 0;
    // Stops at the first missing index, so stickers must be numbered from 1 without gaps.
    while (App.Find(name, count + 1) != null) {
      count++;
    }
    return count;
  }
}
