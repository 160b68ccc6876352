/*
 * Loads image files into textures, resamples a texture by a scale factor using bilinear sampling,
 * and writes a texture to disk as PNG asynchronously.
 */
using System.IO;
using System.Threading.Tasks;
using DG.Tweening;
using UnityEngine;

namespace Utils
{
    public class ImageUtils
    {
        public static Texture2D LoadTexture(string filePath)
        {
            // A missing file returns null instead of throwing.
            if (!File.Exists(filePath))
            {
                return null;
            }

            byte[] imgData = File.ReadAllBytes(filePath);
            Texture2D texture = new Texture2D(2, 2); // Create a tiny dummy texture, will later be replaced by one with the file's native size
            texture.LoadImage(imgData);
            return texture;
        }

        public static Texture2D ScaleTexture(Texture2D input, double scale)
        {
            // Casting truncates: width 100 at scale 0.333 gives 33.
            var w = (int) (input.width * scale);
            var h = (int) (input.height * scale);
            
            Texture2D result = new Texture2D(w, h, input.format, true);  // true, means use mipmaps
            Color[] rpixels = result.GetPixels(0);
            // This simplifies to 1/w, so u runs through 0, 1/w, … (w-1)/w; for example, w = 4
            // gives 0, 0.25, 0.5 and 0.75.
            float incX = ((1.0f / input.width) * ((float) input.width / w));
            float incY = ((1.0f / input.height) * ((float) input.height / h));
            for (var px = 0; px < rpixels.Length; px++)
            {
                // px walks mip 0 row by row, with column px % w and row floor(px / w), and the
                // input texture must be readable for GetPixelBilinear.
                rpixels[px] = input.GetPixelBilinear(incX * ((float) px % w), incY * Mathf.Floor(px * 1.0f / w));
            }
            result.SetPixels(rpixels, 0);
            result.Apply();
            return result;
        }

        public static async Task WriteToPng(Texture2D input, string filePath)
        {
            // EncodeToPNG runs on the calling thread, and only the file write is awaited.
            var rawImgData = input.EncodeToPNG();
            await File.WriteAllBytesAsync(filePath, rawImgData);
        }
    }
}
