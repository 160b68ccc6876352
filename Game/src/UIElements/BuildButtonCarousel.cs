/*
 * Builds a strip of build buttons from the construction-menu items of four building categories
 * (connections, signals, sensors, buildings), keeps the active one highlighted and slid to the
 * centre, and lets callers step to the next or previous usable button. SetupCarousel rebuilds the
 * strip when the game mode changes, or when an inventory change makes a hidden button shown.
 * OnUiUpdate runs each UI tick and copies the construction controller's active item into highlight
 * state, selectedButtonIndex and lastSelected. It also switches a "last selected" display on and
 * off. Stepping works by invoking a button's OnClick; the index then moves when OnUiUpdate sees
 * the new active item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Hud;
using Game;
using Game.Building;
using Game.Building.Track;
using Game.Context;
using Game.Controller;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;

namespace UIElements
{
    [Obsolete("Not used after new building bottom bar design")]
    public class BuildButtonCarousel : AbstractUiView
    {
        [SerializeField]
        private NormalButton previousItemButton;

        [SerializeField]
        private NormalButton nextItemButton;

        [SerializeField]
        protected BuildButton buttonPrefab;

        [SerializeField]
        private RectTransform buttonsLocation;

        [SerializeField]
        private ItemIndicator itemIndicator;

        /// <summary>
        /// Every instantiated button, shown or hidden, in the order they were added; all indices
        /// elsewhere refer to ShownButtons, not to this list.
        /// </summary>
        private readonly List<BuildButton> buttons = new List<BuildButton>();

        /// <summary>
        /// Index into ShownButtons of the highlighted button; it is reset to -1 on each rebuild and
        /// set again once OnUiUpdate matches the active item to a shown button.
        /// </summary>
        private int selectedButtonIndex = -1;

        /// <summary>
        /// For 4 shown buttons this is 4 * 100 - 5 = 395; UpdateCarouselPosition uses it to centre
        /// the selected button.
        /// </summary>
        private float totalShownButtonsWidth;

        private const float SingleButtonWidth = 100.0f;

        /// <summary>
        /// A new filtered list is built on every access, so each use sees the current BeShown
        /// flags.
        /// </summary>
        private List<BuildButton> ShownButtons
        {
            get
            {
                return buttons.FindAll(button => button.BeShown);
            }
        }


        private int ShownButtonsCount
        {
            get
            {
                return ShownButtons.Count;
            }
        }

        /// <summary>
        /// The item of the button most recently highlighted by OnUiUpdate; it is cleared on
        /// rebuild.
        /// </summary>
        private IBuildingItem lastSelected;

        /// <summary>
        /// Set when the active item is off the menu and has no button; while set and still
        /// unmatched, OnUiUpdate returns early.
        /// </summary>
        private bool nonConstructionMenuItemSelected;

        /// <summary>
        /// While true, the indicator hides the item name and the lastSelected button is marked
        /// ShowAsLastSelected.
        /// </summary>
        private bool inLastSelectedMode;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Each subscription here is removed in OnDisable, so a disabled carousel stops
            // reacting to these events.
            Deps.EventManager.GameModeChanged += SetupCarousel;
            Deps.EventManager.InventoryCountChanged += UpdateButtonsVisibility;
        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.GameModeChanged -= SetupCarousel;
            Deps.EventManager.InventoryCountChanged -= UpdateButtonsVisibility;
        }

        public void SetupCarousel()
        {
            // Destroy only takes effect later in the frame, so children are deactivated first to
            // hide them at once.
            foreach (Transform child in buttonsLocation)
            {
                child.gameObject.SetActive(false);
                Destroy(child.gameObject);
            }

            buttons.Clear();
            selectedButtonIndex = -1;
            lastSelected = null;
            inLastSelectedMode = false;
            bool isEditor = Deps.CurrentMode == GameMode.Editor;
            IEnumerable<IBuildingItem> connections =
                    Deps.BuildingItemRepository.GetItems(BuildingCategory.Connections, isEditor)
                            .Where(item => item.IsConstructionMenuItem);
            IEnumerable<IBuildingItem> signals =
                    Deps.BuildingItemRepository.GetItems(BuildingCategory.Signals, isEditor)
                            .Where(item => item.IsConstructionMenuItem);
            IEnumerable<IBuildingItem> sensors =
                    Deps.BuildingItemRepository.GetItems(BuildingCategory.Sensors, isEditor)
                            .Where(item => item.IsConstructionMenuItem);
            IEnumerable<IBuildingItem> constructions =
                    Deps.BuildingItemRepository.GetItems(BuildingCategory.Buildings, isEditor)
                            .Where(item => item.IsConstructionMenuItem);

            // Concatenation order fixes the button order and the indicator's item indices.
            IEnumerable<IBuildingItem> items = connections.Concat(signals).Concat(sensors).Concat(constructions);

            List<Tuple<CachedLocalizedString, string>> itemNamesWithSpeedValue = new List<Tuple<CachedLocalizedString, string>>();

            foreach (IBuildingItem item in items)
            {
                BuildButton button = AddButton(item);
                string speedLocalizedString = string.Empty;
                // Only track items carry a speed label; every other item pairs its name with an
                // empty string.
                if (item is TrackItem trackItem)
                {
                    speedLocalizedString = StringUtils.Kmph(trackItem.ResearchValue);
                }
                Tuple<CachedLocalizedString, string> itemNameWithSpeedValue = new Tuple<CachedLocalizedString, string>(
                    item.Name, speedLocalizedString);

                // Names are collected only for shown buttons, so indicator entries line up
                // one-to-one with ShownButtons.
                if (button.BeShown)
                {
                    itemNamesWithSpeedValue.Add(itemNameWithSpeedValue);
                }
            }

            totalShownButtonsWidth = ShownButtonsCount * SingleButtonWidth - 5.0f;

            // selectedButtonIndex is still -1 here because it was reset above.
            itemIndicator.SetupIndicator(itemNamesWithSpeedValue, selectedButtonIndex);

            // This clicks a button, which makes the controller's active item change, and the next
            // OnUiUpdate highlights it.
            ReselectLastBuildItem();
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            IBuildingItem activeBuildingItem = Deps.ConstructionController.BuildingItem;
            // With no active item there is nothing to match, unless a last selection exists that
            // has not yet been shown in last-selected mode.
            if (activeBuildingItem == null && (lastSelected == null || inLastSelectedMode))
            {
                return;
            }
            if (ShownButtons.Count == 0)
            {
                return;
            }
            // If activeBuildingItem is null, no button matches and selectedButton stays null.
            BuildButton selectedButton = ShownButtons.FirstOrDefault(button => button.BuildingItem.Equals(activeBuildingItem));
            if (selectedButton == null && nonConstructionMenuItemSelected)
            {
                return;
            }
            // The highlight and tween run only when the active item differs from lastSelected, not
            // on every tick.
            if (activeBuildingItem != null && !activeBuildingItem.Equals(lastSelected))
            {
                ShownButtons.ForEach(button =>
                {
                    if (selectedButton != button)
                    {
                        button.ClearHighlight();
                        button.ShowAsLastSelected = false;
                    }
                });
                // An off-menu item with no button sets the flag instead of moving the highlight,
                // so the previous selection is kept.
                if (selectedButton == null && !activeBuildingItem.IsConstructionMenuItem)
                {
                    nonConstructionMenuItemSelected = true;
                }
                else if (selectedButton != null)
                {
                    nonConstructionMenuItemSelected = false;
                    selectedButton.Highlight();
                    selectedButtonIndex = ShownButtons.IndexOf(selectedButton);
                    lastSelected = activeBuildingItem;
                    UpdateCarouselPosition();
                }
            }

            // The carousel shows "last selected" when its item is not being actively placed: no
            // matching button, no active item, not in building mode, not in the building
            // construction mode, or a BuildingTool that has an empty hand or has grabbed
            // something.
            bool shouldBeInLastSelectedMode = selectedButton == null || activeBuildingItem == null || !Deps.GameController.CurrentGameMode.Equals(GameController.GameMode.Building) || !Deps.ConstructionController.ActiveMode.Equals(IConstructionController.ConstructionMode.Building) || (Deps.ConstructionController.ConstructionTool is BuildingTool tool && (tool.HasEmptyHand || tool.Grabbed != null));
            
            if (shouldBeInLastSelectedMode != inLastSelectedMode)
            {
                inLastSelectedMode = shouldBeInLastSelectedMode;
                if (inLastSelectedMode)
                {
                    itemIndicator.HideItemName = true;
                    BuildButton lastSelectedButton = lastSelected != null ? GetButtonFor(lastSelected) : null;
                    if (lastSelectedButton != null)
                    {
                        // The button is looked up by item, since the shown set can change without
                        // a rebuild.
                        lastSelectedButton.ShowAsLastSelected = true;
                    }
                }
                else
                {
                    itemIndicator.HideItemName = false;
                    BuildButton lastSelectedButton = lastSelected != null ? GetButtonFor(lastSelected) : null;
                    if (lastSelectedButton != null)
                    {
                        lastSelectedButton.ShowAsLastSelected = false;
                    }
                }
            }

        }

        private BuildButton AddButton(IBuildingItem item)
        {
            BuildButton newButton = Instantiate(buttonPrefab, buttonsLocation);
            newButton.Init(item, false);
            buttons.Add(newButton);
            return newButton;
        }
        
        /// <summary>
        /// Only buttons that go from hidden to shown trigger a full rebuild; buttons that become
        /// hidden just update their own visibility.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            var newButtonShown = false;
            buttons.ForEach(button =>
            {
                var oldState = button.IsShown();
                button.UpdateButtonVisibility();
                // IsShown() gives the state before the update and BeShown gives the state after
                // it; only a hidden-to-shown change sets the flag.
                if (oldState || !button.BeShown) return;
                newButtonShown = true;
            });
            if (newButtonShown)
            {
                SetupCarousel();
            }
        }
        
        private void UpdateCarouselPosition()
        {
            // With 4 shown buttons (width 395), index 0 gives 197.5 - 47.5 - 0 = 150, and index 3
            // gives 150 - 300 = -150. The strip thus moves 100 units per step.
            var newAnchorPos = totalShownButtonsWidth / 2 - 47.5f - selectedButtonIndex * SingleButtonWidth;
            buttonsLocation.DOAnchorPosX(newAnchorPos, 0.2f).SetEase(Ease.OutElastic, 0.5f, -0.5f).Play();
            itemIndicator.SetIndicatedItem(selectedButtonIndex);
        }

        /// <summary>
        /// Steps forward and wraps at the end. If the current button only shows as last selected,
        /// it is clicked again and the index does not move.
        /// </summary>
        public void SelectNextItem()
        {
            if (!ShownButtons.Any(button => button.Interactable))
            {
                return;
            }
            if (ShownButtons[selectedButtonIndex].ShowAsLastSelected)
            {
                // A last-selected button that can no longer be used loses the mark, and the call
                // repeats as a normal step forward.
                if (!ShownButtons[selectedButtonIndex].Interactable)
                {
                    ShownButtons[selectedButtonIndex].ShowAsLastSelected = false;
                    SelectNextItem();
                    return;
                }
                ShownButtons[selectedButtonIndex].OnClick.Invoke();
                return;
            }
            ShownButtons[selectedButtonIndex].ClearHighlight();
            ShownButtons[selectedButtonIndex].ShowAsLastSelected = false;
            int newIndex = selectedButtonIndex;
            
            if (newIndex == ShownButtonsCount - 1)
            {
                newIndex = 0;
            }
            else
            {
                newIndex++;
            }

            // Unusable buttons are skipped by moving the index and recursing; with no usable
            // button the method returns at its start.
            if (!ShownButtons[newIndex].Interactable)
            {
                selectedButtonIndex = newIndex;
                SelectNextItem();
                return;
            }
            ShownButtons[newIndex].OnClick.Invoke();
        }

        /// <summary>
        /// Mirror of SelectNextItem, stepping backward and wrapping from index 0 to the last shown
        /// button.
        /// </summary>
        public void SelectPreviousItem()
        {
            if (!ShownButtons.Any(button => button.Interactable))
            {
                return;
            }
            if (ShownButtons[selectedButtonIndex].ShowAsLastSelected)
            {
                if (!ShownButtons[selectedButtonIndex].Interactable)
                {
                    ShownButtons[selectedButtonIndex].ShowAsLastSelected = false;
                    SelectPreviousItem();
                    return;
                }
                ShownButtons[selectedButtonIndex].OnClick.Invoke();
                return;
            }
            ShownButtons[selectedButtonIndex].ClearHighlight();
            ShownButtons[selectedButtonIndex].ShowAsLastSelected = false;
            int newIndex = selectedButtonIndex;
            
            if (newIndex == 0)
            {
                newIndex = ShownButtonsCount - 1;
            }
            else
            {
                newIndex--;
            }

            // Same skipping rule as the forward step: an unusable button moves the index and the
            // method recurses.
            if (!ShownButtons[newIndex].Interactable)
            {
                selectedButtonIndex = newIndex;
                SelectPreviousItem();
                return;
            }
            ShownButtons[newIndex].OnClick.Invoke();
        }
        
        /// <summary>
        /// Only shown buttons are searched, so an item whose button is hidden returns null.
        /// </summary>
        public BuildButton GetButtonFor(IBuildingItem buildingItem)
        {
            return ShownButtons.FirstOrDefault(button => button.BuildingItem.Equals(buildingItem));
        }
        
        /// <summary>
        /// The controller's LastActiveBuildingItem is preferred if it has a shown, usable button;
        /// otherwise the first usable shown button is clicked, and nothing happens if there is
        /// none.
        /// </summary>
        private void ReselectLastBuildItem()
        {
            if (Deps.ConstructionController.LastActiveBuildingItem != null)
            {
                // This match uses reference equality (==), while OnUiUpdate and GetButtonFor match
                // items with Equals.
                var lastSelected = ShownButtons.FirstOrDefault(button => button.BuildingItem == Deps.ConstructionController.LastActiveBuildingItem && button.Interactable);
                if (lastSelected != null)
                {
                    lastSelected.OnClick.Invoke();
                    return;
                }
            }
            ShownButtons.FirstOrDefault(button => button.Interactable)?.OnClick.Invoke();
        }
    }
}
