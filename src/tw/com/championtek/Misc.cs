/*
 * Option enums for recording type, stop type and video dimension, in tw.com.championtek.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

namespace tw.com.championtek {
public enum RecordType {
  None, InGames, FromMic
}

public enum StopType {
  Stop, Interrupt
}

public enum VideoDimension {
  RenderTextureSize, MainCameraSize
}

} // namespace tw.com.championtek
