// Engine stand-in: a UI picture; nothing is drawn.
namespace UnityEngine.UI {
public class Image : MonoBehaviour {
  public Sprite sprite;
  public Color color = Color.white;
  public float fillAmount = 1f;
  public bool raycastTarget = true;
}
}
