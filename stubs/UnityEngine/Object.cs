// Engine stand-in: the base of every engine object (no renderer, no asset database).
namespace UnityEngine {
public class Object {
  private string _name = string.Empty;

  internal bool destroyed;

  public virtual string name {
    get { return _name; }
    set { _name = value; }
  }

  /// <summary>Moves the root of the target's object to the scene that survives single loads.</summary>
  public static void DontDestroyOnLoad(Object target) {
    GameObject go = target as GameObject ?? ((Component)target).gameObject;
    go.transform.Root().gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
  }

  public static void DestroyImmediate(Object obj) {
    GameObject go = obj as GameObject;
    if (go != null) {
      go.Destroy();
    } else if (obj is Component) {
      ((Component)obj).gameObject.RemoveComponent((Component)obj);
    }
  }

  /// <summary>Prefabs from Resources.Load are built afresh; the copy goes to the active scene.</summary>
  public static Object Instantiate(Object original) {
    GameObject prefab = (GameObject)original;
    return Host.Build(SceneManagement.SceneManager.ActiveScene, () => prefab.Builder());
  }
}
}
