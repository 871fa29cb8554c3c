// Engine stand-in: a UI picture that shows a texture; the host's "show" saves it.
namespace UnityEngine.UI {
public class RawImage : MonoBehaviour {
  public Texture texture;
}
}
