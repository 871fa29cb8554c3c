/*
 * Serializable UnityEvent passing a StickerController, so listeners can be assigned in the
 * Inspector.
 */
using UnityEngine.Events;

[System.Serializable]
public class StickerControllerEvent : UnityEvent<StickerController> { }
