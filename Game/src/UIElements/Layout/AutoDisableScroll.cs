/*
 * Turns a ScrollRect's scrolling on or off every frame, depending on whether its content is larger
 * than the scroll rect itself. Awake records which axes were enabled at startup; only those axes
 * are managed, and switching one back on restores that recorded flag. When an axis is switched
 * off, its scrollbar object is deactivated and, if requested, the view is sent to a configured end
 * through the ScrollTo extension calls.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.Layout
{
    [RequireComponent(typeof(ScrollRect))]
    public class AutoDisableScroll : MonoBehaviour
    {
        /// <summary>
        /// This is the reference that is measured and toggled; RequireComponent only makes sure a
        /// ScrollRect exists on this object.
        /// </summary>
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private bool resetScrollPositionOnDisable = false;

        /// <summary>
        /// On x, Up selects ScrollToRight and Down selects ScrollToLeft; on y, Up selects
        /// ScrollToTop and Down selects ScrollToBottom. The x field defaults to Up because Up is
        /// value 0.
        /// </summary>
        [SerializeField] private ScrollDirection autoScrollDirectionX;
        [SerializeField] private ScrollDirection autoScrollDirectionY = ScrollDirection.Down;

        /// <summary>
        /// Snapshots taken in Awake; an axis that was disabled at startup is never turned on by
        /// this component.
        /// </summary>
        private bool isVerticallyScrolling;
        private bool isHorizontallyScrolling;
        enum ScrollDirection
        {
            Up = 0,
            Down
        }

        /// <summary>
        /// Measures the ScrollRect's own transform, not a viewport child.
        /// </summary>
        private RectTransform scrollRectTransform => (RectTransform)scrollRect.transform;

        void Awake()
        {
            isVerticallyScrolling = scrollRect.vertical;
            isHorizontallyScrolling = scrollRect.horizontal;
        }

        void Update()
        {
            // Polled every frame, since nothing here is notified when the content size changes.
            CheckAndToggleScrolling();
        }

        private void CheckAndToggleScrolling()
        {
            float scrollRectWidth;
            // Starting from the current flags makes an unmanaged axis compare equal below, so it
            // is left alone.
            bool shouldScrollX = scrollRect.horizontal;
            float scrollRectHeight;
            bool shouldScrollY = scrollRect.vertical;
            if (isHorizontallyScrolling)
            {
                // With stretched anchors, sizeDelta is only an offset from the parent's size, so
                // rect gives the real width; with other anchors sizeDelta is the width.
                if (scrollRectTransform.anchorMin.x == 0 && scrollRectTransform.anchorMax.x == 1)
                {
                    scrollRectWidth = scrollRectTransform.rect.width;
                }
                else
                {
                    scrollRectWidth = scrollRectTransform.sizeDelta.x;
                }

                if (scrollRect.content.anchorMin.x == 0 && scrollRect.content.anchorMax.x == 1)
                {
                    // The comparison is strict: content exactly as wide as the scroll rect
                    // switches horizontal scrolling off.
                    shouldScrollX = scrollRect.content.rect.width > scrollRectWidth;
                }
                else
                {
                    shouldScrollX = scrollRect.content.sizeDelta.x > scrollRectWidth;
                }
            }

            if (isVerticallyScrolling)
            {
                if (scrollRectTransform.anchorMin.y == 0 && scrollRectTransform.anchorMax.y == 1)
                {
                    scrollRectHeight = scrollRectTransform.rect.height;
                }
                else
                {
                    scrollRectHeight = scrollRectTransform.sizeDelta.y;
                }

                if (scrollRect.content.anchorMin.y == 0 && scrollRect.content.anchorMax.y == 1)
                {
                    // For example, content 800 tall in a 600-tall scroll rect turns vertical
                    // scrolling on, while content 500 tall turns it off.
                    shouldScrollY = scrollRect.content.rect.height > scrollRectHeight;
                }
                else
                {
                    shouldScrollY = scrollRect.content.sizeDelta.y > scrollRectHeight;
                }
            }

            // Acts only when the wanted state differs from the current one, so the scrollbar and
            // the position are touched once per change rather than every frame.
            if (isHorizontallyScrolling && shouldScrollX != scrollRect.horizontal)
            {
                if (shouldScrollX)
                {
                    // isHorizontallyScrolling is true here, because the enclosing check requires
                    // it.
                    scrollRect.horizontal = isHorizontallyScrolling;
                }
                else
                {
                    scrollRect.horizontal = false;
                    scrollRect.horizontalScrollbar?.gameObject.SetActive(false);
                    // The reset happens only when scrolling switches off, so content that now fits
                    // snaps to the chosen end instead of keeping an old offset.
                    if (resetScrollPositionOnDisable)
                    {
                        switch (autoScrollDirectionX)
                        {
                            case ScrollDirection.Up:
                                scrollRect.ScrollToRight();
                                break;
                            case ScrollDirection.Down:
                                scrollRect.ScrollToLeft();
                                break;
                        }
                    }
                }
            }

            if (isVerticallyScrolling && shouldScrollY != scrollRect.vertical)
            {
                if (shouldScrollY)
                {
                    // isVerticallyScrolling is true here, because the enclosing check requires it.
                    scrollRect.vertical = isVerticallyScrolling;
                }
                else
                {
                    scrollRect.vertical = false;
                    scrollRect.verticalScrollbar?.gameObject.SetActive(false);
                    if (resetScrollPositionOnDisable)
                    {
                        switch (autoScrollDirectionY)
                        {
                            case ScrollDirection.Up:
                                scrollRect.ScrollToTop();
                                break;
                            case ScrollDirection.Down:
                                scrollRect.ScrollToBottom();
                                break;
                        }
                    }
                }
            }
        }
    }
}
