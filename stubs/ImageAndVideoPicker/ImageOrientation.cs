// Gallery picker stand-in: how a picked picture is turned.
namespace ImageAndVideoPicker {
public enum ImageOrientation {
  Normal,
  Rotate180,
  Rotate90CW,
  Rotate90CCW,
  NormalMirrored,
  Rotate180Mirrored,
  Rotate90CWMirrored,
  Rotate90CCWMirrored,
  Up,
  Downr
}
}
