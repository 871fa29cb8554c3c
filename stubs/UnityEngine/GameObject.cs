// Engine stand-in: an object of a scene, with its components and its RectTransform.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
public sealed class GameObject : Object {
  internal readonly List<Component> components = new List<Component>();
  internal SceneRecord home;
  internal bool alive;
  internal Func<GameObject> Builder;
  private bool _activeSelf = true;

  /// <summary>
  /// Any string is accepted in this stub; Unity throws when a tag not defined in the project is
  /// assigned.
  /// </summary>
  public string tag = "Untagged";

  public GameObject(string name) {
    this.name = name;
    // Every object gets a RectTransform in this stub, while Unity gives a new GameObject a plain
    // Transform.
    RectTransform rectTransform = new RectTransform();
    rectTransform.owner = this;
    components.Add(rectTransform);
    Host.Created(this);
  }

  public Transform transform {
    get { return (Transform)components[0]; }
  }

  public GameObject gameObject {
    get { return this; }
  }

  internal bool activeSelf {
    get { return _activeSelf; }
  }

  internal bool activeInHierarchy {
    get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
  }

  /// <summary>The scene of the object's root.</summary>
  public Scene scene {
    get { return new Scene(transform.Root().gameObject.home); }
  }

  public T GetComponent<T>() {
    foreach (Component component in components) {
      if (component is T) {
        return (T)(object)component;
      }
    }
    return default(T);
  }

  public Component GetComponent(string type) {
    return components.Find(c => c.GetType().Name == type);
  }

  public T AddComponent<T>() where T : Component, new() {
    T component = new T();
    component.owner = this;
    components.Add(component);
    if (alive && activeInHierarchy && component is MonoBehaviour) {
      Host.Enable((MonoBehaviour)(object)component);
    }
    return component;
  }

  public void SetActive(bool value) {
    if (value == _activeSelf) {
      return;
    }
    bool before = activeInHierarchy;
    _activeSelf = value;
    if (alive && before != activeInHierarchy) {
      if (value) {
        Host.Wake(this);
      } else {
        Host.Disable(this);
      }
    }
  }

  /// <summary>Calls the named method, with the value, on each script of this object that has it.</summary>
  public void SendMessage(string methodName, object value) {
    // Finding no method does nothing in this stub, while Unity's SendMessage by default requires a
    // receiver and logs an error.
    foreach (Component component in components.ToArray()) {
      MethodInfo method = component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
      if (method != null) {
        Host.Invoke(method, component, new object[] { value });
      }
    }
  }

  /// <summary>The first active object with that name, in the scenes loaded last first.</summary>
  public static GameObject Find(string name) {
    return Host.FindActive(go => go.name == name);
  }

  public static GameObject FindGameObjectWithTag(string tag) {
    return Host.FindActive(go => go.tag == tag);
  }

  internal void RemoveComponent(Component component) {
    if (component is MonoBehaviour && ((MonoBehaviour)component).enabledNow) {
      Host.Disable((MonoBehaviour)component);
    }
    components.Remove(component);
    component.destroyed = true;
  }

  internal void MoveToScene(SceneRecord scene) {
    if (home != null) {
      home.roots.Remove(this);
    }
    home = scene;
    if (scene != null) {
      scene.roots.Add(this);
    }
  }

  internal void Destroy() {
    if (destroyed) {
      return;
    }
    if (alive && activeInHierarchy) {
      Host.Disable(this);
    }
    transform.Detach();
    MoveToScene(null);
    MarkDestroyed();
  }

  private void MarkDestroyed() {
    destroyed = true;
    foreach (Component component in components) {
      component.destroyed = true;
    }
    foreach (Transform child in transform.children) {
      child.gameObject.MarkDestroyed();
    }
  }
}
}
