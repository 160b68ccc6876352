/*
 * Replaces ContentSizeFitter's instant resize with a tween. For each axis that is not
 * Unconstrained, the layout call reads the min or preferred size. If that differs from the last
 * target, sizeDelta is animated towards it over transitionTime with OutQuint easing. Each axis
 * keeps its own target and tween, so width and height animate independently; with transitionTime 0
 * or less, the size is set at once.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIElements.Layout
{
    [ExecuteAlways]
    [RequireComponent(typeof(RectTransform))]
    public class SmoothContentSizeFitter : ContentSizeFitter
    {
        [SerializeField] private float transitionTime = 0.2f;

        [SerializeField] private UnityEvent onComplete;

        private RectTransform rect;
        /// <summary>
        /// Targets start as NaN, which never equals any size, so the first layout call on each axis
        /// always applies.
        /// </summary>
        private readonly float[] currentSizeTarget = { float.NaN, float.NaN };
        private readonly Tween[] sizeTweens = new Tween[2];

        private RectTransform rectTransform
        {
            get
            {
                if (rect == null)
                {
                    rect = GetComponent<RectTransform>();
                }

                return rect;
            }
        }

        public override void SetLayoutHorizontal()
        {
            HandleSelfFittingAlongAxis(0);
        }

        public override void SetLayoutVertical()
        {
            HandleSelfFittingAlongAxis(1);
        }

        private void HandleSelfFittingAlongAxis(int axis)
        {
            FitMode fitting = (axis == 0 ? horizontalFit : verticalFit);
            if (fitting == FitMode.Unconstrained)
            {
                return;
            }

            float size = axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y;
            if (fitting == FitMode.MinSize)
            {
                // rect was filled by the rectTransform getter on the line above, so it is not null
                // here.
                size = LayoutUtility.GetMinSize(rect, axis);
            }
            else
            {
                size = LayoutUtility.GetPreferredSize(rect, axis);
            }

            // Repeated layout calls with an unchanged size leave a running tween alone instead of
            // restarting it.
            if (currentSizeTarget[axis] == size)
                return;

            currentSizeTarget[axis] = size;

            // Kills the running size tween for this axis, and any tween targeting this rect,
            // before starting the new one.
            sizeTweens[axis]?.Kill();
            rectTransform.DOKill();
            if (transitionTime > 0)
            {
                // The getter reads the current size each time it is asked, and the setter resizes
                // with current anchors. SetLink ties the tween to this GameObject, and onComplete
                // fires after each tween that finishes.
                sizeTweens[axis] = DOTween.To(() => axis == 0 ? rectTransform.sizeDelta.x : rectTransform.sizeDelta.y,
                            (size) => { rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size); },
                            size,
                            transitionTime)
                        .OnComplete(() => { onComplete?.Invoke(); })
                        .OnKill(() => { sizeTweens[axis] = null; }) // tweens are recycled, so a killed one is let go
                        .SetEase(Ease.OutQuint)
                        .SetLink(gameObject)
                        .Play();
            }
            else
            {
                rectTransform.SetSizeWithCurrentAnchors((RectTransform.Axis)axis, size);
            }
        }
    }
}
