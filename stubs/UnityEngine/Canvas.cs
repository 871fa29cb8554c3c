// Engine stand-in: the root of a UI tree; nothing is drawn.
namespace UnityEngine {
public class Canvas : Component {
}
}
