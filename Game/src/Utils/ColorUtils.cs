/*
 * Color helpers: one shifts a color in HSV space and the other scales 0–255 channel values into
 * 0–1.
 */
using UnityEngine;

namespace Utils
{
    public static class ColorUtils
    {
        public static Color AddHSV(Color defaultColor, float addH, float addS, float addV)
        {
            Color.RGBToHSV(defaultColor, out var h, out var s, out var v);
            return Color.HSVToRGB(h + addH, s + addS, v + addV);
        }

        public static Vector4 HexColor(float r, float g, float b, float a)
        {
            // Example: (255, 128, 0, 255) becomes (1, about 0.502, 0, 1).
            return new Vector4(r/255, g/255, b/255, a/255);
        }
    }
}
