/*
 * Runs the welcome scene. A qualifying swipe or the debug button pushes the Take scene with a Left
 * transition, and the help button pushes HelpMain. Each handler acts only while this scene is the
 * current one.
 */
using UnityEngine;

public class WelcomeController : MonoBehaviour {
  public GameObject SceneTransition;
  public SwipeGesture SwipeGestureController;
  public GameObject DebugButton;

  public void Awake() {  // Should be called before any openScenes awake
    CanvasGroup _canvasGroup = SceneTransition.transform.GetComponent<CanvasGroup>();
    // A scene loaded hidden starts fully transparent. Otherwise it is fully visible.
    _canvasGroup.alpha = NavigationManager.CurrentSceneHidenOnAwake == true ? 0 : 1;

    DebugButton.SetActive(true);
  }

  public void OnEnable() {
    SwipeGestureController.SwipeFinished += SwipeFinished;
  }

  public void OnDisable() {
    SwipeGestureController.SwipeFinished -= SwipeFinished;
  }

  public void HelpButtonClick() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) { 
      return; 
    }

    NavigationManager.PushScene("HelpMain", TransitionType.ModelIn);
  }

  public void DbugButtonClick() {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) {
      return;
    }

    NavigationManager.PushScene("Take", TransitionType.Left);
  }

  //**************************
  //  PRIVATE
  //**************************
  void SwipeFinished(object sender) {
    if (this.gameObject.scene.name != NavigationManager.CurrentSceneName) { 
      return; 
    }

    NavigationManager.PushScene("Take", TransitionType.Left);
  }
}
