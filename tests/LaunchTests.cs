/*
 * Drives the app from launch. The splash gives way to Welcome after about two seconds with a fade,
 * and from Welcome a swipe, the debug button or Help each open another scene.
 */
using UnityEngine;
using Xunit;

/// <summary>Jobs 1 to 3: the splash, Welcome, and the ways on from it.</summary>
public class LaunchTests {
  [Fact]
  public void SplashShowsTwoSecondsThenWelcomeFadesIn() {
    App.Launch();
    App.Wait(1.9f);
    Assert.Equal("Splash", App.Scene);
    App.Wait(0.2f);
    Assert.Equal("Welcome", App.Scene);
    // Just after the switch the SceneTransition group is still fading in; it is fully opaque 1.2
    // seconds later.
    Assert.True(App.Find<CanvasGroup>("SceneTransition").alpha < 0.5f);
    App.Wait(1.2f);
    Assert.Equal(1f, App.Find<CanvasGroup>("SceneTransition").alpha);
    Assert.Null(App.Find("SceneController").GetComponent<SplashController>());
    // The single-mode reload unloaded Splash: nothing beneath Welcome to pop to, nor a lock left.
    NavigationManager.PopScene();
    App.Do("click DebugButton");
    App.Wait(0.5f);
    Assert.Equal("Take", App.Scene);
  }

  [Fact]
  public void FastDownwardSwipeAndDebugButtonOpenTake() {
    App.Launch();
    App.Wait(3.5f);
    App.Do("swipe 360 500 360 1000");
    Assert.Equal("Welcome", App.Scene);
    // Only the swipe from y 1000 to 500 opens Take; the opposite swipe leaves Welcome in place.
    App.Do("swipe 360 1000 360 500");
    App.Wait(0.5f);
    Assert.Equal("Take", App.Scene);

    App.Launch();
    App.Wait(3.5f);
    App.Do("click DebugButton");
    App.Wait(0.5f);
    Assert.Equal("Take", App.Scene);
  }

  [Fact]
  public void HelpSlidesInFromAbove() {
    App.Launch();
    App.Wait(3.5f);
    App.Do("click HelpButton");
    Assert.Equal("HelpMain", App.Scene);
    RectTransform panel = (RectTransform)App.Find("SceneTransition").transform;
    // A positive top offset means the panel starts above the screen; it slides down and rests at
    // zero.
    Assert.True(panel.offsetMax.y > 0);
    App.Wait(0.5f);
    Assert.Equal(Vector2.zero, panel.offsetMax);
  }
}
