// Engine stand-in: a script. The engine calls its messages (Awake, OnEnable, Start, Update,
// FixedUpdate, OnDisable) by reflection, whatever their visibility.
using System.Collections;

namespace UnityEngine {
public class MonoBehaviour : Component {
  internal bool awoken;
  internal bool enabledNow;
  internal bool started;

  public MonoBehaviour() {
  }

  /// <summary>Runs the routine up to its first yield now, then once a frame until it ends or this
  /// object is destroyed or deactivated.</summary>
  public void StartCoroutine(IEnumerator routine) {
    Host.StartCoroutine(this, routine);
  }
}
}
