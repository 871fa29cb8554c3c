using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scrolls the sticker list one step at a time for the Next and Prev buttons.
/// </summary>
public class ScrollRectScript : MonoBehaviour
{
    #region Properties
    [SerializeField]
    private ScrollRect scrollRect;

    [SerializeField]
    private float step = 0.25f;
    #endregion
    #region Public Methods
    /// <summary>
    /// The position is kept within 0, the left end, and 1, the right end.
    /// </summary>
    public void ButtonRightIsPressed()
    {
        scrollRect.horizontalNormalizedPosition = Mathf.Min(scrollRect.horizontalNormalizedPosition + step, 1);
    }

    public void ButtonLeftIsPressed()
    {
        scrollRect.horizontalNormalizedPosition = Mathf.Max(scrollRect.horizontalNormalizedPosition - step, 0);
    }
    #endregion
}
