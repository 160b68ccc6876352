/*
 * Passes changes in this rect's size or in its child list on to the listed layout groups by
 * running their Calculate and Set passes directly, for height, width or both as flagged. Its own
 * four layout passes do nothing; the work happens in LayoutGroup's OnRectTransformDimensionsChange
 * and OnTransformChildrenChanged callbacks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.Layout
{
    public class LayoutChangeNotifier : LayoutGroup
    {
        public List<LayoutGroup> NotifiedElementsOfChange = new List<LayoutGroup>(); //layout elements that need to be expanded etc.

        public bool NotifyOnDimensionChange;
        public bool NotifyOnChildrenChanged;

        public bool NotifyForHeight;
        public bool NotifyForWidth;

        public override void CalculateLayoutInputHorizontal()
        {
        }

        public override void CalculateLayoutInputVertical()
        {
        }

        public override void SetLayoutHorizontal()
        {
        }

        public override void SetLayoutVertical()
        {
        }

        protected override void OnRectTransformDimensionsChange()
        {
            if (!enabled) return;
            if (!NotifyOnDimensionChange) return;

            NotifyElements();
        }

        private void NotifyElements()
        {
            if (NotifiedElementsOfChange.Count == 0) return;

            NotifiedElementsOfChange.ForEach(notifiedElement =>
            {
                // Null entries and groups on this same GameObject are skipped, so a change never
                // refreshes a layout that sits on the object raising it.
                if (notifiedElement != null && notifiedElement.gameObject != gameObject)
                {
                    // Height is refreshed before width, and each axis runs its Calculate pass
                    // before its Set pass.
                    if (NotifyForHeight)
                    {
                        notifiedElement.CalculateLayoutInputVertical();
                        notifiedElement.SetLayoutVertical();
                    }
                    if (NotifyForWidth)
                    {
                        notifiedElement.CalculateLayoutInputHorizontal();
                        notifiedElement.SetLayoutHorizontal();
                    }
                }
            });
        }

        protected override void OnTransformChildrenChanged()
        {
            if (!enabled) return;
            if (!NotifyOnChildrenChanged) return;

            NotifyElements();
        }
    }
}
