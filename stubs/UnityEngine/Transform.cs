// Engine stand-in: place in the object tree. Rotation is kept but not applied to positions.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public class Transform : Component {
  internal readonly List<Transform> children = new List<Transform>();
  private Transform _parent;
  private Vector3 _localEulerAngles;

  public Vector3 localPosition;
  public Vector3 localScale = Vector3.one;

  public Transform parent {
    get { return _parent; }
  }

  public int childCount {
    get { return children.Count; }
  }

  /// <summary>Read back in 0..360, as the engine does.</summary>
  public Vector3 localEulerAngles {
    get { return _localEulerAngles; }
    set { _localEulerAngles = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z)); }
  }

  public Vector3 lossyScale {
    get {
      if (_parent == null) {
        return localScale;
      }
      Vector3 scale = _parent.lossyScale;
      return new Vector3(scale.x * localScale.x, scale.y * localScale.y, scale.z * localScale.z);
    }
  }

  public Vector3 position {
    get {
      if (_parent == null) {
        return localPosition;
      }
      Vector3 origin = _parent.position;
      Vector3 scale = _parent.lossyScale;
      return new Vector3(origin.x + scale.x * localPosition.x, origin.y + scale.y * localPosition.y, origin.z + scale.z * localPosition.z);
    }
    set {
      if (_parent == null) {
        localPosition = value;
        return;
      }
      Vector3 origin = _parent.position;
      Vector3 scale = _parent.lossyScale;
      localPosition = new Vector3((value.x - origin.x) / scale.x, (value.y - origin.y) / scale.y, (value.z - origin.z) / scale.z);
    }
  }

  public Transform GetChild(int index) {
    return children[index];
  }

  /// <summary>Finds a child by name, or a descendant by a path of names such as "a/b/c".</summary>
  public Transform Find(string path) {
    Transform current = this;
    foreach (string name in path.Split('/')) {
      current = current.children.Find(child => child.name == name);
      if (current == null) {
        return null;
      }
    }
    return current;
  }

  /// <summary>Keeps the local values. Without a parent the object becomes a root of the active
  /// scene.</summary>
  public void SetParent(Transform parent) {
    // Local values are kept in this stub, while Unity's SetParent(parent) keeps the world position
    // by default.
    bool wasActive = gameObject.activeInHierarchy;
    Detach();
    gameObject.MoveToScene(null);
    if (parent == null) {
      // Unparented objects join the active scene in this stub; Unity keeps an unparented object in
      // the scene it was in.
      gameObject.MoveToScene(SceneManager.ActiveScene);
    } else {
      _parent = parent;
      parent.children.Add(this);
    }
    if (gameObject.alive && wasActive != gameObject.activeInHierarchy) {
      if (wasActive) {
        Host.Disable(gameObject);
      } else {
        Host.Wake(gameObject);
      }
    }
  }

  public void SetSiblingIndex(int index) {
    if (_parent == null) {
      return;
    }
    _parent.children.Remove(this);
    _parent.children.Insert(System.Math.Max(0, System.Math.Min(index, _parent.children.Count)), this);
  }

  internal Transform Root() {
    return _parent == null ? this : _parent.Root();
  }

  internal void Detach() {
    if (_parent != null) {
      _parent.children.Remove(this);
      _parent = null;
    }
  }

  private static float Wrap(float degrees) {
    degrees %= 360f;
    return degrees < 0 ? degrees + 360f : degrees;
  }
}
}
