/*
 * Keeps a list of item panels under ItemList in step with the collection returned by GetItems.
 * Existing child panels are reused, surplus ones are hidden, and missing ones are created from a
 * prefab. A refresh runs either in one synchronous pass (from OnUiUpdate on the panel's frame
 * slot, from OnShow for non-lazy lists, and from OnHide when clearing) or as a coroutine that
 * pauses while IsEnoughForFrame holds. The refreshingItems, spreadRefreshToFrames and
 * updateCoroutine fields coordinate the two paths. With ManualLayout, the vertical layout group is
 * disabled and each item is placed from the first created item's size plus spacing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Controller;
using Game.Hud.LeftPanel;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    using Time = UnityEngine.Time;

    public abstract class
        AbstractListPanel<TItem, TItemPanel> : AbstractUiView
        where TItemPanel : AbstractListPanelItem<TItem>
    {
        public Transform ItemList;
        public Transform ZeroContent;
        public Transform LoadingContent;
        public UnityEngine.Events.UnityEvent AfterItemsUpdated;
        /// <summary>
        /// Last list shown; RefreshItems compares it by SequenceEqual to skip unchanged refreshes,
        /// and null forces a rebuild.
        /// </summary>
        protected IEnumerable<TItem> Items;
        protected bool LazyInitiated;
        protected bool ClearOnDisable;
        /// <summary>
        /// Parity passed to SetItem; it flips for every managed slot, hidden surplus slots
        /// included, so alternation follows child order.
        /// </summary>
        private bool evenItem;
        /// <summary>
        /// Stays zero until NewItem creates a panel; only then does manual positioning use a real
        /// item height.
        /// </summary>
        private Vector2 itemSize = Vector2.zero;
        private ScrollRect scrollRect;
        private VerticalLayoutGroup verticalLayoutGroup;
        private LayoutElement layoutElement;
        private float itemSpacing;
        private float manualItemXPosition;
        private bool verticalScrollBarActive;
        private bool horizontalScrollBarActive;
        /// <summary>
        /// Slot from Start; OnUiUpdate refreshes only on frames where frameCount % 20 equals it,
        /// and a negative value disables throttling.
        /// </summary>
        private int updateFrame;
        /// <summary>
        /// True only for a coroutine refresh; it enables pausing through IsEnoughForFrame and lets
        /// RefreshItems pass its reentry guard.
        /// </summary>
        private bool spreadRefreshToFrames;
        private Coroutine updateCoroutine;
        /// <summary>
        /// Set while RefreshItems runs; a synchronous refresh that finds it set returns without
        /// doing anything.
        /// </summary>
        private bool refreshingItems;
        /// <summary>
        /// When false, OnUiUpdate never refreshes, so only show, hide and explicit calls do.
        /// </summary>
        protected bool AutomaticUpdate = true;

        protected override void Awake()
        {
            base.Awake();
            scrollRect = GetComponentInChildren<ScrollRect>();
            if (ManualLayout)
            {
                if (ItemList.GetComponent<HorizontalLayoutGroup>() != null)
                {
                    throw new NotImplementedException("No support for manual layout and horizontal layout group");
                }

                verticalLayoutGroup = ItemList.GetComponent<VerticalLayoutGroup>();
                if (verticalLayoutGroup != null)
                {
                    // The group would otherwise override the positions PositionItem writes; zero
                    // offsets make ItemList match its anchors.
                    verticalLayoutGroup.enabled = false;
                    ((RectTransform)ItemList).offsetMax = Vector2.zero;
                    ((RectTransform)ItemList).offsetMin = Vector2.zero;
                    itemSpacing = verticalLayoutGroup.spacing;
                }
                else
                {
                    // Fallback gap between items when no vertical layout group exists.
                    itemSpacing = 2;
                }

                layoutElement = ItemList.GetComponent<LayoutElement>();

                if (layoutElement == null)
                {
                    // RefreshItems writes preferredHeight here so that the surrounding layout sees
                    // the list's full height.
                    layoutElement = ItemList.gameObject.AddComponent<LayoutElement>();
                }

                // Left padding becomes the x offset in PositionItem, which also shrinks each
                // item's width by the same amount.
                manualItemXPosition = verticalLayoutGroup != null ? verticalLayoutGroup.padding.left : 0;
            }

            // Unsubscribed in OnDestroy; Clear destroys the managed panels when the board is
            // cleared.
            Deps.EventManager.BoardCleared += Clear;
        }

        private void OnDestroy()
        {
            Deps.EventManager.BoardCleared -= Clear;
        }

        /// <summary>
        ///     For performance reasons we don't want to update every panel on every frame
        /// </summary>
        private void Start()
        {
            // independing on visibility
            if (updateFrame >= 0)
            {
                // Each panel takes the next slot; for example, the third panel started gets 2 and
                // refreshes on frames 2, 22, 42 and so on.
                updateFrame = AbstractListHelper.NextUpdateFrame;
            }
        }


        protected override void OnShow()
        {
            // Non-lazy lists refresh synchronously and forced on every show; lazy lists go through
            // the coroutine, which shows LoadingContent.
            if (!LazyInitiated)
            {
                if (LoadingContent != null)
                {
                    LoadingContent.gameObject.SetActiveWithCheck(false);
                }

                RefreshInOneFrame(true);
            }
            else
            {
                RefreshInMultipleFrames();
            }
        }

        protected override void OnHide()
        {
            // Without resetting refreshingItems here, an abandoned coroutine would leave the guard
            // set and block every later synchronous refresh.
            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
                updateCoroutine = null;
                refreshingItems = false;
            }

            if (ClearOnDisable)
            {
                // Hides all managed panels and shows ZeroContent; Items becomes the empty list, so
                // the next refresh sees a change.
                RefreshInOneFrame(new List<TItem>(), true);
            }
        }

        protected virtual bool ManualLayout => true;

        /// <summary>
        /// False outside a coroutine refresh, so the WaitUntil steps in RefreshItems only pause on
        /// the spread path.
        /// </summary>
        public override bool IsEnoughForFrame => spreadRefreshToFrames && base.IsEnoughForFrame;

        protected abstract IList<TItem> GetItems();


        protected override void OnUiUpdate()
        {
            // Some lists don't need to updated during each frame because they don't change that often
            if (updateFrame >= 0 && Time.frameCount % AbstractListHelper.MaxFrameCounter != updateFrame)
            {
                return;
            }

            var scrollbarVisibilityChanged = false;
            if (scrollRect != null)
            {
                // A missing horizontal scrollbar counts as inactive.
                if (scrollRect.verticalScrollbarVisibility != ScrollRect.ScrollbarVisibility.Permanent &&
                    scrollRect.verticalScrollbar.isActiveAndEnabled != verticalScrollBarActive)
                {
                    scrollbarVisibilityChanged = true;
                    verticalScrollBarActive = scrollRect.verticalScrollbar.isActiveAndEnabled;
                }

                if (scrollRect.horizontalScrollbarVisibility != ScrollRect.ScrollbarVisibility.Permanent &&
                    (scrollRect.horizontalScrollbar?.isActiveAndEnabled ?? false) != horizontalScrollBarActive)
                {
                    scrollbarVisibilityChanged = true;
                    horizontalScrollBarActive = scrollRect.horizontalScrollbar?.isActiveAndEnabled ?? false;
                }
            }

            // only if scroll bar appears/disappears, look test page with many items to see that this is needed to get the correct width for the items
            if (scrollbarVisibilityChanged && verticalLayoutGroup != null && !ManualLayout)
            {
                // try some very stupid hack - but it works (at least now)
                verticalLayoutGroup.CalculateLayoutInputHorizontal();
                verticalLayoutGroup.CalculateLayoutInputVertical();
                verticalLayoutGroup.SetLayoutHorizontal();
                verticalLayoutGroup.SetLayoutVertical();
            }

            // This refresh is not forced, so an unchanged list only stores Items again and raises
            // ItemsUpdated.
            if (AutomaticUpdate && ItemsLoaded())
            {
                RefreshInOneFrame();
            }
        }

        private void RefreshInOneFrame(bool force = false)
        {
            var items = GetItems();
            RefreshInOneFrame(items, force);
        }

        /// <summary>
        /// Drains the iterator in a loop, discarding the yielded WaitUntil objects, so every item
        /// is processed in this call.
        /// </summary>
        private void RefreshInOneFrame(IList<TItem> items, bool force)
        {
            // Clearing this also stops a running coroutine refresh from pausing again, and makes
            // this pass yield break if that coroutine holds refreshingItems.
            spreadRefreshToFrames = false;

            var enumerator = RefreshItems(items, force);
            while (enumerator.MoveNext())
            {
            }
        }


        /// <summary>
        /// Restarts any running coroutine refresh; LoadingContent is shown only for lazy lists and
        /// hidden again when the coroutine ends.
        /// </summary>
        public void RefreshInMultipleFrames(bool force = false)
        {
            if (!ItemList.gameObject
                    .activeInHierarchy) // the gameObject is allowed to be inactive only for LazyInitiated list and only for their first update
            {
                return;
            }

            if (LoadingContent != null)
            {
                LoadingContent.gameObject.SetActive(LazyInitiated);
            }

            if (updateCoroutine != null)
            {
                StopCoroutine(updateCoroutine);
            }

            updateCoroutine = StartCoroutine(RefreshAsync(force));
        }


        protected virtual IEnumerator RefreshAsync(bool force)
        {
            // Waits one frame first, then for ItemsLoaded, bounded by a 30 second timeout.
            yield return null;
            yield return new Utils.WaitUntilWithTimeout(ItemsLoaded, 30f, false);
            var items = GetItems();
            spreadRefreshToFrames = true;
            // The nested iterator runs inside this coroutine, so its WaitUntil steps spread the
            // work over frames.
            yield return RefreshItems(items, force);
            if (LoadingContent != null)
            {
                LoadingContent.gameObject.SetActive(false);
            }

            updateCoroutine = null;
        }

        protected virtual bool ItemsLoaded()
        {
            return true;
        }

        protected virtual void ItemsUpdated()
        {
            // Raised after every refresh that gets past the reentry guard, even when the items
            // were unchanged.
            AfterItemsUpdated.Invoke();
        }

        protected virtual void SetItem(TItemPanel panelItem, TItem item, bool evenItem)
        {
            panelItem.SetItem(item, evenItem);
        }

        /// <summary>
        ///     Updates all items of the list by displaying a <see cref="TItemPanel" /> for a given item for every item contained
        ///     in <see cref="newItems" />.
        /// </summary>
        /// <param name="newItems">List of items to be displayed</param>
        /// <param name="force">Whether to update anyway even if this list was unchanged</param>
        private IEnumerator RefreshItems(IList<TItem> newItems, bool force = false)
        {
            // A synchronous refresh is dropped while another refresh is running; a spread refresh
            // always proceeds.
            if (refreshingItems && !spreadRefreshToFrames)
            {
                yield break;
            }

            refreshingItems = true;
            var yIndex = 0;
            // For example, if Items and newItems are both [a, b] and force is false, the whole
            // block is skipped; an empty newItems always runs so surplus panels are hidden.
            if (force || Items == null || newItems.Count == 0 || !Items.SequenceEqual(newItems))
            {
                var itemEmpty = true;
                // Walked in parallel with the child panels: each managed child consumes one item.
                var itemsEnumerator = newItems.GetEnumerator();

                // find unmanaged children and put to back
                // required for LogPanel which has the loading gameobject as non-managed item
                var unmanaged = new List<Transform>();

                evenItem = false;
                foreach (Transform child in ItemList)
                {
                    yield return new WaitUntil(() => !IsEnoughForFrame);


                    var item = child.GetComponent<TItemPanel>();
                    // Children without a panel are left untouched: not positioned, counted or
                    // moved.
                    if (item == null)
                    {
                        continue;
                    }


                    if (!item.Managed)
                    {
                        unmanaged.Add(child);
                        continue;
                    }


                    // Surplus panels are only hidden, not destroyed, so later growth can reuse
                    // them without instantiating.
                    if (!itemsEnumerator.MoveNext()) // if the item in the new list doesn't exist anymore
                    {
                        if (item.IsShownSelf())
                        {
                            item.Hide();
                        }

                        evenItem = !evenItem;
                        continue;
                    }


                    if (!item.IsShown())
                    {
                        item.Show();
                    }

                    // The first shown item hides ZeroContent once; the final state is set again
                    // after both loops.
                    if (itemEmpty)
                    {
                        itemEmpty = false;
                        if (ZeroContent != null)
                        {
                            ZeroContent.gameObject.SetActiveWithCheck(itemEmpty);
                        }
                    }


                    // && binds tighter than ||: unless forced, SetItem runs only for a non-null
                    // item that differs from the panel's by Equals.
                    if (force ||
                        itemsEnumerator.Current != null && !itemsEnumerator.Current.Equals(item.Item))
                    {
                        SetItem(item, itemsEnumerator.Current, evenItem);
                    }

                    // yIndex counts only shown panels, so hidden and unmanaged children leave no
                    // gap.
                    PositionItem(item, yIndex++);
                    evenItem = !evenItem;
                }

                while (itemsEnumerator.MoveNext()) // create missing items
                {
                    yield return new WaitUntil(() => !IsEnoughForFrame);

                    if (itemEmpty)
                    {
                        itemEmpty = false;
                        if (ZeroContent != null)
                        {
                            ZeroContent.gameObject.SetActiveWithCheck(itemEmpty);
                        }
                    }

                    // NewItem appends the panel after all existing children, so the order of
                    // panels follows the order of items.
                    var newItem = NewItem(itemsEnumerator.Current);
                    PositionItem(newItem, yIndex++);
                    newItem.Show();
                }

                foreach (var item in unmanaged)
                {
                    // Moves these after every managed panel, so they stay at the bottom of the
                    // list.
                    item.SetAsLastSibling();
                }

                itemsEnumerator.Dispose();

                // Active only when no item was shown, for example when newItems is empty.
                if (ZeroContent != null)
                {
                    ZeroContent.gameObject.SetActiveWithCheck(itemEmpty);
                }

                if (ManualLayout)
                {
                    // For example, 3 items, an item height of 40 and spacing 2 give 126, plus the
                    // height and spacing of each active unmanaged child.
                    layoutElement.preferredHeight = yIndex * (itemSize.y + itemSpacing);
                    if (unmanaged.Count != 0)
                    {
                        // add height of unmanaged items to preferredHeight
                        unmanaged.ForEach(item =>
                        {
                            if (item.gameObject.activeSelf)
                            {
                                layoutElement.preferredHeight += ((RectTransform)item).sizeDelta.y + itemSpacing;
                            }
                        });
                    }
                }
            }

            // Stored even when unchanged, so the next comparison is made against this list
            // instance.
            Items = newItems;
            refreshingItems = false;
            ItemsUpdated();
        }

        /// <summary>
        /// Places an item at y = -(height + spacing) * yIndex; for example, index 2 with height 40
        /// and spacing 2 gives -84.
        /// </summary>
        protected void PositionItem(TItemPanel item, int yIndex)
        {
            if (!ManualLayout)
            {
                return;
            }

            if (item.RectTransform == null)
            {
                // Cached on the panel so later calls skip the cast.
                item.RectTransform = item.transform as RectTransform;
            }

            item.RectTransform.anchoredPosition =
                new Vector2(manualItemXPosition, -itemSize.y * yIndex - yIndex * itemSpacing);
            // With the horizontal stretch anchors set in NewItem, a negative width delta narrows
            // the item by the left padding.
            item.RectTransform.sizeDelta =
                new Vector2(-manualItemXPosition, item.RectTransform.sizeDelta.y);
        }

        public void ScrollToBottom()
        {
            // Starts even when the list is hidden; Clear's StopAllCoroutines cancels it.
            StartCoroutine(scrollRect.ScrollToBottomNextFrame());
        }

        protected abstract TItemPanel GetItemPrefab();

        protected virtual TItemPanel CreateItemPanel()
        {
            return Instantiate(GetItemPrefab(), ItemList);
        }

        private TItemPanel NewItem(TItem item)
        {
            var newItem = CreateItemPanel();
            // Uses the running parity, then flips it, continuing the alternation from the reused
            // slots.
            SetItem(newItem, item, evenItem);
            evenItem = !evenItem;

            // Pivot at the top-left and anchors across the top edge: the width follows ItemList
            // and y is measured down from the top.
            var pivot = new Vector2(0f, 1f);
            newItem.RectTransform.pivot = pivot;
            newItem.RectTransform.anchorMax = Vector2.one;
            newItem.RectTransform.anchorMin = pivot;
            newItem.RectTransform.anchoredPosition = Vector2.zero;

            // Only the first created panel sets the size, which later stays the same for the life
            // of this list.
            if (itemSize.Equals(Vector2.zero))
            {
                itemSize = newItem.RectTransform.sizeDelta; // we can assume all items have the same size
            }

            return newItem;
        }


        protected virtual void Clear()
        {
            // Also stops any scroll coroutines started through this component.
            StopAllCoroutines();
            updateCoroutine = null;
            refreshingItems = false;

            if (ItemList == null)
            {
                return;
            }

            foreach (Transform child in ItemList)
            {
                var item = child.GetComponent<TItemPanel>();
                if (item == null || !item.Managed)
                {
                    continue;
                }

                // Only managed panels are destroyed; unmanaged and non-panel children are kept.
                Destroy(child.gameObject);
            }

            // Null forces the next refresh to rebuild, because the SequenceEqual check is
            // bypassed.
            Items = null;
        }

        public void EnsureSelectedIsVisible(RectTransform selectedItem)
        {
            scrollRect.ScrollToItem((RectTransform)ItemList, selectedItem);
        }

        /// <summary>
        /// Counts active children that have a panel; unmanaged panels count only when
        /// countUnmanaged is true.
        /// </summary>
        public int GetActiveItemsCount(bool countUnmanaged = false)
        {
            var count = 0;

            for (var i = 0; i < ItemList.childCount; ++i)
            {
                if (!ItemList.GetChild(i).gameObject.activeSelf)
                {
                    continue;
                }

                var item = ItemList.GetChild(i).GetComponent<TItemPanel>();

                if (item == null)
                {
                    continue;
                }

                if (!countUnmanaged && !item.Managed)
                {
                    continue;
                }

                if (item.gameObject.activeSelf)
                {
                    ++count;
                }
            }

            return count;
        }
    }
}
