/*
 * Extends the TextMeshPro dropdown so that keyboard or gamepad navigation stays consistent while
 * its list opens and closes. Creating the list caches its scroll rect and item container.
 * EnsureSelectedIsVisible uses them to scroll an item into view, and DestroyDropdownList clears
 * them again. The list also sets the virtual mouse flag while it exists and clears it when it
 * goes. Destroying an item that holds focus hands navigation back to the dropdown, and the four
 * FindSelectableOn overrides let the inspector redirect or block each direction.
 */
using System.Collections;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIElements
{
    public class CustomTMPDropdown : TMP_Dropdown
    {
        [Header("(Optional) Explicit navigation override")]
        [SerializeField] private Selectable explicitSelectableOnUp;
        [SerializeField] private Selectable explicitSelectableOnDown;
        [SerializeField] private Selectable explicitSelectableOnLeft;
        [SerializeField] private Selectable explicitSelectableOnRight;

        [SerializeField] private bool preventNavigationUp;
        [SerializeField] private bool preventNavigationDown;
        [SerializeField] private bool preventNavigationLeft;
        [SerializeField] private bool preventNavigationRight;

        /// <summary>
        /// Canvas whose sorting override is switched off whenever the list is destroyed.
        /// </summary>
        [Space] [SerializeField] private Canvas selectedCanvas;

        /// <summary>
        /// Both are set only while the list exists; a null value makes EnsureSelectedIsVisible
        /// return without scrolling.
        /// </summary>
        private ScrollRect dropdownScrollRect;
        private RectTransform itemList;

        protected override void DestroyItem(DropdownItem item)
        {
            // If the item being removed holds, or last held, focus, navigation moves to the
            // dropdown itself before the item is gone, so focus doesn't stay on a destroyed
            // object.
            if (EventSystem.current.currentSelectedGameObject == item.gameObject ||
                Ctx.Deps.InputController.LastSelected == item.gameObject)
            {
                //Hide Highlighter but remember position
                Ctx.Deps.InputController.StashHighlighter();
                Ctx.Deps.InputController.SetNavigationIfActive(gameObject);
            }

            base.DestroyItem(item);
        }

        public void EnsureSelectedIsVisible(Toggle selectedItem)
        {
            if (dropdownScrollRect == null || itemList == null) return;

            // One child of the container is left out of the count, so a list for 5 options is
            // complete at 6 children. With fewer, the items aren't all built yet, so scrolling
            // waits a frame and skips the focus and highlighter checks below.
            if (itemList.childCount - 1 < options.Count)
            {
                StartCoroutine(ScrollToItemDelayed(selectedItem.transform as RectTransform));
                return;
            }

            // Scrolls only when nothing is focused or the focused object is this item, and only
            // while the navigation highlighter is shown.
            if (EventSystem.current.currentSelectedGameObject != null &&
                EventSystem.current.currentSelectedGameObject != selectedItem.gameObject) return;

            if (!Ctx.Deps.InputController.NavigationHighlighterShown) return;

            dropdownScrollRect.ScrollToItem(itemList, selectedItem.transform as RectTransform);
        }

        private IEnumerator ScrollToItemDelayed(RectTransform selectedItem)
        {
            // Waits one frame for the remaining items to be created before scrolling.
            yield return null;

            dropdownScrollRect.ScrollToItem(itemList, selectedItem);
        }

        protected override GameObject CreateDropdownList(GameObject template)
        {
            var dropdownList = base.CreateDropdownList(template);

            dropdownScrollRect = dropdownList.GetComponent<ScrollRect>();
            // The container is the parent of the first item found, which is the transform whose
            // children are counted in EnsureSelectedIsVisible.
            itemList = dropdownList.GetComponentInChildren<DropdownItem>().rectTransform.parent as RectTransform;

            if (Ctx.Deps.FocusViewController.IsFocusViewActive())
            {
                Ctx.Deps.InputController.PlayerInputController.VirtualMouseDisabledByNavigation = true;
            }

            return dropdownList;
        }

        protected override void DestroyDropdownList(GameObject dropdownList)
        {
            // Cleared before the base call, so calls made while the list closes find no list to
            // scroll.
            dropdownScrollRect = null;
            itemList = null;

            base.DestroyDropdownList(dropdownList);

            // Reset unconditionally, whether or not CreateDropdownList set it.
            Ctx.Deps.InputController.PlayerInputController.VirtualMouseDisabledByNavigation = false;
            selectedCanvas.overrideSorting = false;
        }

        public override Selectable FindSelectableOnUp()
        {
            // An explicit target applies only while the list is collapsed, and it wins over the
            // prevent flag. While the list is expanded the prevent flag alone decides, and null
            // blocks movement in that direction.
            if (!IsExpanded && explicitSelectableOnUp != null) return explicitSelectableOnUp;
            return preventNavigationUp ? null : base.FindSelectableOnUp();
        }

        public override Selectable FindSelectableOnDown()
        {
            if (!IsExpanded && explicitSelectableOnDown != null) return explicitSelectableOnDown;
            return preventNavigationDown ? null : base.FindSelectableOnDown();
        }

        public override Selectable FindSelectableOnLeft()
        {
            if (!IsExpanded && explicitSelectableOnLeft != null) return explicitSelectableOnLeft;
            return preventNavigationLeft ? null : base.FindSelectableOnLeft();
        }

        public override Selectable FindSelectableOnRight()
        {
            if (!IsExpanded && explicitSelectableOnRight != null) return explicitSelectableOnRight;
            return preventNavigationRight ? null : base.FindSelectableOnRight();
        }
    }
}
