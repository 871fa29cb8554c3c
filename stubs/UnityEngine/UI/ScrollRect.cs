// Engine stand-in: a scrolling list; 0 shows its left end, 1 its right end.
namespace UnityEngine.UI {
public class ScrollRect : MonoBehaviour {
  public float horizontalNormalizedPosition;
}
}
