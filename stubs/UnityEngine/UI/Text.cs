// Engine stand-in: a UI label; the host's "show" prints it.
namespace UnityEngine.UI {
public class Text : MonoBehaviour {
  public string text = string.Empty;
}
}
