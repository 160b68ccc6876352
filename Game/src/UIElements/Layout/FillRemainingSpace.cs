using UnityEngine;

namespace UIElements.Layout
{
    /// <summary>
    /// Stretches its rect horizontally over the width its parent has left after the other active
    /// siblings, e.g. a 300 wide parent with siblings of 80 and 40 leaves 180. SetDirty asks for a
    /// new fit once the content beside it changed.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public class FillRemainingSpace : MonoBehaviour
    {
        private bool dirty = true;

        public void SetDirty()
        {
            dirty = true;
        }

        private void LateUpdate()
        {
            if (!dirty)
            {
                return;
            }
            dirty = false;

            RectTransform rectTransform = transform as RectTransform;
            RectTransform parent = transform.parent as RectTransform;
            if (rectTransform == null || parent == null)
            {
                return;
            }

            float used = 0f;
            foreach (Transform sibling in parent)
            {
                if (sibling != transform && sibling.gameObject.activeSelf && sibling is RectTransform siblingRect)
                {
                    used += siblingRect.rect.width;
                }
            }

            rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, Mathf.Max(0f, parent.rect.width - used));
        }
    }
}
