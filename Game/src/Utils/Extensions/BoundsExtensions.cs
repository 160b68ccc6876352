using UnityEngine;

namespace Utils.Extensions
{
    public static class BoundsExtensions
    {
        /// <summary>
        /// Widens the bounds to the left so that, once fitted to the screen width, the original
        /// bounds fill the screen minus screenSize pixels on the left. For example, a width of 300
        /// on a 1600 px screen with 400 px gives 300 * 400 / 1200 = 100 more on the left.
        /// </summary>
        public static Bounds GrowLeftScreenSize(this Bounds bounds, float screenSize)
        {
            float remaining = Mathf.Max(1f, Screen.width - screenSize);
            Vector3 min = bounds.min;
            min.x -= bounds.size.x * screenSize / remaining;
            bounds.SetMinMax(min, bounds.max);
            return bounds;
        }
    }
}
