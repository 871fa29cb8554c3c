/*
 * Waits two seconds of frame time, then pushes the Welcome scene with a dissolve, keeping the
 * camera and event system across scene loads.
 */
using UnityEngine;

public class SplashController : MonoBehaviour
{

    public Camera MainCamera;
    public GameObject EventSystem;

    private const float KSplashTime = 2f;
    private float _splashTime;
    /// <summary>
    /// Static, so the push happens once per run even if this scene loads again.
    /// </summary>
    private static bool _splashEnds = false;

    public void Awake()
    {

        NavigationManager.SetRootScene("Splash");
        _splashTime = KSplashTime;

        Object.DontDestroyOnLoad(MainCamera);
        Object.DontDestroyOnLoad(EventSystem);
    }

    public void Update()
    {
        _splashTime -= Time.deltaTime;

        if (_splashTime <= 0 && !_splashEnds)
        {
            _splashEnds = true;
            NavigationManager.PushScene("Welcome", TransitionType.Disolve);
        }
    }
}
