/*
 * Provides static helpers for an image pipeline built on Unity textures and OpenCV Mats. They
 * store PNG and raw pixel buffers under the app's persistent data folder, cut regions out of raw
 * frames, scale images, composite with alpha, draw and mask quadrilaterals, apply perspective
 * warps, blur circular regions and rotate by orientation. Raw buffers use Unity's bottom-up row
 * order, so the Mat readers flip rows after copying and CropBytes counts rows from the bottom.
 * RectOffset values serve as plain rectangles: left and right hold the x and y of the top-left
 * corner, while top and bottom hold width and height. Texture formats and Mat types meet through
 * TextureFormatToCvType, CvTypeToTextureFormat and BytesOf, which map only 8-bit RGBA, RGB and
 * single-channel data and fall back to four channels.
 */
using System;
using System.Linq;
using System.IO;
using OpenCVForUnity;
using UnityEngine;
using ImageAndVideoPicker;
using Rect = OpenCVForUnity.Rect;

/// <summary>
/// Declares no fields, so every member is static and no state is shared between calls.
/// </summary>
public class Helper {
    // save to Documents folder
    public static void saveImageToDisk(string fileName, Texture2D texture)
    {
        // The file name is appended directly to the root path, so it is a name relative to that
        // folder.
        string filePath = getPngsRootPath() + fileName;
        // An existing file with the same name is replaced, because WriteAllBytes opens it with
        // FileMode.Create.
        WriteAllBytes (filePath, texture.EncodeToPNG ());
    }

    public static void removImageFromDisk(string fileName)
    {
        string filePath = getPngsRootPath() + fileName;
        // A missing file is ignored without error.
        if (File.Exists(filePath)) {
            File.Delete(filePath);
        }

    }

    public static Texture2D getTextureFromDisk(string fileName)
    {
        Texture2D texture =null;
        byte[] pngBytes;
        string filePath = getPngsRootPath () + fileName;
        if (File.Exists(filePath)) {
            pngBytes = ReadAllBytes(filePath);
            // The 2×2 size is only a placeholder; LoadImage replaces the size and format with
            // those of the decoded PNG.
            texture = new Texture2D(2, 2);
            texture.LoadImage(pngBytes);
        }

        // Null when the file doesn't exist.
        return texture;
    }

    public static void saveBytesToDisk(string fileName, byte[] bytes) {

        string filePath = getPngsRootPath() + fileName;
        // Bytes are written exactly as given, without PNG encoding, which is the form the raw
        // readers below expect.
        WriteAllBytes (filePath, bytes);

    }


    /// <summary>
    /// Reads the file as raw pixel data, not PNG, so width, height and format must match how the
    /// bytes were written; for example, 640×480 RGBA32 needs 1,228,800 bytes.
    /// </summary>
    public static Texture2D getTextureFromDisk(string fileName, int width, int height, TextureFormat textureFormat)
    {
        Texture2D texture = null;
        byte[] bytes;
        string filePath = getPngsRootPath () + fileName;
        if (File.Exists(filePath)) {
            bytes = ReadAllBytes(filePath);
            // Created without mipmaps and with the linear flag set, so the raw data must cover
            // exactly one level of pixels.
            texture = new Texture2D(width, height, textureFormat, false, true);
            texture.LoadRawTextureData(bytes);
            // Apply uploads the loaded pixels to the GPU copy of the texture.
            texture.Apply();
        }

        return texture;
    }

    /// <summary>
    /// Only FileNotFoundException is caught and logged; any other IO error reaches the caller.
    /// </summary>
    static void WriteAllBytes(string filePath, byte[] bytes)
    {
        try
        {
            using (var fs = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            { 
                fs.Write(bytes, 0, bytes.Length);
            } 
        }
        catch (FileNotFoundException e)
        {
            Console.WriteLine(e.Message);

        }
    }

    /// <summary>
    /// Returns null only when the file is not found; other exceptions propagate.
    /// </summary>
    public static byte[] ReadAllBytes(string pathSource)
    {
        byte[] bytes = null;

        try
        {
            using (FileStream fs = new FileStream(pathSource, FileMode.Open, FileAccess.Read))
            {
                bytes = new byte[fs.Length];
                int numBytesToRead = (int)fs.Length;
                var numBytesRead = 0;
                while (numBytesToRead > 0)
                {
                    // Read can return fewer bytes than requested, so the loop repeats until the
                    // expected length is read; a return of 0 means the stream ended early, and the
                    // remaining bytes stay zero.
                    var n = fs.Read(bytes, numBytesRead, numBytesToRead);
                    if (n == 0)
                        break;
                    numBytesRead += n;
                    numBytesToRead -= n;
                }
            }
        }
        catch (FileNotFoundException e)
        {
            Console.WriteLine(e.Message);
            return null;
        }

        return bytes;
    }


    /// <summary>
    /// Reads a full raw frame of width×height pixels, cuts out the cutRectOffset region, and
    /// returns it as a texture of the cut size, or null when the file is missing.
    /// </summary>
    public static Texture2D getCuttedTextureFromDisk(string fileName, RectOffset cutRectOffset, int width, int height, TextureFormat textureFormat)
    {
		byte[] bytes = getBytesFromDisk (fileName);

		if (bytes == null) {
			return null;
		}

		bytes = CropBytes (bytes, cutRectOffset, width, height, textureFormat);
		// Width comes from cutRectOffset.top and height from cutRectOffset.bottom, matching the
		// row length and row count that CropBytes produced.
		Texture2D texture = new Texture2D(cutRectOffset.top, cutRectOffset.bottom, textureFormat, false, true);
		texture.LoadRawTextureData(bytes);
		texture.Apply();

		return texture;
    }

	/// <summary>
	/// Performs the same cut as getCuttedTextureFromDisk but into a Mat with rows equal to the cut
	/// height and columns equal to the cut width; matType must have as many bytes per pixel as
	/// originalTextureFormat.
	/// </summary>
	public static Mat getCuttedMatFromDisk(string fileName, RectOffset cutRectOffset, int width, int height, int matType, TextureFormat originalTextureFormat)
	{
		byte[] bytes = getBytesFromDisk (fileName);
		bytes = CropBytes (bytes, cutRectOffset, width, height, originalTextureFormat);
		Mat mat = new Mat (cutRectOffset.bottom, cutRectOffset.top, matType);
		Utils.copyToMat<byte> (bytes, mat);
		// Flip code 0 mirrors the rows vertically, turning Unity's bottom-up row order into the
		// top-down order that Mats use.
		Core.flip (mat, mat, 0);

		return mat;
	}

	/// <summary>
	/// Reads a whole raw frame; the file should hold width×height pixels of the size matType
	/// implies.
	/// </summary>
	public static Mat getMatFromDisk(string fileName, int width, int height, int matType)
	{
		byte[] bytes = getBytesFromDisk (fileName);
		Mat mat = new Mat (height, width, matType);
		Utils.copyToMat<byte> (bytes, mat);
		Core.flip (mat, mat, 0);

		return mat;
	}


	/// <summary>
	/// Copies the pixels of an 8-bit Mat starting at its origin; because BytesOf sends unknown
	/// types to RGBA32, such types count as 4 bytes per pixel.
	/// </summary>
	public static byte[] matToByte(Mat mat)
	{
		// The buffer size is cols × rows × bytes per pixel.
		var data = new byte[mat.cols() * mat.rows() * Helper.BytesOf(mat.type())];
		mat.get(0, 0, data);
		return data;
	}


	/// <summary>
	/// Returns null when the file is missing, through ReadAllBytes.
	/// </summary>
	public static byte[] getBytesFromDisk(string fileName)
    {
       return ReadAllBytes (getPngsRootPath() +fileName);
    }

    /// <summary>
    /// True when both arrays hold the same bytes.
    /// </summary>
    public static bool UnsafeCompare(byte[] a1, byte[] a2)
    {
        // Two null arrays compare equal, and one null against an array does not; otherwise both
        // length and every byte must match.
        if (a1 == null || a2 == null)
            return a1 == a2;
        return a1.AsSpan().SequenceEqual(a2);
    }

	/// <summary>
	/// Crops the raw frame and saves the cut bytes under CMovie.KTextureFilePrefix followed by the
	/// index number, unencoded, so they can be read back by getMatFromDisk or the raw
	/// getTextureFromDisk overload using the cut size.
	/// </summary>
	public static void SaveTexture(byte[] byteData, int withIndex, RectOffset cutRectOffset, int originalTextureWidth, int originalTextureHeigh, TextureFormat format)
	{
		byte[] bytes = CropBytes (byteData, cutRectOffset, originalTextureWidth, originalTextureHeigh, format);
		saveBytesToDisk (CMovie.KTextureFilePrefix + withIndex, bytes);
	}

	/// <summary>
	/// Copies a rectangle out of a raw bottom-up pixel buffer, where cutRectOffset.left and right
	/// are its x and y measured from the top-left, and top and bottom are its width and height.
	/// </summary>
	public static byte[] CropBytes(
		byte[] byteData
		, RectOffset cutRectOffset
		, int originalTextureWidth
		, int originalTextureHeigh
		, TextureFormat format) {

		// Turns the top-based y into the first buffer row counted from the bottom: a 100-row image
		// with y 10 and height 20 gives startRow 70, so rows 70 to 89 are copied.
		int startRow = originalTextureHeigh - cutRectOffset.bottom - cutRectOffset.right;

		int bytesOf = Helper.BytesOf (format);
		byte[] result = new byte[cutRectOffset.top *  cutRectOffset.bottom * bytesOf];
		int rowBytes = cutRectOffset.top * bytesOf;
		for (int i = 0; i < cutRectOffset.bottom; i++) {
			// Gives the source pixel index of the row start, which bytesOf turns into a byte
			// offset; with width 640, startRow 70, x 5 and i 0, this is 70×640+5 = 44,805.
			int fromPixelIndex = (i+startRow) * originalTextureWidth + cutRectOffset.left;
			int toPixelIndex = i * cutRectOffset.top;
			// Each row takes one BlockCopy of width×bytesOf bytes, so the region must lie inside
			// the source buffer or BlockCopy throws.
			Buffer.BlockCopy(byteData, fromPixelIndex * bytesOf , result, toPixelIndex * bytesOf, rowBytes);
		}
		return result;
	}

	/// <summary>
	/// Copies raw bytes into a Mat, scales it so the longer side equals referenceDimension while
	/// keeping the aspect ratio, and returns the scaled pixels as bytes.
	/// </summary>
	public static byte[] ReescaleImage(
		byte[] originalImage
		, Size originalSize
		, int referenceDimension
		, int cvType
        )
    {

        Mat originalMat = new Mat((int)originalSize.height, (int)originalSize.width, cvType);

		Utils.copyToMat<byte> (originalImage, originalMat);

        double newWidth = referenceDimension;
        double newHeight = referenceDimension;
        // A 1920×1080 image with 512 gives a ratio of about 1.78, so height is 288 and width 512;
        // portrait or square images take the else branch, so 1080×1920 gives width 288 and height
        // 512.
        double ratio = (double)originalSize.width / originalSize.height;
        if (ratio > 1) {
            newHeight = newWidth / ratio;
        } else {
            newWidth = newHeight * ratio;
        }


        Mat newMat = new Mat((int)newHeight, (int)newWidth, cvType);
        Imgproc.resize(originalMat, newMat, new Size(newWidth, newHeight));
        originalMat.Dispose();

		var resultByte = matToByte (newMat);

        newMat.Dispose();

		return resultByte;
    }

    public static Texture2D ReescaleImage(
        Texture2D originalImage
        , Size originalSize
        , int referenceDimension       
    )
    {
        // Does the same scaling for a texture, sizing the Mat from originalSize rather than from
        // the texture, and returns a new texture in the original format.
        Mat originalMat = new Mat((int)originalSize.height, (int)originalSize.width, Helper.TextureFormatToCvType(originalImage.format));
        Utils.fastTexture2DToMat(originalImage, originalMat);

        double newWidth = referenceDimension;
        double newHeight = referenceDimension;
        double ratio = (double)originalSize.width / originalSize.height;
        if (ratio > 1) {
            newHeight = newWidth / ratio;
        } else {
            newWidth = newHeight * ratio;
        }


        Mat newMat = new Mat((int)newHeight, (int)newWidth, originalMat.type());
        Imgproc.resize(originalMat, newMat, new Size(newWidth, newHeight));
        originalMat.Dispose();

        Texture2D newImage = new Texture2D(newMat.cols(), newMat.rows(), originalImage.format, false, true);
        Utils.fastMatToTexture2D(newMat, newImage);
        newMat.Dispose();

        return newImage;
    }
     
    /// <summary>
    /// Uses floor division times factor: 37 and 8 give 32, while -5 and 4 give -8 because
    /// Math.Floor rounds toward negative infinity.
    /// </summary>
    public static int RoundToLowestMultiple(int value, int factor) 
    {
        return ((int)Math.Floor((double)value / factor)) * factor;
    }
     

    /// <summary>
    /// Pastes the foreground with its top-left corner at x and y, with y counted from the
    /// background's top; target coordinates are not checked against the background size.
    /// </summary>
    public static void MergeTextures(
        int x
        , int y
        , Texture2D backgroundTexture
        , Texture2D foregroundTexture)
    {
        // Unity pixel rows count from the bottom, so y is converted here: a background 100 high, a
        // foreground 20 high and y 10 give startY 70.
        var startY = backgroundTexture.height - foregroundTexture.height - y;
        for (int i=0; i < foregroundTexture.width; i++) {
            for(int j = 0; j < foregroundTexture.height; j++) {
                var pixel = foregroundTexture.GetPixel(i, j);
                int targetX = i + x;
                var targetY = j + startY;
                // Opaque pixels replace the background, fully transparent ones are skipped, and
                // partial alpha adds the foreground color to the background color channel by
                // channel.
                if (pixel.a == 1) {                    
                    backgroundTexture.SetPixel(targetX, targetY, pixel);
                } else if (pixel.a != 0) {
                    backgroundTexture.SetPixel(targetX, targetY, backgroundTexture.GetPixel(targetX, targetY) + pixel);
                }
            }
        }
        // Without Apply, the SetPixel changes would not reach the GPU texture.
        backgroundTexture.Apply();

    }


	/// <summary>
	/// Copies only foreground pixels whose channel 3 is above 0 onto the background at x and y,
	/// with y measured from the top; the foreground needs a fourth channel, and the placement is
	/// not clipped.
	/// </summary>
	public static void MergeMats (int x, int y, Mat backgroundMat, Mat foregroundMat)
	{
		for (int i = 0; i < foregroundMat.cols (); i++) {
			for (int j = 0; j < foregroundMat.rows (); j++) {
				var pixel = foregroundMat.get(j, i);
				if (pixel [3] > 0) {
					backgroundMat.put (j + y, i + x, pixel);
				}
			}
		}
			
	}

	/// <summary>
	/// Copies every pixel regardless of alpha; Rotate uses it to paste the input into its padded
	/// square.
	/// </summary>
	public static void MergeOpacMats (int x, int y, Mat backgroundMat, Mat foregroundMat)
	{
		for (int i = 0; i < foregroundMat.cols (); i++) {
			for (int j = 0; j < foregroundMat.rows (); j++) {
				var pixel = foregroundMat.get(j, i);
					backgroundMat.put (j + y, i + x, pixel);
			}
		}	
	}

	/// <summary>
	/// Alpha-composites the foreground at x and y, clipped to the background, so x and y may be
	/// negative and the foreground may overhang any edge.
	/// </summary>
	public static void MergeMatsWithBoundaries (int x, int y, Mat backgroundMat, Mat foregroundMat)
	{
		int newX = x;
		int newY = y;
		// Unlike elsewhere, this RectOffset holds margins to skip in the foreground: left is
		// columns from the left, right is rows from the top, top is columns from the right, and
		// bottom is rows from the bottom.
		RectOffset removeBoundaries = new RectOffset (0,0,0, 0);
		if (x < 0) {
			newX = 0;
			removeBoundaries.left = -x;

		}

		if (y < 0) {
			newY = 0;
			removeBoundaries.right = -y;
		}

		if(x+foregroundMat.cols() > backgroundMat.cols()) {
			removeBoundaries.top = x+foregroundMat.cols() - backgroundMat.cols();
		}

		if(y+foregroundMat.rows() > backgroundMat.rows()) {
			removeBoundaries.bottom = y+foregroundMat.rows() - backgroundMat.rows();
		}

		// With a 100×100 background and a 30×30 foreground at (-10, 90), left is 10 and bottom is
		// 20, so foreground columns 10 to 29 and rows 0 to 9 land on background columns 0 to 19
		// and rows 90 to 99.
		for (int i = removeBoundaries.left; i < foregroundMat.cols () - removeBoundaries.top; i++) {
			for (int j = removeBoundaries.right; j < foregroundMat.rows () - removeBoundaries.bottom; j++) {
				int tempj = j - removeBoundaries.right + newY;
				int tempi = i - removeBoundaries.left + newX;

				var pixelColorA = foregroundMat.get(j, i);
				var pixelColorB = backgroundMat.get(tempj, tempi);
				
					// Alpha 255 replaces the background pixel, keeping only three channels when
					// the background has 3 bytes per pixel; partial alpha blends through MixColor;
					// alpha 0 leaves the background pixel as it is.
					if (pixelColorA[3] == 255) {
						if (BytesOf (backgroundMat.type ()) == 4) {
							backgroundMat.put (tempj, tempi, pixelColorA);
						} else {
							var mixedPixelColor = Color32ToColor24 (pixelColorA);
							backgroundMat.put (tempj, tempi, mixedPixelColor);
						}
					} else if (pixelColorA[3] > 0) {
						double[] mixedPixelColor;
						if (BytesOf (backgroundMat.type ()) == 4) {
							mixedPixelColor = MixColor32 (pixelColorB, pixelColorA);
						}else {
							mixedPixelColor = MixColor24 (pixelColorB, pixelColorA);
						}
						backgroundMat.put (tempj, tempi, mixedPixelColor);
					}
				
			}
		}

	}


	/// <summary>
	/// Blends each channel using the foreground alpha on a 0 to 255 scale: foreground 200,
	/// background 100 and alpha 128 give (25600 + 12700) / 255 ≈ 150.2; the result has no alpha
	/// channel.
	/// </summary>
	public static double[] MixColor24(double[] backgroundColor, double[] foregroundColor)
	{
		double r = (foregroundColor [0] * foregroundColor [3] + backgroundColor [0] * (255 - foregroundColor [3])) / 255;
		double g = (foregroundColor [1] * foregroundColor [3] + backgroundColor [1] * (255 - foregroundColor [3])) / 255;
		double b = (foregroundColor [2] * foregroundColor [3] + backgroundColor [2] * (255 - foregroundColor [3])) / 255;

		return new double[] { r, g, b };
	}

	/// <summary>
	/// Uses the same blend as MixColor24, but the result's alpha is always 255, whatever the
	/// background alpha was.
	/// </summary>
	public static double[] MixColor32(double[] backgroundColor, double[] foregroundColor)
	{
		double r = (foregroundColor [0] * foregroundColor [3] + backgroundColor [0] * (255 - foregroundColor [3])) / 255;
		double g = (foregroundColor [1] * foregroundColor [3] + backgroundColor [1] * (255 - foregroundColor [3])) / 255;
		double b = (foregroundColor [2] * foregroundColor [3] + backgroundColor [2] * (255 - foregroundColor [3])) / 255;
		double a = 255;

		return new double[] { r, g, b, a };
	}

	public static double[] Color32ToColor24(double[] color32)
	{
		return new double[] { color32 [0], color32 [1], color32 [2] };
	}

    /// <summary>
    /// Draws a closed outline 4 pixels thick through points 0, 1, 2 and 3 in order on a Mat copy
    /// and returns it as a new texture; points after the fourth are ignored, and fewer than four
    /// throw.
    /// </summary>
    public static Texture2D DrawLines(Texture2D originalTexture, Point[] points, Scalar color)
    {
        Mat originalMat = new Mat(originalTexture.height, originalTexture.width, Helper.TextureFormatToCvType(originalTexture.format));
        Utils.texture2DToMat(originalTexture, originalMat);

        Imgproc.line(originalMat, points[0], points[1], color, 4);
        Imgproc.line(originalMat, points[1], points[2], color, 4);
        Imgproc.line(originalMat, points[2], points[3], color, 4);
        Imgproc.line(originalMat, points[3], points[0], color, 4);

        Texture2D newImage = new Texture2D(originalMat.cols(), originalMat.rows(), originalTexture.format, false);
        Utils.matToTexture2D(originalMat, newImage);
        originalMat.Dispose();

        return newImage;
    }

    public static Texture2D DrawRect(RectOffset rect, Texture2D texture, Scalar color)
    {
        // Corners go in the order top-left, top-right, bottom-right, bottom-left, built from x =
        // left, y = right, width = top and height = bottom.
        Point[] points = new Point[] { 
            new Point(rect.left, rect.right)
            , new Point(rect.left + rect.top, rect.right)
            , new Point(rect.left + rect.top, rect.right + rect.bottom)
            , new Point(rect.left, rect.right + rect.bottom)
        };

        return DrawLines(texture, points, color);
    }

    /// <summary>
    /// Returns the bounding box as x, y, width and height in the left, right, top and bottom slots,
    /// each floored after subtracting: x values from 10.2 to 40.3 give x 10 and width 30.
    /// </summary>
    public static RectOffset PointsToRect(Point[] points)
    {
        var minX = points.Min(p => p.x);
        var minY = points.Min(p => p.y);
        var maxX = points.Max(p => p.x);
        var maxY = points.Max(p => p.y);
        return new RectOffset((int)Math.Floor(minX),
            (int)Math.Floor(minY),
            (int)Math.Floor(maxX - minX),
            (int)Math.Floor(maxY - minY));
    }

    public static RectOffset CheckRectBoundaries(int x, int y, int width, int height, int textureWidth, int textureHeight)
    {

        // A rectangle with no overlap yields all zeros.
        if (x >= textureWidth || y >= textureHeight || x + width <= 0 || y + height <= 0)
        {
            return new RectOffset(0, 0, 0, 0);
        }

        // When both sides overhang, the rectangle is clamped to the full width.
        if (x < 0 && x + width > textureWidth)
        {
			x = 0;
            width = textureWidth;
        }
        else if (x < 0)
        {
            // The width must shrink by the overhang before x is reset, or the overhang would be
            // lost: x -20 and width 50 give width 30 at x 0.
            width = width + x;
			x = 0;
        }
        else if (x + width > textureWidth)
        {
            // x 80, width 50 and textureWidth 100 give width 20.
            width = textureWidth - x;
        }

        if (y < 0 && y + height > textureHeight)
        {
            y = 0;
            height = textureHeight;
        }
        else if (y < 0)
        {
            height = height + y;
            y = 0;
        }
        else if (y + height > textureHeight)
        {
            height = textureHeight - y;
        }

        return new RectOffset(x, y, width, height);
    }

    /// <summary>
    /// Warps the quad in srcMat onto the given points, shifted so their smallest x and y become 0;
    /// srcMat must hold four two-channel 32-bit float points like dstMat, and the caller disposes
    /// the returned Mat.
    /// </summary>
    public static Mat PerspectiveCrop(Mat inputMat, Mat srcMat, Point[] points, int finalWidth, int finalHeight)
    {
        var minX = points.Min(p => p.x);
        var minY = points.Min(p => p.y);

        Mat dstMat = new Mat(4, 1, CvType.CV_32FC2);
        // Subtracting the minimums makes the output start at the quad's bounding-box corner, so
        // finalWidth and finalHeight can be about the size of that box.
        dstMat.put(0, 0, points[0].x - minX, points[0].y - minY, points[1].x - minX, points[1].y - minY, points[2].x - minX, points[2].y - minY, points[3].x - minX, points[3].y - minY);

        Mat matrixPerspective = Imgproc.getPerspectiveTransform(srcMat, dstMat);
        Mat outputMat = new Mat(finalHeight, finalWidth, inputMat.type());
        Imgproc.warpPerspective(inputMat, outputMat, matrixPerspective, new Size(finalWidth, finalHeight));
        matrixPerspective.release();
        dstMat.Dispose();
        return outputMat;
    }

    /// <summary>
    /// Same warp with a destination quad supplied by the caller, who keeps ownership of srcMat and
    /// dstMat.
    /// </summary>
    public static Mat PerspectiveCrop(Mat inputMat, Mat srcMat, Mat dstMat, int finalWidth, int finalHeight)
    {
        Mat matrixPerspective = Imgproc.getPerspectiveTransform(srcMat, dstMat);
        Mat outputMat = new Mat(finalHeight, finalWidth, inputMat.type());
        Imgproc.warpPerspective(inputMat, outputMat, matrixPerspective, new Size(finalWidth, finalHeight));
        matrixPerspective.release();
        return outputMat;
    }

    /// <summary>
    /// Applies the shoelace formula with the index wrapping to 0; a unit square sums to 2 and
    /// yields 1, the absolute value makes winding order irrelevant, and an empty array gives 0.
    /// </summary>
    public static double Area(Point[] polygon)
    {
        var area = 0.0;
        for (var p = 0; p < polygon.Length; p++)
        {
            var nextPointIndex = (p + 1) % polygon.Length;
            area += polygon[p].x * polygon[nextPointIndex].y;
            area -= polygon[p].y * polygon[nextPointIndex].x;
        }
        area /= 2.0;
        return (area < 0 ? -area : area);
    }

    /// <summary>
    /// Builds a single-channel mask that is 0 outside and 255 inside the polygon, filled as a
    /// convex polygon.
    /// </summary>
    public static Mat GetMaskMat(int width, int height, Point[] points)
    {
        Mat mask = new Mat(height, width, CvType.CV_8UC1, new Scalar(0));
        MatOfPoint temp = new MatOfPoint(points);
        Imgproc.fillConvexPoly(mask, temp, new Scalar(255, 255, 255, 255));
        temp.Dispose();
        return mask;
    }

    public static Mat GetMaskMat(int width, int height, RectOffset rectOffset)
    {
        Point[] points = new Point[] { 
            new Point(rectOffset.left, rectOffset.right)
            , new Point(rectOffset.left + rectOffset.top, rectOffset.right)
            , new Point(rectOffset.left + rectOffset.top, rectOffset.right + rectOffset.bottom)
            , new Point(rectOffset.left, rectOffset.right + rectOffset.bottom)
        };

        return GetMaskMat(width, height, points);
        
    }

    /// <summary>
    /// Maps the four quad points from sourceRect into destRect, scaling each axis by the size
    /// ratio; points 0 and 3 are measured from the left edge, points 1 and 2 from the right, points
    /// 0 and 1 from the top, and points 2 and 3 from the bottom.
    /// </summary>
    public static Point[] GetRelativePoints(RectOffset sourceRect, Point[] sourcePoints, RectOffset destinRect)
    {

        // A source width of 100 and a destination width of 200 give 2, so x 25 with source left 0
        // and destination left 10 maps to 60; edge-relative offsets give the same result as a
        // plain linear map, up to float rounding.
        float xRatio = (float)destinRect.top / sourceRect.top;
        float yRatio = (float)destinRect.bottom / sourceRect.bottom;

        return new Point[] {
                    new Point(destinRect.left + (sourcePoints[0].x - sourceRect.left) * xRatio, destinRect.right + (sourcePoints[0].y  - sourceRect.right) * yRatio)
                    , new Point(destinRect.left + destinRect.top - (sourceRect.left + sourceRect.top - sourcePoints[1].x) * xRatio, destinRect.right + (sourcePoints[1].y - sourceRect.right)* yRatio)
                    , new Point(destinRect.left + destinRect.top - (sourceRect.left + sourceRect.top - sourcePoints[2].x) * xRatio, destinRect.right + destinRect.bottom - (sourceRect.right + sourceRect.bottom - sourcePoints[2].y)* yRatio)
                    , new Point(destinRect.left + (sourcePoints[3].x - sourceRect.left)* xRatio, destinRect.right + destinRect.bottom - (sourceRect.right + sourceRect.bottom - sourcePoints[3].y) * yRatio)
            };
    
    }

    /// <summary>
    /// Blurs, in place, the circle inscribed in regionRect of srcMat; the region may stick out of
    /// the image, and srcMat needs an alpha channel because the merge helpers read channel 3.
    /// </summary>
    public static void Blur(Mat srcMat, RectOffset regionRect, int textureWidth, int textureHeight)
    {
        // textureWidth and textureHeight should be srcMat's columns and rows; the clipped
        // rectangle decides which pixels are cut out.
        RectOffset rectBoundaries = CheckRectBoundaries(regionRect.left, regionRect.right, regionRect.top, regionRect.bottom, textureWidth, textureHeight);

        // Gives the position inside the region where the clipped part starts: a region x of -10
        // puts the copied pixels at column 10 of the region-sized Mat.
        int xOffset = (regionRect.left < 0) ? -regionRect.left : 0;
        int yOffset = (regionRect.right < 0) ? -regionRect.right : 0;

        Mat cuttedMat = new Mat(rectBoundaries.bottom, rectBoundaries.top, srcMat.type());
        srcMat.submat(rectBoundaries.right, rectBoundaries.right + rectBoundaries.bottom, rectBoundaries.left, rectBoundaries.left + rectBoundaries.top)
            .copyTo(cuttedMat);

        // The region-sized canvas is fully transparent, so the part of the region outside the
        // image keeps alpha 0.
        Mat maskInputMat = new Mat(regionRect.bottom, regionRect.top, srcMat.type(), new Scalar(0, 0, 0, 0));
        Helper.MergeMats(xOffset, yOffset, maskInputMat, cuttedMat);
        cuttedMat.Dispose();

        Mat blurredMat = new Mat(regionRect.bottom, regionRect.top, srcMat.type());
        // The 45×45 box filter also blurs the alpha channel, so alpha drops below 255 near
        // transparent areas, and those pixels are blended later instead of replaced.
        Imgproc.blur(maskInputMat, blurredMat, new Size(45, 45));

        maskInputMat.Dispose();

        Mat maskCircleMat = new Mat(regionRect.bottom, regionRect.top, CvType.CV_8UC1, new Scalar(0));
        Point center = new Point(regionRect.top / 2f, regionRect.bottom / 2f);
        var radio = (float)regionRect.top / 2;
        // The radius is half the region width, rounded up, centred in the region: a 60-wide region
        // gives radius 30 at x 30.
        Imgproc.circle(maskCircleMat, center, Mathf.CeilToInt(radio), new Scalar(255, 255, 255), -1);

        Mat maskedBlurredMat = new Mat(regionRect.bottom, regionRect.top, srcMat.type(), new Scalar(0, 0, 0, 0));
        // Outside the circle, maskedBlurredMat keeps alpha 0, so MergeMatsWithBoundaries skips
        // those pixels and the image stays unchanged there.
        blurredMat.copyTo(maskedBlurredMat, maskCircleMat);

        blurredMat.Dispose();
        maskCircleMat.Dispose();

        // Pastes back at the original, possibly negative, position; clipping happens inside
        // MergeMatsWithBoundaries.
        Helper.MergeMatsWithBoundaries(regionRect.left, regionRect.right, srcMat, maskedBlurredMat);
        maskedBlurredMat.Dispose();


    }

    /// <summary>
    /// Only RGBA32, RGB24 and Alpha8 are mapped; any other format is treated as 8-bit four-channel.
    /// </summary>
    public static int TextureFormatToCvType(TextureFormat format)
    {
        if (format == TextureFormat.RGBA32)
        {
            return CvType.CV_8UC4;
        }

        if (format == TextureFormat.RGB24)
        {
            return CvType.CV_8UC3;
        }

        if (format == TextureFormat.Alpha8)
        {
            return CvType.CV_8UC1;
        }

        return CvType.CV_8UC4;
    }

    /// <summary>
    /// Inverse of TextureFormatToCvType; any other type, including non-8-bit ones, becomes RGBA32.
    /// </summary>
    public static TextureFormat CvTypeToTextureFormat(int cvType)
    {
        if (cvType == CvType.CV_8UC4)
        {
            return TextureFormat.RGBA32;
        }

        if (cvType == CvType.CV_8UC3)
        {
            return TextureFormat.RGB24;
        }

        if (cvType == CvType.CV_8UC1)
        {
            return TextureFormat.Alpha8;
        }

        return TextureFormat.RGBA32;
    }

	/// <summary>
	/// Bytes per pixel: RGB24 falls through to the final return of 3.
	/// </summary>
	public static int BytesOf(TextureFormat format)
	{
		if (format == TextureFormat.RGBA32)
		{
			return 4;
		}

		if (format == TextureFormat.Alpha8)
		{
			return 1;
		}

		// Every other format counts as 3 bytes.
		return 3;

	}

	/// <summary>
	/// Goes through CvTypeToTextureFormat, so CV_8UC3 becomes RGB24 and gives 3, while types
	/// outside the three mapped ones give 4.
	/// </summary>
	public static int BytesOf(int cvType)
	{
		TextureFormat format = CvTypeToTextureFormat (cvType);
		return BytesOf (format);
	}


	/// <summary>
	/// Mirrored orientations use the same angle as their plain ones, and no mirroring happens here;
	/// a 180 turn keeps the size, so it rotates straight into a same-size clone, while other
	/// orientations go through the padded square.
	/// </summary>
	public static Mat Rotate(Mat input, ImageOrientation imageOrientation)
	{
		int angle = ImageOrientationToAngle (imageOrientation);
		if (imageOrientation == ImageOrientation.Rotate180 || imageOrientation == ImageOrientation.Rotate180Mirrored) {
			var result = input.clone ();
			Helper.Rotate (input, angle, result);
			return result;
		}


		return Helper.Rotate (input, angle);
	}

	/// <summary>
	/// Pads the input to a square, rotates it about its centre, then cuts the content back out with
	/// width and height swapped, so quarter turns keep every pixel.
	/// </summary>
	public static Mat Rotate(Mat input, int angle)
	{
		var dimension = Mathf.Max (input.rows (), input.cols ());
		Mat squaredMat = new Mat (dimension, dimension, input.type (), new Scalar(0));
		RectOffset cutSizes = new RectOffset();
		// Centres the input along its shorter axis: 100 rows by 60 columns gives a 100 square with
		// the input pasted at x 20, y 0.
		if (input.rows () >= input.cols ()) {
			cutSizes = new RectOffset ((squaredMat.cols () - input.cols ()) / 2, 0, input.cols (), input.rows ());
		} 

		if (input.cols () > input.rows ()) {
			cutSizes = new RectOffset (0, (squaredMat.rows () - input.rows ()) / 2, input.cols (), input.rows ());
		} 

		Helper.MergeOpacMats (cutSizes.left, cutSizes.right, squaredMat, input);

		var resultMat = squaredMat.clone ();
		Helper.Rotate (squaredMat, angle, resultMat);

		// Roles swap for the cut: x comes from right, y from left, width from bottom (rows), and
		// height from top (columns); in the 100×60 example, Rect(0, 20, 100, 60) yields 60 rows by
		// 100 columns.
		var resultMatCutted = resultMat.submat (new Rect (cutSizes.right, cutSizes.left, cutSizes.bottom, cutSizes.top));
		var rotatedMat = resultMatCutted.clone ();
		// The clone is taken before the disposals, so the result does not share memory with the
		// Mats being disposed.
		resultMatCutted.Dispose ();
		resultMat.Dispose ();
		squaredMat.Dispose ();

		return rotatedMat;

	}

	/// <summary>
	/// Rotates about src's centre at scale 1 into a same-size dst with cubic interpolation;
	/// positive angles turn counterclockwise, and corners moving outside the frame are cut off.
	/// </summary>
	public static void Rotate(Mat src, int angle, Mat dst)
	{
		Point center = new Point (src.cols () / 2.0, src.rows () / 2.0);    
		Mat rotationMatix = Imgproc.getRotationMatrix2D (center, angle, 1.0);

		Imgproc.warpAffine (src, dst, rotationMatix, new Size (src.cols (), src.rows ()), Imgproc.INTER_CUBIC);
		rotationMatix.Dispose ();
	}


	public static int ImageOrientationToAngle(ImageOrientation imageOrientation)
	{
		// Rotate90CW maps to 270 because OpenCV's positive angles turn counterclockwise, and 270
		// counterclockwise equals 90 clockwise; mirrored cases share the angle of their plain
		// counterparts.
		switch (imageOrientation) {
		case ImageOrientation.Normal:
			return 0;
		case ImageOrientation.Rotate180:
			return 180;	
		case ImageOrientation.Rotate90CW:
			return 270;	
		case ImageOrientation.Rotate90CCW:
			return 90;	
		case ImageOrientation.NormalMirrored:
			return 0;	
		case ImageOrientation.Rotate180Mirrored:
			return 180;	
		case ImageOrientation.Rotate90CWMirrored:
			return 270;	
		case ImageOrientation.Rotate90CCWMirrored:
			return 90;	
		default:
			return 0;
		}
	}

	public static ImageOrientation AngleToImageOrientation(int angle)
	{
		// Only 0, 90, 180 and 270 are recognised; values such as 45 or -90 give Normal, and a
		// mirrored orientation is never returned.
		if (angle == 0) {
			return ImageOrientation.Normal;
		} else if (angle == 180) {
			return ImageOrientation.Rotate180;
		} else if (angle == 270) {
			return ImageOrientation.Rotate90CW;
		} else if (angle == 90) {
			return ImageOrientation.Rotate90CCW;
		} else {
			return ImageOrientation.Normal;
		}
	}

	public static Size SizeToSizeOrientation(Size originalSize, ImageOrientation imageOrientation)
	{
		// Quarter-turn orientations swap width and height; Normal, Rotate180 and their mirrored
		// forms keep the size.
		switch (imageOrientation) {
		case ImageOrientation.Rotate90CW:
			return new Size (originalSize.height, originalSize.width);	
		case ImageOrientation.Rotate90CCW:
			return new Size (originalSize.height, originalSize.width);	
		case ImageOrientation.Rotate90CWMirrored:
			return new Size (originalSize.height, originalSize.width);	
		case ImageOrientation.Rotate90CCWMirrored:
			return new Size (originalSize.height, originalSize.width);	
		default:
			return new Size (originalSize.width, originalSize.height);
		}
	}

	public static Size SizeToSizeOrientation(Size originalSize, int angle)
	{
		var sizeOrientation = AngleToImageOrientation (angle);
		return SizeToSizeOrientation (originalSize, sizeOrientation);
	}

    public static string getPngsRootPath()
    {
        // The trailing slash lets callers append a file name directly.
        return Application.persistentDataPath + "/";
    }
}
