using UnityEngine.Events;

// Engine stand-in: a UI button. A tap calls onClick while it is interactable.
namespace UnityEngine.UI {
public class Button : MonoBehaviour {
  public bool interactable = true;
  public UnityEvent onClick = new UnityEvent();
}
}
