/// <summary>
/// Three sticker modes, numbered 0 to 2 in declaration order.
/// </summary>
public enum StickerMode {
  Dick,
  Boobs,
  Vagina
}
