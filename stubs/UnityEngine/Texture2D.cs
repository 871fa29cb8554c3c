// Engine stand-in: a picture in memory. Pixels are kept bottom row first, as the engine does;
// PNG and JPG files hold the picture top row first.
using System;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine {
public class Texture2D : Texture {
  private byte[] _data;

  public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) {
  }

  public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) {
  }

  /// <summary>
  /// mipChain and linear are ignored in this stub, unlike Unity, which allocates mip levels when
  /// mipChain is true.
  /// </summary>
  public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) {
    Resize(width, height, textureFormat);
  }

  public TextureFormat format { get; private set; }

  public void LoadRawTextureData(byte[] data) {
    if (data.Length < _data.Length) {
      // Unity throws UnityException with this message; this stub throws ArgumentException.
      throw new ArgumentException("LoadRawTextureData: not enough data provided (will result in overread).");
    }
    Buffer.BlockCopy(data, 0, _data, 0, _data.Length);
  }

  public byte[] GetRawTextureData() {
    return (byte[])_data.Clone();
  }

  /// <summary>
  /// Empty in this stub; Unity uploads the changed pixels to the GPU here.
  /// </summary>
  public void Apply() {
  }

  public Color GetPixel(int x, int y) {
    // Always clamped in this stub; Unity applies the texture's wrap mode, which can repeat.
    int at = Offset(Math.Max(0, Math.Min(x, width - 1)), Math.Max(0, Math.Min(y, height - 1)));
    if (format == TextureFormat.Alpha8) {
      return new Color(1, 1, 1, _data[at] / 255f);
    }
    return new Color(_data[at] / 255f, _data[at + 1] / 255f, _data[at + 2] / 255f, format == TextureFormat.RGBA32 ? _data[at + 3] / 255f : 1f);
  }

  public void SetPixel(int x, int y, Color color) {
    if (x < 0 || y < 0 || x >= width || y >= height) {
      return;
    }
    int at = Offset(x, y);
    float[] channels = format == TextureFormat.Alpha8 ? new[] { color.a } : new[] { color.r, color.g, color.b, color.a };
    for (int i = 0; i < (int)format; i++) {
      _data[at + i] = (byte)Math.Round(Math.Max(0f, Math.Min(1f, channels[i])) * 255f);
    }
  }

  public byte[] EncodeToPNG() {
    MemoryStream stream = new MemoryStream();
    new ImageWriter().WritePng(TopRowFirst(_data), width, height, Components(), stream);
    return stream.ToArray();
  }

  public byte[] EncodeToJPG() {
    MemoryStream stream = new MemoryStream();
    new ImageWriter().WriteJpg(TopRowFirst(_data), width, height, Components(), stream, 75);
    return stream.ToArray();
  }

  /// <summary>Decodes a PNG or JPG into this texture, which takes its size and RGBA32.</summary>
  public bool LoadImage(byte[] data) {
    ImageResult image;
    try {
      image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
    } catch (Exception) {
      return false;
    }
    Resize(image.Width, image.Height, TextureFormat.RGBA32);
    _data = TopRowFirst(image.Data);
    return true;
  }

  private void Resize(int width, int height, TextureFormat textureFormat) {
    this.width = width;
    this.height = height;
    format = textureFormat;
    _data = new byte[width * height * (int)textureFormat];
  }

  private int Offset(int x, int y) {
    return (y * width + x) * (int)format;
  }

  /// <summary>Reverses the row order, which turns either order into the other.</summary>
  private byte[] TopRowFirst(byte[] rows) {
    int stride = width * (int)format;
    byte[] result = new byte[height * stride];
    for (int y = 0; y < height; y++) {
      Buffer.BlockCopy(rows, y * stride, result, (height - 1 - y) * stride, stride);
    }
    return result;
  }

  private StbImageWriteSharp.ColorComponents Components() {
    if (format == TextureFormat.Alpha8) {
      return StbImageWriteSharp.ColorComponents.Grey;
    }
    return format == TextureFormat.RGB24 ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha;
  }
}
}
