using UnityEngine;

namespace UIElements.Layout
{
    /// <summary>
    /// Caps the size of its rect: a width or height beyond the limit is cut back to it. Layout
    /// groups that reference it read the same limits for their children.
    /// </summary>
    [ExecuteInEditMode]
    [RequireComponent(typeof(RectTransform))]
    public class LimitSizeLayout : MonoBehaviour
    {
        public bool LimitWidth;
        public float MaxWidth;
        public bool LimitHeight;
        public float MaxHeight;

        private void LateUpdate()
        {
            RectTransform rectTransform = transform as RectTransform;
            if (rectTransform == null)
            {
                return;
            }

            Vector2 size = rectTransform.sizeDelta;
            if (LimitWidth && size.x > MaxWidth)
            {
                size.x = MaxWidth;
            }

            if (LimitHeight && size.y > MaxHeight)
            {
                size.y = MaxHeight;
            }

            rectTransform.sizeDelta = size;
        }
    }
}
