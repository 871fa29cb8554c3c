/*
 * Drives one sticker thumbnail button whose first folder name picks sprites under
 * Resources/Stickers. Interactable enables the button and dims it, and clicks are re-raised as
 * OnButtonClick carrying this controller.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class StickerButtonController : MonoBehaviour
{
    public class SCButtonEvent : UnityEvent<StickerButtonController> { }

    #region Events
    public SCButtonEvent OnButtonClick = new SCButtonEvent();
    #endregion
    #region Properties
    private int _framesCount;
    private float _framesPerSecond;
    private string[] _resourceTextureFolder = new string[2];
    private bool _interactable = true;
    private float _initialiLocalScale = 1;
    #endregion
    #region Getters & Setters
    /// <summary>
    /// Setting the folders loads Stickers/&lt;first folder&gt;/thumb onto the child Button/Image
    /// right away, so the array needs at least one entry.
    /// </summary>
    public string[] ResourceTextureFolder
    {
        get { return _resourceTextureFolder; }
        set
        {
            _resourceTextureFolder = value;
            var sprite = Resources.Load<Sprite>("Stickers/" + _resourceTextureFolder[0] + "/thumb");
            gameObject.transform.Find("Button/Image").GetComponent<Image>().sprite = sprite;
        }
    }
    public int FramesCount
    {
        get { return _framesCount; }
        set { _framesCount = value; }
    }
    public float FramesPerSecond
    {
        get { return _framesPerSecond; }
        set { _framesPerSecond = value; }
    }
    public bool Interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            var b = transform.Find("Button").GetComponent<Button>();
            var i = transform.Find("Button/Image").GetComponent<Image>();
            var color = i.color;
            b.interactable = _interactable;
            // Disabled buttons draw at half opacity.
            color.a = _interactable ? 1 : 0.5F;
            i.color = color;
        }
    }
    public int BlurFactor { get; set; }
    public float InitialiLocalScale
    {
        get { return _initialiLocalScale; }
        set { _initialiLocalScale = value; }
    }
    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// The listener is added on enable and removed on disable, so re-enabling never registers
    /// ButtonClick twice.
    /// </summary>
    private void OnEnable()
    {
        var button = gameObject.transform.Find("Button").GetComponent<Button>();
        button.onClick.AddListener(ButtonClick);
    }
    private void OnDisable()
    {
        var button = gameObject.transform.Find("Button").GetComponent<Button>();
        button.onClick.RemoveListener(ButtonClick);
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// The active state shows thumb_a from the same folder and the inactive state the plain thumb.
    /// </summary>
    public void SetButtonActive(bool active)
    {
        var sprite = Resources.Load<Sprite>(active ? "Stickers/" + _resourceTextureFolder[0] + "/thumb_a" : "Stickers/" + _resourceTextureFolder[0] + "/thumb");
        var image = gameObject.transform.Find("Button/Image").GetComponent<Image>();
        image.sprite = sprite;
    }
    #endregion
    #region Private Methods
    private void ButtonClick()
    {
        if (OnButtonClick != null)
            OnButtonClick.Invoke(this);
    }
    #endregion
}
