/*
 * Resizes its own rect on each axis separately, either to wrap the children of rectToHugChildren
 * (itself by default) or to match its parent. The CalculateLayoutInput passes measure the lowest
 * and highest edges of those children in anchoredPosition space and skip any child stretched along
 * that axis. The SetLayout passes turn those bounds plus padding into sizeDelta and clamp the
 * result to the optional maximum. They mirror the result into a LayoutElement and then run the
 * same axis again on a HugContentLayout on the parent. The bounds are kept in fields between the
 * two passes, so Calculate must run before Set.
 */
using Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.Layout
{
    public class HugContentLayout : LayoutGroup
    {
        /// <summary>
        /// Bounds start at opposite extremes, so the first counted child sets both of them.
        /// </summary>
        float lowestX = float.MaxValue;
        float highestX = float.MinValue;
        
        float lowestY = float.MaxValue;
        float highestY = float.MinValue;

        /// <summary>
        /// Hug flags size the rect to its children; Expand flags, used only when the matching Hug
        /// flag is off, size it to the parent instead.
        /// </summary>
        public bool HugWidth;
        public bool HugHeight;

        public bool ExpandX;
        public bool ExpandY;

        /// <summary>
        /// MaxWidth caps the final width only while LimitWidth is set; MaxHeight and LimitHeight
        /// work the same way.
        /// </summary>
        public bool LimitWidth;
        public float MaxWidth;

        public bool LimitHeight;
        public float MaxHeight;

        [Space]
        [SerializeField] [Tooltip("Optional: Assign layout group that will have values synced")]
        private LayoutElement synchronisedLayoutElement;

        [SerializeField]
        private RectTransform rectToHugChildren;

        protected override void Awake()
        {
            base.Awake();

            // Measuring defaults to this object's own children.
            if (rectToHugChildren == null)
            {
                rectToHugChildren = rectTransform;
            }
        }

        public override void CalculateLayoutInputVertical()
        {
            // With HugHeight off, the Y bounds keep their previous values.
            if (!HugHeight) return;

            lowestY = float.MaxValue;
            highestY = float.MinValue;

            for (int i = 0; i < rectToHugChildren.childCount; i++)
            {
                RectTransform child = rectToHugChildren.GetChild(i) as RectTransform;

                if (child.ObjectIgnoresLayout()) // IgnoreRect
                {
                    continue;
                }

                // Children stretched from bottom to top take their height from this rect, so they
                // are left out of the bounds.
                if (child.anchorMin.y == 0f && child.anchorMax.y == 1f)
                {
                    continue;
                }

                // Handles a bottom and a centred pivot explicitly. Every other pivot is treated as a
                // top pivot, extending downward from anchoredPosition.
                if (child.pivot.y == 0f)
                {
                    // Bottom pivot: the child spans from anchoredPosition.y up to that value plus
                    // sizeDelta.y.
                    if (child.anchoredPosition.y < lowestY)
                    {
                        lowestY = child.anchoredPosition.y;
                    }
                    if (child.anchoredPosition.y + child.sizeDelta.y > highestY)
                    {
                        highestY = child.anchoredPosition.y + child.sizeDelta.y;
                    }
                }
                else if (child.pivot.y == 0.5f)
                {
                    // A centred pivot is shifted by half its height to find the top edge.
                    var referenceY = child.anchoredPosition.y + child.rect.height / 2f;
                    if (referenceY > highestY)
                    {
                        highestY = referenceY;
                    }
                    if (referenceY - child.rect.height < lowestY)
                    {
                        lowestY = referenceY - child.rect.height;
                    }
                }
                else
                {
                    // For example, a child with a top pivot at y -20 and height 30 spans from -50
                    // to -20.
                    if (child.anchoredPosition.y > highestY)
                    {
                        highestY = child.anchoredPosition.y;
                    }
                    if (child.anchoredPosition.y - child.rect.height < lowestY)
                    {
                        lowestY = child.anchoredPosition.y - child.rect.height;
                    }
                }
            }
            
            // When no child is counted, both bounds collapse to 0, so hugging yields the padding
            // alone.
            if (highestY == float.MinValue || lowestY == float.MaxValue)
                lowestY = highestY = 0;

            // SetDirty marks the layout for rebuild so that the Set pass applies the new bounds.
            SetDirty();
        }

        public override void CalculateLayoutInputHorizontal()
        {
            if (!HugWidth) return;

            lowestX = float.MaxValue;
            highestX = float.MinValue;

            for (int i = 0; i < rectToHugChildren.childCount; i++)
            {
                RectTransform child = rectToHugChildren.GetChild(i) as RectTransform;

                if (child.ObjectIgnoresLayout()) // IgnoreRect
                {
                    continue;
                }

                // Children stretched from left to right are skipped for the same reason as on the
                // Y axis.
                if (child.anchorMin.x == 0f && child.anchorMax.x == 1f)
                {
                    continue;
                }

                // Left pivot: a child at x 20 with width 100 covers 20 to 120.
                if (child.pivot.x == 0f)
                {
                    if (child.anchoredPosition.x < lowestX)
                    {
                        lowestX = child.anchoredPosition.x;
                    }
                    if (child.anchoredPosition.x + child.rect.width > highestX)
                    {
                        highestX = child.anchoredPosition.x + child.rect.width;
                    }
                }
                else if (child.pivot.x == 0.5f)
                {
                    // Centre pivot: a child at x 50 with sizeDelta 100 covers 0 to 100.
                    var referenceX = child.anchoredPosition.x - child.sizeDelta.x / 2f;
                    if (referenceX < lowestX)
                    {
                        lowestX = referenceX;
                    }
                    if (referenceX + child.rect.width > highestX)
                    {
                        highestX = referenceX + child.rect.width;
                    }
                }
                else
                {
                    // Any other pivot counts as a right pivot: a child at x 100 with width 40
                    // covers 60 to 100.
                    if (child.anchoredPosition.x > highestX)
                    {
                        highestX = child.anchoredPosition.x;
                    }
                    if (child.anchoredPosition.x - child.sizeDelta.x < lowestX)
                    {
                        lowestX = child.anchoredPosition.x - child.sizeDelta.x;
                    }
                }
            }
            if (highestX == float.MinValue || lowestX == float.MaxValue)
                lowestX = highestX = 0;

            SetDirty();
        }

        public override void SetLayoutHorizontal()
        {
            // This check is needed because LayoutChangeNotifier and child huggers call this method
            // directly, not only the layout system.
            if (!enabled)
            {
                return;
            }

            if (!HugWidth && !ExpandX)
            {
                return;
            }

            // Stretched anchors are collapsed to the horizontal centre with a centred pivot, so
            // that the sizeDelta.x written below equals the width.
            if (rectTransform.anchorMin.x != rectTransform.anchorMax.x)
            {
                rectTransform.pivot = new Vector2(0.5f, rectTransform.pivot.y);
                rectTransform.anchorMin = new Vector2(0.5f, rectTransform.anchorMin.y);
                rectTransform.anchorMax = new Vector2(0.5f, rectTransform.anchorMax.y);
            }

            // This is the parent of rectToHugChildren, which by default is this object's parent;
            // without a parent nothing is resized.
            RectTransform parent = rectToHugChildren.transform.parent as RectTransform;
            if (parent == null)
            {
                return;
            }
            
            var totalWidth = rectTransform.rect.width;
            var childSize = highestX - lowestX;
            
            if (HugWidth)
            {
                // For example, children spanning 20 to 120 with padding 10 and 10 give a width of
                // 120.
                totalWidth = childSize;
                totalWidth += padding.left + padding.right;
            }
            else if (ExpandX)
            {
                // Expanding takes the parent's width and adds the padding on top of it.
                totalWidth = parent.rect.width;
                totalWidth += padding.left + padding.right;
            }

            // For example, a hugged width of 400 with MaxWidth 300 becomes 300.
            if (LimitWidth && totalWidth > MaxWidth)
                totalWidth = MaxWidth;
            
            rectTransform.sizeDelta = new Vector2(totalWidth, rectTransform.sizeDelta.y);
            
            if (synchronisedLayoutElement != null)
                synchronisedLayoutElement.preferredWidth = totalWidth;

            // When rectToHugChildren is a child of this object, its parent is this rect, and this
            // check keeps the method from calling itself again.
            if (!parent.Equals(rectTransform))
            {
                // A HugContentLayout on the parent re-measures and resizes, and its own
                // SetLayoutHorizontal carries the change further up through any more
                // HugContentLayouts.
                var parentHugLayout = parent.GetComponent<HugContentLayout>();

                if (parentHugLayout != null)
                {
                    parentHugLayout.CalculateLayoutInputHorizontal(); 
                    parentHugLayout.SetLayoutHorizontal();
                }
            }
        }

        public override void SetLayoutVertical()
        {
            if (!enabled)
            {
                return;
            }

            if (!HugHeight && !ExpandY)
            {
                return;
            }

            // Stretched vertical anchors are collapsed to the vertical centre with a centred
            // pivot, so that sizeDelta.y equals the height written below.
            if (rectTransform.anchorMin.y != rectTransform.anchorMax.y)
            {
                rectTransform.pivot = new Vector2(rectTransform.pivot.x, 0.5f);
                rectTransform.anchorMin = new Vector2(rectTransform.anchorMin.x, 0.5f);
                rectTransform.anchorMax = new Vector2(rectTransform.anchorMax.x, 0.5f);
            }
            
            RectTransform parent = rectToHugChildren.transform.parent as RectTransform;
            if (parent == null)
            {
                return;
            }
            
            var totalHeight = rectTransform.rect.height;
            var childSize = -highestY + -lowestY;
            
            if (HugHeight)
            {
                totalHeight = childSize;
                totalHeight += padding.top + padding.bottom;
            }
            else if (ExpandY)
            {
                totalHeight = parent.rect.height;
                totalHeight += padding.top + padding.bottom;
            }

            if (LimitHeight && totalHeight > MaxHeight)
                totalHeight = MaxHeight;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, totalHeight);

            if (synchronisedLayoutElement != null)
                synchronisedLayoutElement.preferredHeight = totalHeight;

            if (!parent.Equals(rectTransform))
            {
                var parentHugLayout = parent.GetComponent<HugContentLayout>();

                if (parentHugLayout != null)
                {
                    // Vertical changes reach parent huggers the same way as horizontal ones.
                    parentHugLayout.CalculateLayoutInputVertical();
                    parentHugLayout.SetLayoutVertical();
                }
            }
        }
    }
}
