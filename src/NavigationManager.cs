/*
 * Manages scene navigation as a static stack of scene names, with the current scene at index 0. A
 * push loads the scene additively. The transition then animates a CanvasGroup on a child named
 * "SceneTransition" under a root object of _currentScene. When that finishes, a "SceneController"
 * object is notified through ICustomNavigation. The static _locked flag makes PushScene and
 * PopScene return at once while a transition is in flight, and only the finished transition clears
 * it. All coroutines run on _instance, which Awake sets and DontDestroyOnLoad keeps across scene
 * changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class NavigationManager : MonoBehaviour
{
    private static NavigationManager _instance = null;
    /// <summary>
    /// Index 0 is the scene on top; deeper entries are the scenes a pop returns to.
    /// </summary>
    private static List<string> _sceneStack = new List<string>();
    /// <summary>
    /// Set by PushScene and PopScene and cleared only inside their finished-transition callbacks,
    /// so at most one navigation runs at a time.
    /// </summary>
    private static bool _locked = false;

    /// <summary>
    /// Fades change alpha by deltaTime / KFadeTime each frame, so a full fade from 0 to 1 takes
    /// about one second.
    /// </summary>
    private const float KFadeTime = 1.0f;
    /// <summary>
    /// Slides use this as units per second, giving the MoveTowards step per frame; at 60 fps that
    /// is about 166.7 units.
    /// </summary>
    private const float KModelSpeed = 10000f;
    private const float KLeftSpeed = 10000f;
    /// <summary>
    /// The scene whose SceneTransition group is animated: the incoming scene on a push, and the
    /// outgoing top scene on a pop until it is unloaded.
    /// </summary>
    private static Scene _currentScene;

    /// <summary>
    /// True from the moment a push starts loading until its transition completes.
    /// </summary>
    public static bool CurrentSceneHidenOnAwake = false;

    public static string CurrentSceneName
    {
        get
        {
            // An empty stack reports an empty name.
            if (_sceneStack.Count < 1)
                return string.Empty;
            return _sceneStack[0];
        }
    }

    private static NavigationManager Instance
    {
        get
        {
            if (_instance == null)
            {
                // Creates a host object on first use; its Awake also assigns _instance. The static
                // methods below use _instance directly, so an instance must already exist before
                // they are called.
                _instance = new GameObject("NavigationManager").AddComponent<NavigationManager>();
            }
            return _instance;
        }
    }

    private void Awake()
    {
        // Set this to not be destroyed while switching scenes.
        DontDestroyOnLoad(this);
        // A component that wakes later replaces the stored reference.
        _instance = this;
    }

    public static void SetRootScene(string name)
    {
        // Only records the name at the top of the stack; it loads nothing and does not check for
        // duplicates.
        _sceneStack.Insert(0, name);
    }

    public static void PushScene(string name, TransitionType transitionType = TransitionType.Disolve)
    {
        if (_locked) return;
        _locked = true;

        // Only the top entry is checked, so the same name can still appear deeper in the stack.
        if (_sceneStack.Count == 0 || _sceneStack[0] != name)
        {
            _sceneStack.Insert(0, name);
        }
        CurrentSceneHidenOnAwake = true;
        SceneManager.LoadScene(name, LoadSceneMode.Additive);
        // The additive load completes in a later frame, so the coroutines that use this handle
        // wait on isLoaded before searching it.
        _currentScene = SceneManager.GetSceneByName(name);
        // For transitions other than Disolve, the earlier scenes stay loaded and on the stack, so
        // PopScene can later unload the top and return to them. DisolveModal, for example, fades
        // the same way but keeps the stack.
        _instance.StartCoroutine(MakeTransition((bool finish) =>
        {
            if (finish)
            {
                CurrentSceneHidenOnAwake = false;
                // A Disolve push ends by loading the scene again in single mode, which unloads
                // every other scene; the stack then names only this scene, and the handle is
                // the new load.
                if (transitionType == TransitionType.Disolve)
                {
                    SceneManager.LoadScene(name);
                    _sceneStack.RemoveRange(1, _sceneStack.Count - 1);
                    _currentScene = SceneManager.GetSceneByName(name);
                }
                // The SceneController is searched for only after the transition has finished, so
                // PushDidEnd fires once the new scene is showing.
                _instance.StartCoroutine(GetObjectIfLoaded(_currentScene, "SceneController", (GameObject SceneController) => {
                    if (SceneController != null)
                        ExecuteEvents.Execute<ICustomNavigation>(SceneController, null, (x, y) => { x.PushDidEnd(); });
                }));
                _locked = false;
            }

        }, transitionType));
    }

    public static void PopScene(TransitionType transitionType = TransitionType.Disolve, string toScene = "")
    {
        if (_locked) return;
        _locked = true;

        // With fewer than two entries there is nothing to return to, so the lock is released and
        // nothing happens.
        if (_sceneStack.Count < 2)
        {
            _locked = false;
            return;
        }

        if (toScene != string.Empty)
        {
            int targetIndex = -1;
            // The loop does not break, so the deepest matching entry becomes the target.
            for (int i = 0; i < _sceneStack.Count; i++)
            {
                if (toScene == _sceneStack[i])
                {
                    targetIndex = i;
                }
            }

            // Scenes strictly between the top and the target are unloaded, then removed by
            // repeatedly taking index 1. Example: stack [D, C, B, A] with toScene "B" gives
            // targetIndex 2; C is unloaded, leaving [D, B, A], and the transition then unloads D,
            // leaving [B, A]. If the name is missing or already on top, a normal one-step pop
            // follows.
            if (targetIndex != -1 && targetIndex != 0)
            {
                for (int i = 1; i < targetIndex; i++)
                {
                    SceneManager.UnloadScene(_sceneStack[i]);
                }
                for (int i = 1; i < targetIndex; i++)
                {
                    _sceneStack.RemoveAt(1);
                }
            }
        }

        // The scene that will be revealed hears WillPopToThisScene before the animation starts.
        Scene lastScene = SceneManager.GetSceneByName(_sceneStack[1]);
        _instance.StartCoroutine(GetObjectIfLoaded(lastScene, "SceneController", (GameObject SceneController) => {
            if (SceneController != null)
                ExecuteEvents.Execute<ICustomNavigation>(SceneController, null, (x, y) => { x.WillPopToThisScene(); });
        }));

        _instance.StartCoroutine(MakeTransition((bool finish) =>
        {
            if (finish)
            {
                // The top scene is unloaded only after its own transition group has finished
                // animating, and DidPopToThisScene then goes to the new top.
                SceneManager.UnloadScene(_sceneStack[0]);
                _sceneStack.RemoveAt(0);
                _currentScene = SceneManager.GetSceneByName(_sceneStack[0]);
                _instance.StartCoroutine(GetObjectIfLoaded(_currentScene, "SceneController", (GameObject SceneController) => {
                    if (SceneController != null)
                        ExecuteEvents.Execute<ICustomNavigation>(SceneController, null, (x, y) => { x.DidPopToThisScene(); });
                }));
                _locked = false;
            }

        }, transitionType));
    }


    /// <summary>
    /// Public wrapper over FadeIn for any CanvasGroup, running on the shared instance.
    /// </summary>
    public static void FadeInCanvasGroup(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        _instance.StartCoroutine(FadeIn(canvasGroup, (bool finish) =>
        {
            if (finish)
            {
                callBack(finish);
            }

        }));
    }

    public static void FadeOutCanvasGroup(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        _instance.StartCoroutine(FadeOut(canvasGroup, (bool finish) =>
        {
            if (finish)
            {
                callBack(finish);
            }

        }));
    }

    /// <summary>
    /// Starts the group lookup and returns after one frame; callBack is invoked later from the
    /// nested animation coroutine, not from this one.
    /// </summary>
    static IEnumerator MakeTransition(Action<bool> callBack, TransitionType transitionType = TransitionType.Disolve)
    {
        _instance.StartCoroutine(GetTransitionCanvasGroup((CanvasGroup canvasGroup) =>
        {
            if (canvasGroup != null)
            {
                switch (transitionType)
                {
                    // Disolve and DisolveModal both fade the group in; the two differ only in
                    // PushScene's follow-up single-mode reload.
                    case TransitionType.Disolve:
                    case TransitionType.DisolveModal:
                        _instance.StartCoroutine(FadeIn(canvasGroup, (bool finish) =>
                        {
                            if (finish)
                            {
                                callBack(finish);
                            }

                        }));
                        break;
                    case TransitionType.DisolveOutModal:
                        _instance.StartCoroutine(FadeOut(canvasGroup, (bool finish) =>
                       {
                           if (finish)
                           {
                               callBack(finish);
                           }

                       }));
                        break;
                    case TransitionType.ModelIn:
                        _instance.StartCoroutine(SlideDown(canvasGroup, (bool finish) =>
                        {
                            if (finish)
                            {
                                callBack(finish);
                            }

                        }));
                        break;
                    case TransitionType.ModelOut:
                        _instance.StartCoroutine(SlideUp(canvasGroup, (bool finish) =>
                        {
                            if (finish)
                            {
                                callBack(finish);
                            }

                        }));
                        break;
                    case TransitionType.Left:
                        _instance.StartCoroutine(SlideLeft(canvasGroup, (bool finish) =>
                        {
                            if (finish)
                            {
                                callBack(finish);
                            }
                        }));
                        break;
                    case TransitionType.Right:
                        _instance.StartCoroutine(SlideRight(canvasGroup, (bool finish) =>
                        {
                            if (finish)
                            {
                                callBack(finish);
                            }

                        }));
                        break;
                }
            }

        }));

        yield return null;
    }

    static IEnumerator GetTransitionCanvasGroup(Action<CanvasGroup> callBack)
    {
        CanvasGroup returnValue = null;

        // Waits on _currentScene as it is when each frame resumes, not as it was when the
        // coroutine started.
        while (!_currentScene.isLoaded)
        {
            yield return null;
        }

        GameObject[] goArray = _currentScene.GetRootGameObjects();
        if (goArray.Length > 0)
        {
            for (int i = 0; i < goArray.Length; i++)
            {
                GameObject rootGo = goArray[i];
                // Transform.Find with a plain name checks only direct children of each root; the
                // loop does not break, so the last root that has a matching group wins.
                Transform sceneTransition = rootGo.transform.Find("SceneTransition");
                if (sceneTransition == null)
                    continue;
                CanvasGroup canvasGroup = sceneTransition.GetComponent<CanvasGroup>();
                if (canvasGroup == null)
                    continue;
                returnValue = canvasGroup;
            }
        }

        callBack(returnValue);
        yield return null;
    }


    /// <summary>
    /// Waits for the scene to load, then matches a root object by name before checking that root's
    /// direct children. The first match wins, and null is passed when nothing matches; every caller
    /// checks for null.
    /// </summary>
    static IEnumerator GetObjectIfLoaded(Scene scene, string objectName, Action<GameObject> callBack)
    {
        GameObject returnValue = null;

        while (!scene.isLoaded)
        {
            yield return null;
        }

        GameObject[] goArray = scene.GetRootGameObjects();
        if (goArray.Length > 0)
        {
            for (int i = 0; i < goArray.Length; i++)
            {
                GameObject rootGo = goArray[i];
                if (rootGo.name == objectName)
                {
                    returnValue = rootGo;
                    break;
                }

                Transform transform = rootGo.transform.Find(objectName);
                if (transform == null)
                    continue;
                returnValue = transform.gameObject;
                if (returnValue != null)
                    break;
            }
        }

        callBack(returnValue);
        yield return null;
    }

    static IEnumerator FadeIn(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        // Rises by deltaTime / KFadeTime per frame until alpha reaches 1; FadeOut mirrors this
        // down to 0.
        while (canvasGroup.alpha < 1)
        {
            canvasGroup.alpha += Time.deltaTime / KFadeTime;
            yield return null;
        }

        if (canvasGroup.alpha >= 1)
        {
            callBack(true);
            yield return null;
        }
    }

    static IEnumerator FadeOut(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        while (canvasGroup.alpha > 0)
        {
            canvasGroup.alpha -= Time.deltaTime / KFadeTime;
            yield return null;
        }

        if (canvasGroup.alpha <= 0)
        {
            callBack(true);
            yield return null;
        }
    }

    static IEnumerator SlideDown(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        GameObject sceneTransition = canvasGroup.gameObject;

        Vector2 startOffsetMin = sceneTransition.GetComponent<RectTransform>().offsetMin;
        Vector2 startOffsetMax = sceneTransition.GetComponent<RectTransform>().offsetMax;

        // Only the y offsets move toward 0, so the panel slides down into place while its
        // horizontal offsets are kept until the snap below.
        Vector2 finalOffsetMin = new Vector2(startOffsetMin.x, 0);
        Vector2 finalOffsetMax = new Vector2(startOffsetMax.x, 0);

        // The loop ends once the top edge offset reaches 0. Example: starting at 1920 with steps
        // of about 166.7 per frame at 60 fps, this takes about 12 frames.
        while (sceneTransition.GetComponent<RectTransform>().offsetMax.y > 0)
        {
            sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMin, finalOffsetMin, KModelSpeed * Time.deltaTime);
            sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMax, finalOffsetMax, KModelSpeed * Time.deltaTime);
            yield return null;
        }

        // Both offsets are then snapped to zero on both axes, so the panel exactly fills its
        // parent.
        sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        callBack(true);
        yield return null;
    }

    static IEnumerator SlideUp(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        GameObject sceneTransition = canvasGroup.gameObject;

        // The parent's height defines how far up the panel must travel to leave the view.
        float canvasHeight = sceneTransition.transform.parent.GetComponent<RectTransform>().rect.height;

        Vector2 startOffsetMin = sceneTransition.GetComponent<RectTransform>().offsetMin;
        Vector2 startOffsetMax = sceneTransition.GetComponent<RectTransform>().offsetMax;

        // The target lies 10 units beyond the canvas height, so the panel ends just past the top
        // edge. Example: a 1920-high canvas gives a target of 1930.
        Vector2 finalOffsetMin = new Vector2(startOffsetMin.x, canvasHeight + 10);
        Vector2 finalOffsetMax = new Vector2(startOffsetMax.x, canvasHeight + 10);

        // The loop exits once both edges pass the canvas height, and the final assignment puts the
        // panel exactly on the target.
        while (sceneTransition.GetComponent<RectTransform>().offsetMax.y < canvasHeight ||
               sceneTransition.GetComponent<RectTransform>().offsetMin.y < canvasHeight)
        {
            sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMin, finalOffsetMin, KModelSpeed * Time.deltaTime);
            sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMax, finalOffsetMax, KModelSpeed * Time.deltaTime);
            yield return null;
        }

        sceneTransition.GetComponent<RectTransform>().offsetMin = finalOffsetMin;
        sceneTransition.GetComponent<RectTransform>().offsetMax = finalOffsetMax;
        callBack(true);
        yield return null;
    }

    static IEnumerator SlideLeft(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        GameObject sceneTransition = canvasGroup.gameObject;

        Vector2 startOffsetMin = sceneTransition.GetComponent<RectTransform>().offsetMin;
        Vector2 startOffsetMax = sceneTransition.GetComponent<RectTransform>().offsetMax;

        // This is the horizontal counterpart of SlideDown: x offsets move toward 0 at KLeftSpeed,
        // then both offsets are snapped to zero.
        Vector2 finalOffsetMin = new Vector2(0, startOffsetMin.y);
        Vector2 finalOffsetMax = new Vector2(0, startOffsetMax.y);

        while (sceneTransition.GetComponent<RectTransform>().offsetMax.x > 0)
        {
            sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMin, finalOffsetMin, KLeftSpeed * Time.deltaTime);
            sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMax, finalOffsetMax, KLeftSpeed * Time.deltaTime);
            yield return null;
        }

        sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.zero;
        sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.zero;
        callBack(true);
        yield return null;
    }

    static IEnumerator SlideRight(CanvasGroup canvasGroup, Action<bool> callBack)
    {
        GameObject sceneTransition = canvasGroup.gameObject;

        // The parent's width sets how far right the panel travels, mirroring SlideUp on the x
        // axis.
        float canvasWidth = sceneTransition.transform.parent.GetComponent<RectTransform>().rect.width;

        Vector2 startOffsetMin = sceneTransition.GetComponent<RectTransform>().offsetMin;
        Vector2 startOffsetMax = sceneTransition.GetComponent<RectTransform>().offsetMax;

        // The 10 units past the width leave the panel just beyond the right edge; the loop stops
        // once both x offsets reach the width.
        Vector2 finalOffsetMin = new Vector2(canvasWidth + 10, startOffsetMin.y);
        Vector2 finalOffsetMax = new Vector2(canvasWidth + 10, startOffsetMax.y);

        while (sceneTransition.GetComponent<RectTransform>().offsetMax.x < canvasWidth ||
            sceneTransition.GetComponent<RectTransform>().offsetMin.x < canvasWidth)
        {
            sceneTransition.GetComponent<RectTransform>().offsetMin = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMin, finalOffsetMin, KLeftSpeed * Time.deltaTime);
            sceneTransition.GetComponent<RectTransform>().offsetMax = Vector2.MoveTowards(sceneTransition.GetComponent<RectTransform>().offsetMax, finalOffsetMax, KLeftSpeed * Time.deltaTime);
            yield return null;
        }

        sceneTransition.GetComponent<RectTransform>().offsetMin = finalOffsetMin;
        sceneTransition.GetComponent<RectTransform>().offsetMax = finalOffsetMax;
        callBack(true);
        yield return null;
    }
}
