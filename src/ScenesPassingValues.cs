/*
 * Static fields that carry capture settings, frames and results from one scene to the next;
 * CMovie.Add both reads FPS and overwrites it.
 */
using System.Collections.Generic;
using ImageAndVideoPicker;
using OpenCVForUnity;
using UnityEngine;
// ReSharper disable once CheckNamespace
public class ScenesPassingValues : MonoBehaviour
{
    public static TakeMode TakeMode;
    public static int OriginalTextureWidth;
    public static int OriginalTextureHeight;
    public static int ReferenceTextureDimension;
    public static RectOffset TextureCutRectOffset;
    /// <summary>
    /// Starts empty rather than null.
    /// </summary>
    public static string SavedPath = string.Empty;
    public static Vector2 VisorSizeDelta;
    public static List<byte[]> ImgeByteList;
    public static List<Mat> ResutlMatList;
    public static float FPS;
    public static HelpOption HelpOption;
    public static TextureFormat InitialTextureFormat;
    public static Texture2D GalleryTexture;
    public static ImageOrientation GalleryImageOrientation;

}
