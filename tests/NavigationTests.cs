/*
 * Checks the NavigationManager scene stack through timed waits: pushing the scene already on top
 * is ignored, popping to a named scene unloads everything between, and calls made during a
 * transition are dropped. It also times TakeButtonController's video start, time-out and
 * cool-down.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

/// <summary>The scene stack (NavigationManager) and the video button's timer (TakeButtonController).</summary>
public class NavigationTests {
  static void AtWelcome() {
    App.Launch();
    App.Wait(3.5f);
  }

  [Fact]
  public void PushingTheTopSceneAgainDoesNotStackIt() {
    AtWelcome();
    NavigationManager.PushScene("HelpMain", TransitionType.ModelIn);
    App.Wait(0.5f);
    NavigationManager.PushScene("HelpMain", TransitionType.ModelIn);
    App.Wait(0.5f);
    NavigationManager.PopScene(TransitionType.DisolveOutModal);
    App.Wait(1.5f);
    // A single pop reaches Welcome, so the second push stacked nothing.
    Assert.Equal("Welcome", App.Scene);
  }

  [Fact]
  public void PoppingToANamedSceneUnloadsTheScenesBetween() {
    AtWelcome();
    NavigationManager.PushScene("Take", TransitionType.Left);
    App.Wait(0.5f);
    NavigationManager.PushScene("HelpMain", TransitionType.ModelIn);
    App.Wait(0.5f);
    NavigationManager.PopScene(TransitionType.DisolveOutModal, "Welcome");
    // Take, lying between, is unloaded at once, before the transition ends; HelpMain goes only
    // after it.
    Assert.False(SceneManager.GetSceneByName("Take").isLoaded);
    App.Wait(1.5f);
    Assert.Equal("Welcome", App.Scene);
    Assert.False(SceneManager.GetSceneByName("HelpMain").isLoaded);
  }

  [Fact]
  public void CallsDuringATransitionAreDropped() {
    AtWelcome();
    NavigationManager.PushScene("HelpMain", TransitionType.ModelIn);
    NavigationManager.PushScene("Take", TransitionType.Left);
    NavigationManager.PopScene(TransitionType.Right);
    App.Wait(0.5f);
    // The second push and the pop came before the first transition finished, so only HelpMain
    // arrived.
    Assert.Equal("HelpMain", App.Scene);
    Assert.False(SceneManager.GetSceneByName("Take").isLoaded);
    NavigationManager.PushScene("Take", TransitionType.Left);
    App.Wait(0.5f);
    Assert.Equal("Take", App.Scene);
  }

  [Fact]
  public void TheVideoButtonTimesOutThenCoolsDownButAnEarlyStopDoesNot() {
    AtWelcome();
    GameObject go = new GameObject("TakeButton");
    go.AddComponent<Button>();
    // The button's three named child images are built by hand here in place of a scene.
    foreach (string layer in new[] { "NormalImage", "ActiveImage", "LoadingImage" }) {
      new GameObject(layer).AddComponent<Image>().transform.SetParent(go.transform);
    }
    TakeButtonController button = go.AddComponent<TakeButtonController>();
    button.Mode = TakeMode.Video;
    int started = 0, finished = 0;
    button.VideoStarted += sender => started++;
    button.VideoFinished += sender => finished++;
    App.Wait(0.1f);
    go.GetComponent<Button>().onClick.Invoke();
    App.Wait(2.5f);
    // A half fill after 2.5 seconds puts the recording limit at about 5 seconds.
    Assert.InRange(go.transform.Find("LoadingImage").GetComponent<Image>().fillAmount, 0.45f, 0.55f);
    App.Wait(2.6f);
    Assert.Equal(1, finished);
    // Pressed right after the time-out, the button is cooling down and starts nothing.
    go.GetComponent<Button>().onClick.Invoke();
    Assert.Equal(1, started);
    App.Wait(2f);
    // An early stop brings no cool-down: start, stop and start again give 3 starts and 2 finishes.
    go.GetComponent<Button>().onClick.Invoke();
    go.GetComponent<Button>().onClick.Invoke();
    go.GetComponent<Button>().onClick.Invoke();
    Assert.Equal(new[] { 3, 2 }, new[] { started, finished });
  }
}
