/*
 * Creates one build button per construction-menu item, split over four category holders, and keeps
 * the bottom bar in step with the construction controller. Buttons are made only on the first
 * SetupBuildingButtons call. Later build-mode, game-mode, map-mode and inventory events re-init
 * them, reset the selection and activate an item through a button's OnClick. The view never
 * highlights on click: OnUiUpdate reads the controller's active item, highlights its button,
 * scrolls to it and switches the last-selected marker. Next/previous tab input moves
 * selectedButtonIndex, an index into the freshly filtered shownButtons list, wrapping at both ends
 * and skipping buttons that are not interactable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game;
using Game.Building;
using Game.Building.Track;
using Game.Context;
using Game.Controller;
using Game.Hud.Elements;
using static Game.ResearchController;
using UIElements;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Video;
using Utils;

namespace UIElements
{
    /// <summary>
    /// Bottom-bar view that groups build buttons by category into separate holders inside one
    /// scroll rect.
    /// </summary>
    public class BuildingButtonsView : AbstractUiView
    {
        /// <summary>
        /// The holders are filled in the order connections, signals, sensors, buildings, so
        /// allButtons, and with it next/previous cycling, crosses the categories in that order.
        /// </summary>
        [SerializeField]
        private RectTransform connectionsItemsHolder;

        [SerializeField]
        private RectTransform signalsItemsHolder;

        [SerializeField]
        private RectTransform sensorsItemsHolder;

        [SerializeField]
        private RectTransform buildingsItemsHolder;

        /// <summary>
        /// Scrolled to the selected button's grandparent, so that transform must be a RectTransform
        /// or the cast in OnUiUpdate throws.
        /// </summary>
        [SerializeField]
        private ScrollRect buildingItemsScrollRect;
        
        /// <summary>
        /// Instantiated once per item into that item's category holder; its Init is later called
        /// again with the unlock flag.
        /// </summary>
        [Space]
        [SerializeField]
        protected BuildButton buildButtonPrefab;

        /// <summary>
        /// Buttons from all four holders in creation order; selection indices refer to the filtered
        /// shownButtons.
        /// </summary>
        private readonly List<BuildButton> allButtons = new List<BuildButton>();

        /// <summary>
        /// Set from IndexOf in OnUiUpdate or from FindIndex when the marker mode flips;
        /// next/previous return at once while it is -1 or past the end of the shown list.
        /// </summary>
        private int selectedButtonIndex = -1;

        /// <summary>
        /// Builds a new filtered list on each access, so methods copy it into a local to keep every
        /// index in one call pointing at the same list.
        /// </summary>
        private List<BuildButton> shownButtons
        {
            get
            {
                return allButtons.FindAll(button => button.BeShown);
            }
        }

        /// <summary>
        /// Writing this field directly skips the marker behaviour of the LastSelected setter.
        /// </summary>
        private IBuildingItem lastSelected;
        
        /// <summary>
        /// Clearing the value marks the previous item's shown button as last selected before
        /// forgetting it.
        /// </summary>
        private IBuildingItem LastSelected
        {
            get
            {
                return lastSelected;
            }
            set
            {
                if (value == null && lastSelected != null)
                {
                    // Only a shown button matched by Equals gets the marker; if the item's button
                    // is hidden, the item is forgotten without any mark.
                    var shownLastButton = shownButtons.FirstOrDefault(b => b.BuildingItem.Equals(lastSelected));
                    if (shownLastButton != null)
                        shownLastButton.ShowAsLastSelected = true;
                }
                // A non-null value simply replaces the old one and leaves every marker as it is.
                lastSelected = value;
            }
        }

        /// <summary>
        /// True when the active item has no shown button and is not a construction-menu item;
        /// OnUiUpdate then returns early, keeping the current highlight until a shown item becomes
        /// active.
        /// </summary>
        private bool nonConstructionMenuItemSelected;

        /// <summary>
        /// Compared with the freshly computed mode each update, so the marker on the last item is
        /// only set or cleared when the mode flips.
        /// </summary>
        private bool inLastSelectedMode;

        /// <summary>
        /// Once true, SetupBuildingButtons never creates buttons again, so the button set stays as
        /// first built and later calls only re-init it.
        /// </summary>
        private bool initialized;

        protected override void OnEnable()
        {
            base.OnEnable(); 
            // These three handlers call SetupBuildingButtons with no unlock list, which clears any
            // recently-unlocked flags on all buttons.
            Deps.EventManager.GameModeChanged += OnGameModeChanged;
            Deps.EventManager.MapGameModeChanged += OnMapGameModeChanged;
            Deps.EventManager.InventoryCountChanged += UpdateButtonsVisibility;
            Deps.EventManager.BuildModeOn += OnBuildModeOn;
            // Next/previous tab input cycles through items while this view is enabled.
            Deps.InputActions.UiControls.NextTab.performed += OnNextClicked;
            Deps.InputActions.UiControls.PreviousTab.performed += OnPreviousClicked;

        }
        
        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.GameModeChanged -= OnGameModeChanged;
            Deps.EventManager.MapGameModeChanged -= OnMapGameModeChanged;
            Deps.EventManager.InventoryCountChanged -= UpdateButtonsVisibility;
            Deps.EventManager.BuildModeOn -= OnBuildModeOn;
            Deps.InputActions.UiControls.NextTab.performed -= OnNextClicked;
            Deps.InputActions.UiControls.PreviousTab.performed -= OnPreviousClicked;
        }

        private void OnBuildModeOn()
        {
            SetupBuildingButtons();
        }
        
        private void OnGameModeChanged()
        {
            SetupBuildingButtons();
        }

        private void OnMapGameModeChanged()
        {
            SetupBuildingButtons();
        }

        /// <summary>
        /// Buttons are created once; later calls only re-init them with unlock flags and reset
        /// selection.
        /// </summary>
        public void SetupBuildingButtons(List<ResearchItem> recentlyUnlockedItems = null)
        {
            if (!initialized)
            {
                // The holders are emptied before the first build, so buttons already placed under
                // them do not end up alongside the new ones.
                connectionsItemsHolder.DestroyChildren();
                signalsItemsHolder.DestroyChildren();
                sensorsItemsHolder.DestroyChildren();
                buildingsItemsHolder.DestroyChildren();
                allButtons.Clear();

                // Always asks the repository with true, unlike the carousel which passes it only
                // in editor mode.
                IEnumerable<IBuildingItem> connections = Deps.BuildingItemRepository.GetItems(BuildingCategory.Connections, true).Where(item => item.IsConstructionMenuItem);
                // Each call appends to allButtons, so calling them in this order fixes the order
                // of the shown list.
                CreateBuildButtons(recentlyUnlockedItems, connections, connectionsItemsHolder);
                
                IEnumerable<IBuildingItem> signals = Deps.BuildingItemRepository.GetItems(BuildingCategory.Signals, true).Where(item => item.IsConstructionMenuItem);
                CreateBuildButtons(recentlyUnlockedItems, signals, signalsItemsHolder);
                
                IEnumerable<IBuildingItem> sensors = Deps.BuildingItemRepository.GetItems(BuildingCategory.Sensors, true).Where(item => item.IsConstructionMenuItem);
                CreateBuildButtons(recentlyUnlockedItems, sensors, sensorsItemsHolder);

                IEnumerable<IBuildingItem> constructions = Deps.BuildingItemRepository.GetItems(BuildingCategory.Buildings, true).Where(item => item.IsConstructionMenuItem);
                CreateBuildButtons(recentlyUnlockedItems, constructions, buildingsItemsHolder);

                initialized = true;
            }
            // Runs on every call, including right after creation, so freshly made buttons are
            // re-initialized with their real unlock flag.
            UpdateBuildingButtons(recentlyUnlockedItems);
            
            // Same reset as in UpdateButtonsVisibility: clear index and memory, leave marker mode,
            // then pick an item again.
            selectedButtonIndex = -1;
            // Goes through the setter, so the previous item's button gets the last-selected
            // marker.
            LastSelected = null;
            inLastSelectedMode = false;
            // Can leave nothing active, since it returns outside building mode or when no shown
            // button is usable.
            ReselectLastBuildItem();
        }

        public void UpdateBuildingButtons(List<ResearchItem> recentlyUnlockedItems = null)
        {
            foreach (BuildButton item in allButtons)
            {
                // Without a list nothing is flagged, so a plain rebuild clears earlier unlock
                // flags.
                bool recentlyUnlocked = recentlyUnlockedItems != null && IsItemRecentlyUnlocked(item.BuildingItem, recentlyUnlockedItems);
                // Init is called again with the button's own item, so only the unlock flag can
                // differ from the previous call.
                item.Init(item.BuildingItem, recentlyUnlocked);
            }
        }

        private void CreateBuildButtons(List<ResearchItem> recentlyUnlockedItems,
                                        IEnumerable<IBuildingItem> buildingItems, RectTransform holder)
        {
            foreach (IBuildingItem connection in buildingItems)
            {
                BuildButton buildButton = Instantiate(buildButtonPrefab, holder);
                // Created with the flag false; the real value comes from the UpdateBuildingButtons
                // call that follows in SetupBuildingButtons.
                buildButton.Init(connection, false);
                allButtons.Add(buildButton);
            }
        }

        /// <summary>
        /// Example: an item unlocked by research R with the list holding (R, 120) is flagged only
        /// if it is a TrackItem whose ResearchValue is 120; an entry (R, no value) flags any item
        /// unlocked by R.
        /// </summary>
        private bool IsItemRecentlyUnlocked(IBuildingItem item, List<ResearchItem> recentlyUnlockedItems)
        {
            // Items without unlocking research can never count as recently unlocked.
            if (recentlyUnlockedItems.Count == 0 || item.UnlockedBy == null || item.UnlockedBy.Count == 0)
            {
                return false;
            }
            
            foreach (Research unlockedByResearch in item.UnlockedBy)
            {
                // A research entry without a value unlocks any item; one with a value matches only
                // a track item of that exact research value.
                if (recentlyUnlockedItems.Any(recentlyUnlocked => recentlyUnlocked.Research == unlockedByResearch &&
                                                                        (!recentlyUnlocked.Value.HasValue ||
                                                                         (item is TrackItem trackItem &&
                                                                          recentlyUnlocked.Value.Value ==
                                                                          trackItem.ResearchValue))))
                {
                    return true;
                }
            }

            // No research that unlocks the item appears in the list with a matching value.
            return false;
        }
        
        /// <summary>
        /// Only a button that was hidden before UpdateButtonVisibility and shown after it counts;
        /// buttons that become hidden trigger nothing.
        /// </summary>
        private void UpdateButtonsVisibility()
        {
            var newButtonShown = false;
            allButtons.ForEach(button =>
            {
                var oldState = button.IsShown();
                button.UpdateButtonVisibility();
                // Returning from the lambda just moves on to the next button in ForEach.
                if (oldState || !button.BeShown) return;
                newButtonShown = true;
            });

            // During bulldozing a newly shown button does not change the active item.
            if (!Deps.ConstructionController.ActiveMode.Equals(IConstructionController.ConstructionMode.Bulldozing) && newButtonShown)
            {
                // Resetting here means a newly shown item can take over the active item, unless
                // ReselectLastBuildItem finds the controller's last item still usable.
                selectedButtonIndex = -1;
                LastSelected = null;
                inLastSelectedMode = false;
                ReselectLastBuildItem();
                return;
            }
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            IBuildingItem activeBuildingItem = Deps.ConstructionController.BuildingItem;
            // Passes when an item is active, or when one is remembered and the marker has not been
            // shown yet, so the marker can still be switched on.
            if (activeBuildingItem == null && (LastSelected == null || inLastSelectedMode))
            {
                return;
            }

            // Cached once, so all indices in this update refer to the same filtered list.
            List<BuildButton> shownButtons = this.shownButtons;
            if (shownButtons.Count == 0)
            {
                return;
            }
            // With no active item this calls Equals with null, which is expected to match no
            // button.
            BuildButton selectedButton = shownButtons.FirstOrDefault(button => button.BuildingItem.Equals(activeBuildingItem));
            if (selectedButton == null && nonConstructionMenuItemSelected)
            {
                return;
            }
            if (activeBuildingItem != null && !activeBuildingItem.Equals(LastSelected))
            {
                shownButtons.ForEach(button =>
                {
                    if (selectedButton != button)
                    {
                        button.ClearHighlight();
                        button.ShowAsLastSelected = false;
                    }
                });
                if (selectedButton == null)
                {
                    // A construction-menu item whose button is hidden leaves the flag false, so
                    // later updates keep running the full check.
                    nonConstructionMenuItemSelected = !activeBuildingItem.IsConstructionMenuItem;
                }
                else
                {
                    nonConstructionMenuItemSelected = false;
                    selectedButton.Highlight();
                    // Taken from the cached list, so the index stays valid for next/previous until
                    // the shown set changes.
                    selectedButtonIndex = shownButtons.IndexOf(selectedButton);
                    // A non-null value, so the setter only stores it; the earlier marker clearing
                    // was done by the ForEach above.
                    LastSelected = activeBuildingItem;
                    // The grandparent of the button is scrolled to, keeping horizontal position
                    // only.
                    buildingItemsScrollRect.ScrollToItem(buildingItemsScrollRect.content, (RectTransform)selectedButton.transform.parent.parent);
                }
            }

            // Same rule as the carousel: marker mode whenever the active item is not actually
            // being placed.
            bool shouldBeInLastSelectedMode = selectedButton == null || activeBuildingItem == null || !Deps.GameController.CurrentGameMode.Equals(GameController.GameMode.Building) || !Deps.ConstructionController.ActiveMode.Equals(IConstructionController.ConstructionMode.Building) || (Deps.ConstructionController.ConstructionTool is BuildingTool tool && (tool.HasEmptyHand || tool.Grabbed != null));
            
            if (shouldBeInLastSelectedMode != inLastSelectedMode)
            {
                inLastSelectedMode = shouldBeInLastSelectedMode;
                // Recomputed on each flip; it becomes -1 when the remembered item is null or its
                // button is hidden, and both branches check for that before indexing.
                selectedButtonIndex = shownButtons.FindIndex(button => button.BuildingItem.Equals(LastSelected));
                if (inLastSelectedMode)
                {
                    if (LastSelected != null && selectedButtonIndex >= 0)
                    {
                        shownButtons[selectedButtonIndex].ShowAsLastSelected = true;
                    }
                }
                else
                {
                    if (LastSelected != null && selectedButtonIndex >= 0)
                    {
                        shownButtons[selectedButtonIndex].ShowAsLastSelected = false;
                    }
                }
            }

        }

        /// <summary>
        /// The callback context is ignored; any performed NextTab action moves one step.
        /// </summary>
        private void OnNextClicked(InputAction.CallbackContext context)
        {
            SelectNextItem();
        }

        private void OnPreviousClicked(InputAction.CallbackContext context)
        {
            SelectPreviousItem();
        }
        
        /// <summary>
        /// Does nothing while selectedButtonIndex is not valid, e.g. -1 before any selection.
        /// </summary>
        public void SelectNextItem()
        {
            List<BuildButton> shownButtons = this.shownButtons;
            if (selectedButtonIndex < 0 || selectedButtonIndex >= shownButtons.Count || !shownButtons.Any(button => button.Interactable))
            {
                return;
            }
            // A button that only shows the marker is re-activated by the first press instead of
            // moving past it.
            if (shownButtons[selectedButtonIndex].ShowAsLastSelected)
            {
                if (!shownButtons[selectedButtonIndex].Interactable)
                {
                    shownButtons[selectedButtonIndex].ShowAsLastSelected = false;
                    SelectNextItem();
                    return;
                }
                shownButtons[selectedButtonIndex].OnClick.Invoke();
                return;
            }
            shownButtons[selectedButtonIndex].ClearHighlight();
            shownButtons[selectedButtonIndex].ShowAsLastSelected = false;
            int newIndex = selectedButtonIndex;
            
            // Wraps at the end: with 5 shown buttons, index 4 moves to 0.
            if (newIndex == shownButtons.Count - 1)
            {
                newIndex = 0;
            }
            else
            {
                newIndex++;
            }

            // Recurses past unusable buttons; at least one is usable here.
            if (!shownButtons[newIndex].Interactable)
            {
                // The unusable button becomes current and the call repeats from it; since at least
                // one button is usable, it stops within one lap.
                selectedButtonIndex = newIndex;
                SelectNextItem();
                return;
            }
            shownButtons[newIndex].OnClick.Invoke();
        }

        /// <summary>
        /// Mirrors SelectNextItem going backward: with 5 shown buttons, index 0 wraps to 4, and
        /// unusable buttons are skipped by recursion.
        /// </summary>
        public void SelectPreviousItem()
        {
            List<BuildButton> shownButtons = this.shownButtons;
            if (selectedButtonIndex < 0 || selectedButtonIndex >= shownButtons.Count || !shownButtons.Any(button => button.Interactable))
            {
                return;
            }
            if (shownButtons[selectedButtonIndex].ShowAsLastSelected)
            {
                if (!shownButtons[selectedButtonIndex].Interactable)
                {
                    shownButtons[selectedButtonIndex].ShowAsLastSelected = false;
                    SelectPreviousItem();
                    return;
                }
                shownButtons[selectedButtonIndex].OnClick.Invoke();
                return;
            }
            shownButtons[selectedButtonIndex].ClearHighlight();
            shownButtons[selectedButtonIndex].ShowAsLastSelected = false;
            int newIndex = selectedButtonIndex;
            
            if (newIndex == 0)
            {
                newIndex = shownButtons.Count - 1;
            }
            else
            {
                newIndex--;
            }

            if (!shownButtons[newIndex].Interactable)
            {
                selectedButtonIndex = newIndex;
                SelectPreviousItem();
                return;
            }
            shownButtons[newIndex].OnClick.Invoke();
        }
        
        /// <summary>
        /// Prefers the controller's last active item if its shown button is usable, otherwise the
        /// first usable shown button.
        /// </summary>
        private void ReselectLastBuildItem()
        {
            // Outside building mode nothing is activated, so opening the bar elsewhere does not
            // start placement.
            if (!Deps.GameController.CurrentGameMode.Equals(GameController.GameMode.Building))
            {
                return;
            }
            
            if (Deps.ConstructionController.LastActiveBuildingItem != null)
            {
                // Reference comparison with the controller's last active item; the button must
                // still be usable.
                var lastSelected = shownButtons.FirstOrDefault(button => button.BuildingItem == Deps.ConstructionController.LastActiveBuildingItem && button.Interactable);
                if (lastSelected != null)
                {
                    lastSelected.OnClick.Invoke();
                    return;
                }
            }
            // The null-conditional call makes this do nothing when no shown button is
            // interactable.
            shownButtons.FirstOrDefault(button => button.Interactable)?.OnClick.Invoke();
        }
        
        /// <summary>
        /// Matches by Equals among shown buttons only, so it returns null for hidden or unknown
        /// items.
        /// </summary>
        public BuildButton GetButtonFor(IBuildingItem buildingItem)
        {
            return shownButtons.FirstOrDefault(button => button.BuildingItem.Equals(buildingItem));
        }
    }
}
