/*
 * Forwards a press on this UI element to the linked ScrollRectScript as a left or right press,
 * chosen by the serialized isRightButton flag.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScrollRectButtonScript : MonoBehaviour, IPointerDownHandler
{
    #region Properties
    [SerializeField]
    private ScrollRectScript scrollRectScript;

    [SerializeField]
    private bool isRightButton;
    #endregion
    #region Interface Methods
    public void OnPointerDown(PointerEventData eventData)
    {
        if(isRightButton)
        {
            scrollRectScript.ButtonRightIsPressed();
        }
        else
        {
            scrollRectScript.ButtonLeftIsPressed();
        }
    }
    #endregion
}
