// Engine stand-in: a UI button. A tap calls onClick while it is interactable.
using UnityEngine.Events;

namespace UnityEngine.UI {
public class Button : MonoBehaviour {
  public bool interactable = true;
  public UnityEvent onClick = new UnityEvent();
}
}
