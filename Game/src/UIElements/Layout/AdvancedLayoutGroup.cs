/*
 * Lays out children along x or y like Unity's horizontal or vertical layout group, with an
 * inspector enum choosing the style and each axis able to opt out of position control. Unity calls
 * the CalculateLayoutInput methods, which pass CalcAlongAxis the axis index (0 for x, 1 for y) and
 * whether the group is vertical, and then calls the SetLayout methods. On an axis that is not
 * controlled, the group can still give every child the padded inner size along that axis,
 * optionally capped by a LimitSizeLayout. OnSetLayout is raised only after a controlled pass.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIElements.Layout
{
    [ExecuteInEditMode]
    public class AdvancedLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        /// <summary>
        /// The style only chooses the isVertical flag passed to the base helpers; both styles share
        /// the same padding, spacing and alignment settings.
        /// </summary>
        public enum LayoutGroupStyle { Horizontal, Vertical }
        [Space]
        [Tooltip("Layout style\r\nHorizontal - Default horizontal layout group\r\nVertical - Default vertical layout group")]
        [SerializeField] LayoutGroupStyle layoutStyle;

        /// <summary>
        /// When false, the matching SetLayout pass leaves child positions alone and at most resizes
        /// children, and only when force-expand is set for that axis.
        /// </summary>
        [SerializeField] private bool controlChildYPositions = false;
        [SerializeField] private bool controlChildXPositions = false;
        
        /// <summary>
        /// Raised once per controlled axis after its SetLayout pass; the uncontrolled path returns
        /// before reaching it.
        /// </summary>
        public UnityEvent OnSetLayout;

        [SerializeField, Tooltip("Optional: reference to limit size")]
        private LimitSizeLayout limitSizeLayoutComponent;

        public override void CalculateLayoutInputHorizontal()
        {
            // The base call fills rectChildren, which both SetLayout methods read;
            // CalculateLayoutInputVertical does not gather the list again and depends on this pass
            // having run first.
            base.CalculateLayoutInputHorizontal();
            switch (layoutStyle)
            {
                // Axis 0 computes this group's min, preferred and flexible width from its
                // children; with isVertical true the widths are combined as the largest child
                // rather than summed.
                case LayoutGroupStyle.Horizontal: CalcAlongAxis(0, false); break;
                case LayoutGroupStyle.Vertical: CalcAlongAxis(0, true); break;
            }
        }

        public override void CalculateLayoutInputVertical()
        {
            switch (layoutStyle)
            {
                case LayoutGroupStyle.Horizontal: CalcAlongAxis(1, false); break;
                case LayoutGroupStyle.Vertical: CalcAlongAxis(1, true); break;
            }
        }

        public override void SetLayoutHorizontal()
        {
            // do not control child widths if controlChildXPositions = false
            if (!controlChildXPositions)
            {
                // Force-expand without position control gives every child the inner width and
                // leaves its x position and its height untouched.
                if (childForceExpandWidth)
                {
                    int startIndex = m_ReverseArrangement ? rectChildren.Count - 1 : 0;
                    int endIndex = m_ReverseArrangement ? 0 : rectChildren.Count;
                    int increment = m_ReverseArrangement ? -1 : 1;

                    // Inner width excludes left and right padding: a 500-wide group with 20
                    // padding on each side gives 460, and an enabled limit with LimitWidth and
                    // MaxWidth 400 lowers that to 400; a width under the limit is never raised.
                    float totalWidth = rectTransform.rect.size.x - padding.horizontal;
                    if (limitSizeLayoutComponent != null && limitSizeLayoutComponent.enabled && limitSizeLayoutComponent.LimitWidth && totalWidth > limitSizeLayoutComponent.MaxWidth)
                    {
                        totalWidth = limitSizeLayoutComponent.MaxWidth;
                    }

                    for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                    {
                        RectTransform child = rectChildren[i];
                        // Only sizeDelta.x changes; for a child with stretched anchors sizeDelta
                        // is an offset from the anchor span, not its absolute width.
                        child.sizeDelta = new Vector2(totalWidth, child.sizeDelta.y);
                    }
                }
                // Returning here skips OnSetLayout, so listeners are not told about passes that
                // only resized children.
                return;
            }

            switch (layoutStyle)
            {
                // The base positions and sizes children on x and also applies childControlWidth
                // and childForceExpandWidth.
                case LayoutGroupStyle.Horizontal: SetChildrenAlongAxis(0, false); break;
                case LayoutGroupStyle.Vertical: SetChildrenAlongAxis(0, true); break;
            }

            OnSetLayout.Invoke();
        }

        public override void SetLayoutVertical()
        {
            // do not control child heights if controlChildYPositions = false
            if (!controlChildYPositions)
            {
                if(childForceExpandHeight)
                {
                    int startIndex = m_ReverseArrangement ? rectChildren.Count - 1 : 0;
                    int endIndex = m_ReverseArrangement ? 0 : rectChildren.Count;
                    int increment = m_ReverseArrangement ? -1 : 1;

                    // Same rule as the width pass: the height minus top and bottom padding,
                    // lowered to MaxHeight when the limit is enabled with LimitHeight and the
                    // height exceeds it.
                    float totalHeight = rectTransform.rect.size.y - padding.vertical;
                    if (limitSizeLayoutComponent != null && limitSizeLayoutComponent.enabled && limitSizeLayoutComponent.LimitHeight && totalHeight > limitSizeLayoutComponent.MaxHeight)
                    {
                        totalHeight = limitSizeLayoutComponent.MaxHeight;
                    }

                    for (int i = startIndex; m_ReverseArrangement ? i >= endIndex : i < endIndex; i += increment)
                    {
                        RectTransform child = rectChildren[i];
                        // Only the height changes, so the width set during the horizontal pass is
                        // kept.
                        child.sizeDelta = new Vector2(child.sizeDelta.x, totalHeight);
                    }
                }
                return;
            }
            switch (layoutStyle)
            {
                case LayoutGroupStyle.Horizontal: SetChildrenAlongAxis(1, false); break;
                case LayoutGroupStyle.Vertical: SetChildrenAlongAxis(1, true); break;
            }

            OnSetLayout.Invoke();
        }
    }
}
