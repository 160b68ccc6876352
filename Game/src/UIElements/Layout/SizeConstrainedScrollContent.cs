/*
 * Sizes its own RectTransform along one axis to hug the children of another RectTransform. The
 * size is capped either by a fixed maximum or by the parent's size minus padding. Layout input
 * calculation does nothing. When Unity's layout system calls the SetLayout method for the chosen
 * axis, a coroutine waits one frame and measures the children's extent into the lowest/highest
 * fields. It then applies the capped size and mirrors it into an optional LayoutElement. Only the
 * axis picked by verticalInsteadOfHorizontal is managed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UIElements.Layout
{
    public class SizeConstrainedScrollContent : LayoutGroup
    {
        [SerializeField] private bool verticalInsteadOfHorizontal;
        /// <summary>
        /// SetWidth and SetHeight both read this flag to choose the parent-based cap over MaxWidth
        /// or MaxHeight.
        /// </summary>
        [SerializeField] [Tooltip("When enabled, width / height will be stretched to fill parent - padding")] private bool stretchHorizontalWithPadding;
        /// <summary>
        /// Caps used when the stretch flag is off; a hugged extent above the cap is cut down to it.
        /// </summary>
        public float MaxWidth;
        public float MaxHeight;

        [SerializeField] private float stretchPadding;
        public float StretchPadding
        {
            get => stretchPadding;
            set
            {
                // Assigning re-runs the layout calls at once rather than waiting for Unity to mark
                // the layout dirty. Only the SetLayout call for the active axis does work, and it
                // starts a new delayed measurement.
                stretchPadding = value;
                CalculateLayoutInputHorizontal();
                CalculateLayoutInputVertical();
                SetLayoutVertical();
                SetLayoutHorizontal();
            }
        }

        [SerializeField] private RectTransform huggedContent;
        [SerializeField] private ScrollRect scrollRect;

        [SerializeField] [Tooltip("Optional: Assign layout group that will have values synced")]
        private LayoutElement synchronisedLayoutElement;

        /// <summary>
        /// The extent of the measured children in their anchored coordinates. They are reset on
        /// each measurement and only carry data from the measuring step to the sizing step of one
        /// coroutine.
        /// </summary>
        private float lowestX = float.MaxValue;
        private float highestX = -float.MaxValue;

        private float lowestY = float.MaxValue;
        private float highestY = -float.MaxValue;
        private Canvas canvas;

        /// <summary>
        /// Nothing is computed here; all sizing happens in the delayed pass started from
        /// SetLayoutHorizontal or SetLayoutVertical.
        /// </summary>
        public override void CalculateLayoutInputHorizontal()
        {
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutVertical()
        {
            if (verticalInsteadOfHorizontal)
            {
                StartCoroutine(UpdateLate());
            }
        }

        public override void SetLayoutHorizontal()
        {
            if (!verticalInsteadOfHorizontal)
            {
                StartCoroutine(UpdateLate());
            }
        }

        private IEnumerator UpdateLate()
        {
            // Waiting one frame lets the hugged children finish their own layout before their
            // positions and sizes are read. Each layout call starts its own coroutine.
            yield return null;

            if (verticalInsteadOfHorizontal)
            {
                CalculateHuggedContentHeight();
                SetHeight();
            }
            else
            {
                CalculateHuggedContentWidth();
                SetWidth();
            }
        }

        private void CalculateHuggedContentWidth()
        {
            lowestX = float.MaxValue;
            highestX = float.MinValue;

            for (int i = 0; i < huggedContent.childCount; i++)
            {
                // Skips non-RectTransform children, children that opt out of layout, and children
                // stretched across the full width, since their size follows the container rather
                // than defining it.
                if (huggedContent.GetChild(i) is not RectTransform child) continue;

                if (child.ObjectIgnoresLayout()) continue;

                if (child.anchorMin.x == 0 && child.anchorMax.x == 1) continue;

                // The child's span depends on its pivot. Pivot 0 spans from anchoredPosition to
                // anchoredPosition plus width. Pivot 0.5 starts half its sizeDelta left of
                // anchoredPosition and extends by its rect width. Any other pivot spans sizeDelta
                // to the left of anchoredPosition. For example, a pivot-0 child at x 10 with width
                // 100 covers 10..110, and a pivot-1 child at x 200 with sizeDelta 50 covers
                // 150..200. Together they give lowestX 10 and highestX 200, so the size is 190.
                if (child.pivot.x == 0)
                {
                    if (child.anchoredPosition.x < lowestX) lowestX = child.anchoredPosition.x;
                    if (child.anchoredPosition.x + child.rect.width > highestX)
                        highestX = child.anchoredPosition.x + child.rect.width;
                }
                else if (child.pivot.x == 0.5f)
                {
                    float currentX = child.anchoredPosition.x - child.sizeDelta.x / 2f;
                    if (currentX < lowestX) lowestX = currentX;
                    if (currentX + child.rect.width > highestX) highestX = currentX + child.rect.width;
                }
                else
                {
                    if (child.anchoredPosition.x > highestX) highestX = child.anchoredPosition.x;
                    if (child.anchoredPosition.x - child.sizeDelta.x < lowestX)
                        lowestX = child.anchoredPosition.x - child.sizeDelta.x;
                }
            }

            // If nothing was measured, the sentinel bounds would still be in place, so the size is
            // forced to 0.
            if (highestX == float.MinValue || lowestX == float.MaxValue)
            {
                lowestX = highestX = 0; //Set to 0 when all children are anchored on left and right
            }
        }

        private void CalculateHuggedContentHeight()
        {
            lowestY = float.MaxValue;
            highestY = float.MinValue;

            for (int i = 0; i < huggedContent.childCount; i++)
            {
                if (huggedContent.GetChild(i) is not RectTransform child) continue;

                if (child.ObjectIgnoresLayout()) continue;

                // Mirrors the horizontal measurement on y: full-height stretched children are
                // skipped, and the three pivot cases work the same way. For example, a pivot-0
                // child at y -20 with height 60 covers -20..40.
                if (child.anchorMin.y == 0 && child.anchorMax.y == 1) continue;

                if (child.pivot.y == 0)
                {
                    if (child.anchoredPosition.y < lowestY) lowestY = child.anchoredPosition.y;
                    if (child.anchoredPosition.y + child.rect.height > highestY)
                        highestY = child.anchoredPosition.y + child.rect.height;
                }
                else if (child.pivot.y == 0.5f)
                {
                    float currentY = child.anchoredPosition.y - child.sizeDelta.y / 2f;
                    if (currentY < lowestY) lowestY = currentY;
                    if (currentY + child.rect.height > highestY) highestY = currentY + child.rect.height;
                }
                else
                {
                    if (child.anchoredPosition.y > highestY) highestY = child.anchoredPosition.y;
                    if (child.anchoredPosition.y - child.sizeDelta.y < lowestY)
                        lowestY = child.anchoredPosition.y - child.sizeDelta.y;
                }
            }

            if (highestY == float.MinValue || lowestY == float.MaxValue)
            {
                lowestY = highestY = 0; //Set to 0 when all children are anchored on top and bottom
            }
        }

        private void SetWidth()
        {
            // A root transform has no parent RectTransform to size against, so sizing is abandoned
            // with an error.
            if (rectTransform.parent == null)
            {
                Debug.LogError($"Layout element does not work on root element");
                return;
            }

            if (canvas == null)
            {
                canvas = this.GetComponentInParent<Canvas>();
            }

            float width;
            float size = highestX - lowestX;
            RectTransform parent = (RectTransform)rectTransform.parent;
            if (stretchHorizontalWithPadding)
            {
                // The parent-based cap depends on the parent's minimum x anchor. Anchors 0 and 0.5
                // use the parent's rect width, 1 uses Screen.width minus the parent's rect xMax,
                // and any other value gives 0; stretchPadding is then subtracted. With a parent
                // 800 wide and padding 40, content 900 wide is cut to 760, while content 500 wide
                // stays 500.
                float parentSizeWithoutPadding =
                    (parent.anchorMin.x == 0 ? parent.rect.width :
                     parent.anchorMin.x == 0.5f ? parent.rect.width :
                     parent.anchorMin.x == 1 ? Screen.width - parent.rect.xMax : 0) - stretchPadding;

                if (size > parentSizeWithoutPadding)
                {
                    width = parentSizeWithoutPadding;
                }
                else
                {
                    width = size;
                }
            }
            else if (size > MaxWidth)
            {
                // Without stretching, MaxWidth caps the size: with MaxWidth 150, the 190-wide
                // example above becomes 150.
                width = MaxWidth;
            }
            else
            {
                width = size;
            }

            // Sizing with current anchors keeps the anchors and sets the rect's width directly.
            // The optional LayoutElement gets the same value, so an enclosing layout group sees it
            // as the preferred width.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
            if (synchronisedLayoutElement != null) synchronisedLayoutElement.preferredWidth = width;
        }

        private void SetHeight()
        {
            if (rectTransform.parent == null)
            {
                Debug.LogError($"Layout element does not work on root element");
                return;
            }

            if (canvas == null)
            {
                canvas = this.GetComponentInParent<Canvas>();
            }

            float height;
            float size = highestY - lowestY;

            RectTransform parent = (RectTransform)rectTransform.parent;
            if (stretchHorizontalWithPadding)
            {
                // Same parent-based cap as in SetWidth, using the y anchor, rect height and
                // Screen.height instead.
                float parentSizeWithoutPadding =
                    (parent.anchorMin.y == 0 ? parent.rect.height :
                     parent.anchorMin.y == 0.5f ? parent.rect.height :
                     parent.anchorMin.y == 1 ? Screen.height - parent.rect.yMax : 0) - stretchPadding;

                if (size > parentSizeWithoutPadding)
                {
                    height = parentSizeWithoutPadding;
                }
                else
                {
                    height = size;
                }
            }
            else if (size > MaxHeight)
            {
                height = MaxHeight;
            }
            else
            {
                height = size;
            }

            // Height is applied and mirrored into preferredHeight the same way width is.
            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            if (synchronisedLayoutElement != null) synchronisedLayoutElement.preferredHeight = height;
        }
    }
}
