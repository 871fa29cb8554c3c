/// <summary>
/// Capture mode: Photo, the default value 0, or Video.
/// </summary>
public enum TakeMode {
  Photo,
  Video
}
