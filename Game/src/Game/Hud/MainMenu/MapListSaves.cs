/*
 * Lists the save files of one level in a panel, either all of them or only as many as fit across a
 * target rect, capped by a configurable limit. ShowForMap stores the level, the settings and the
 * mode flags, then starts a refresh. RefreshAsync reloads the saves filtered by the storage
 * discriminator and then hands over to the base refresh. The overridden GetItems picks the visible
 * slice and SetItem configures each item and links navigation between neighbours. The number of
 * saves shown drives HugSaves, which tweens the panel width to wrap the saves or fill the rect.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Level;
using static Game.Level.StorageController;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UIElements;
using UIElements.Layout;

namespace Game.Hud.MainMenu
{
    public class MapListSaves : AbstractListPanel<SaveFile, MapItemSave>
    {
        [Header("UI Elements")]
        [SerializeField]
        private MapItemSave mapItemSavePrefab;

        [SerializeField]
        private GameObject discriminatorAppliedInfo;

        [SerializeField]
        private NormalButton showAllSavesButton;

        [SerializeField]
        private RectTransform saveList;

        [SerializeField]
        private RectTransform rectToFitIn;

        [SerializeField]
        private FlexibleGridLayout savesGridLayout;

        [SerializeField]
        private ScrollRect savesScrollRect;

        /// <summary>
        /// Zero or less means unlimited: all saves are listed and the list fills the rect. A
        /// positive value caps the count and switches to the wrapping layout.
        /// </summary>
        [Header("Configuration")]
        [SerializeField][Tooltip("Enter number higher then 0 to limit the number of saves to that amount")]
        protected int shownSavesLimit;

        /// <summary>
        /// Assigning the current value does nothing, so the layout switch and refresh only run on a
        /// real change.
        /// </summary>
        public int ShownSavesLimit
        {
            get => shownSavesLimit;
            set
            {
                if (shownSavesLimit == value)
                    return;

                var previousLimit = shownSavesLimit;
                // The field is written before ShownSavesLimitChanged runs, because that method
                // reads the new value through the property and compares it with the previous one.
                shownSavesLimit = value;
                ShownSavesLimitChanged(previousLimit);
                // An unlimited list turns hugging off; the HugContent setter only runs HugSaves if
                // hugging was on.
                if (ShownSavesLimit <= 0)
                    HugContent = false;
            }
        }
        
        /// <summary>
        /// Changing HugContent re-runs HugSaves, which takes its size from ShownSavesLimit and the
        /// shown count.
        /// </summary>
        [Tooltip("Enable this to make saves list fit around saves instead of stretching to max width")]
        [SerializeField]
        private bool hugContent;

        public bool HugContent
        {
            get => hugContent;
            set
            {
                if (hugContent == value)
                    return;

                hugContent = value;
                HugSaves();
            }
        }

        [SerializeField]
        private Selectable explicitSaveNavigateDownOverride;

        [SerializeField][Tooltip("Enable this to set items to navigate horizontally between them, overriding Unity's default")]
        private bool manualItemNavigation;

        [SerializeField][Tooltip("When manual navigation is enabled, assign this to navigate away from saves")]
        private Selectable manualNavigationExitTop;

        [SerializeField]
        private Selectable manualNavigationExitBottom;

        protected override bool ManualLayout => false;

        /// <summary>
        /// Both lock flags are copied onto every item in SetItem.
        /// </summary>
        [Header("State")]
        [SerializeField]
        private bool lockDetailsShownState;

        [SerializeField]
        private bool lockDifficultyShownState;

        private LevelDefinition levelDefinition;

        private IMapSettings startSettings;

        /// <summary>
        /// One-shot flag set by ShowForMap; ItemsUpdated clears it after the first update that has
        /// saves.
        /// </summary>
        private bool navigateToFirstSave;

        private bool saveCreationMode;

        private Action<SaveFile> overwriteSaveAction;

        /// <summary>
        /// The item set just before the current one, used to link left and right navigation.
        /// GetItems clears it, so an item set after that gets no left neighbour.
        /// </summary>
        private MapItemSave previousItem;

        /// <summary>
        /// Holds the full filtered list from the last RefreshAsync; GetItems may return only a
        /// prefix of it.
        /// </summary>
        private List<SaveFile> saves = new List<SaveFile>();

        /// <summary>
        /// The count chosen by the last GetItems. Starting at -1 guarantees that the first GetItems
        /// differs from it and runs HugSaves.
        /// </summary>
        private int currentAmountOfSavesShown = -1;

        /// <summary>
        /// Horizontal room beside the saves. It is subtracted when counting how many saves fit and
        /// added back when computing the wrapped width.
        /// </summary>
        private const float SpaceAroundSaves = 230f;

        /// <summary>
        /// Width used by the wrapping layout when no saves are shown.
        /// </summary>
        private const float MinimumWidth = 725f;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Paired with the removals in OnDisable, so a disabled list reacts to none of these
            // events.
            Deps.EventManager.SettingsChanged += OnSettingsChanged;
            Deps.EventManager.SaveDeleted += OnSaveDeleted;
            Deps.EventManager.LastSelectedUpdated += OnLastSelectedUpdated;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.SettingsChanged -= OnSettingsChanged;
            Deps.EventManager.SaveDeleted -= OnSaveDeleted;
            Deps.EventManager.LastSelectedUpdated -= OnLastSelectedUpdated;
        }

        protected override void Awake()
        {
            base.Awake();
            AutomaticUpdate = false;
            LazyInitiated = true;
            ClearOnDisable = true;
        }

        /// <summary>
        /// Re-fits the width only when a level is shown and a limit is active.
        /// </summary>
        private void OnSettingsChanged()
        {
            if (levelDefinition == null)
                return;

            if (ShownSavesLimit <= 0)
                return;
            
            HugSaves();
        }

        /// <summary>
        /// Any deletion forces a refresh, whichever save was removed.
        /// </summary>
        private void OnSaveDeleted(SaveFile _)
        {
            RefreshInMultipleFrames(true);
        }

        /// <summary>
        /// When selection moves onto a save item, the list scrolls to keep it visible; other
        /// selections are ignored.
        /// </summary>
        private void OnLastSelectedUpdated()
        {
            if (EventSystem.current.currentSelectedGameObject == null)
                return;

            if (EventSystem.current.currentSelectedGameObject.TryGetComponent(out MapItemSave item))
            {
                EnsureSelectedIsVisible(item.RectTransform);
            }
        }

        protected override MapItemSave GetItemPrefab()
        {
            return mapItemSavePrefab;
        }

        /// <summary>
        /// With no level, an empty list is returned without touching the shown count. Worked
        /// example with a 1000-wide rect and a 180-wide prefab: (1000 - 230) / (180 + 10) = 4.05,
        /// floored to 4 fitting saves. With a limit of 3 and 10 saves, 3 are shown.
        /// </summary>
        protected override IList<SaveFile> GetItems()
        {
            previousItem = null;
            
            if (levelDefinition == null)
                return new List<SaveFile>();

            var previousAmountOfSavesCount = currentAmountOfSavesShown;
            // Unlimited saves
            if (ShownSavesLimit <= 0)
            {
                // The unlimited branch returns the live list itself rather than a copy, and leaves
                // the show-all button state unchanged.
                currentAmountOfSavesShown = saves.Count;
                if (currentAmountOfSavesShown != previousAmountOfSavesCount)
                    HugSaves();
                
                return saves;
            }

            // A rect narrower than 230 gives a negative quotient, which is clamped to 0 saves.
            var fitSaves = Math.Max(0, (int) MathF.Floor((rectToFitIn.rect.width - SpaceAroundSaves) / (mapItemSavePrefab.RectTransform.sizeDelta.x + 10f)));
            
            // The shown count is the smallest of the limit, the fit and the available saves.
            // HugSaves only reruns when that count changes.
            currentAmountOfSavesShown = Math.Min(Mathf.Min(ShownSavesLimit, fitSaves), saves.Count);
            if (currentAmountOfSavesShown != previousAmountOfSavesCount)
                HugSaves();

            // With no saves the button is disabled. A disabled button is reset to Default once
            // saves exist, and any other state is kept.
            showAllSavesButton.ButtonState = saves.Count == 0
                ? CustomButtonState.Disabled
                : showAllSavesButton.ButtonState == CustomButtonState.Disabled
                    ? CustomButtonState.Default
                    : showAllSavesButton.ButtonState; // Workaround for button not auto-enabling in CustomButton on SetActive(true)
            
            return saves.Take(currentAmountOfSavesShown).ToList();
        }

        /// <summary>
        /// Waits one frame, then rebuilds the save list for the stored level before running the
        /// base refresh.
        /// </summary>
        protected override IEnumerator RefreshAsync(bool force)
        {
            yield return null;
            saves.Clear();
            // The discriminator comes from startSettings; ClearDiscriminatorClicked swaps these
            // for DefaultSettings to lift the filter.
            var discriminator = Deps.StorageController.LevelDiscriminator(startSettings);
            foreach (var save in Deps.StorageController.GetSaves(levelDefinition, discriminator))
            {
                saves.Add(save);
            }

            // The info marker is shown only while a discriminator filters the list.
            discriminatorAppliedInfo.SetActive(discriminator != null);
            
            yield return base.RefreshAsync(force);
        }

        protected override void SetItem(MapItemSave panelItem, SaveFile item, bool evenItem)
        {
            panelItem.LockDifficultyShownState = lockDifficultyShownState;
            panelItem.LockDetailsShownState = lockDetailsShownState;
            panelItem.SaveCreationMode = saveCreationMode;
            panelItem.OverwriteSaveAction = overwriteSaveAction;

            // Down navigation always goes through OverrideNavigation, with the configured target
            // or with null.
            if (explicitSaveNavigateDownOverride != null)
            {
                panelItem.OverrideNavigation(explicitSaveNavigateDownOverride, MoveDirection.Down);
            }
            else
            {
                panelItem.OverrideNavigation(null, MoveDirection.Down);
            }
            
            if (!manualItemNavigation)
            {
                panelItem.SetAutomaticNavigation();
            }
            else
            {
                // Manual mode chains items in the order they are set. For items A, B and C, B gets
                // Left = A and A gets Right = B. The first item gets a null left target, and the
                // last item's right target is not set here.
                panelItem.SetExplicitNavigation(manualNavigationExitTop, MoveDirection.Up);
                panelItem.SetExplicitNavigation(manualNavigationExitBottom, MoveDirection.Down);
                
                panelItem.SetExplicitNavigation(previousItem?.MapSelectable, MoveDirection.Left);
                previousItem?.SetExplicitNavigation(panelItem.MapSelectable, MoveDirection.Right);
            }

            previousItem = panelItem;
            
            base.SetItem(panelItem, item, evenItem);
        }

        /// <summary>
        /// Moves input focus to the first save once, after the first update that has saves; the
        /// base handler runs on every path.
        /// </summary>
        protected override void ItemsUpdated()
        {
            if (!navigateToFirstSave || saves.Count == 0)
            {
                base.ItemsUpdated();
                return;
            }
            
            navigateToFirstSave = false;
            
            // If child 0 carries no MapItemSave, child 1 is tried.
            var firstSave = ItemList.GetChild(0).GetComponent<MapItemSave>();
            if (firstSave == null)
                firstSave = ItemList.GetChild(1).GetComponent<MapItemSave>();

            if (firstSave == null)
            {
                base.ItemsUpdated();
                return;
            }
            
            Deps.InputController.SetNavigationIfActive(firstSave.gameObject);

            // The early returns above also run the base handler, so it runs on every update.
            base.ItemsUpdated();
        }


        /// <summary>
        /// Worked cases: going from 0 to 5 anchors the list across the middle, adds 200 right
        /// padding and shows the button. Going from 5 to 0 anchors it to the top, clears the
        /// padding and hides the button. Going from 5 to 8 only refreshes, and going from -1 to 0
        /// returns without refreshing.
        /// </summary>
        private void ShownSavesLimitChanged(int previousLimit)
        {
            // Only a switch between unlimited and limited changes the layout; moving from one
            // positive limit to another only refreshes the list.
            if (previousLimit <= 0 && ShownSavesLimit > 0)
            {
                // Hugging enabled
                saveList.anchorMin = new Vector2(0f, 0.5f);
                saveList.anchorMax = new Vector2(1f, 0.5f);
                saveList.pivot = new Vector2(0.5f, 0.5f);
                savesGridLayout.padding.right = 200;
                showAllSavesButton.gameObject.SetActive(true);
            }
            else if (previousLimit > ShownSavesLimit && ShownSavesLimit <= 0)
            {
                // Hugging disabled
                saveList.anchorMin = Vector2.up;
                saveList.anchorMax = Vector2.one;
                saveList.pivot = new Vector2(0.5f, 1f);
                savesGridLayout.padding.right = 0;
                showAllSavesButton.gameObject.SetActive(false);
            }
            else if (ShownSavesLimit <= 0)
                return;
            
            // Outside play mode only the layout changes; the list is refreshed only while playing.
            if (Application.isPlaying)
            {
                RefreshInMultipleFrames(true);
            }
        }
        
        /// <summary>
        /// Height is kept and only the width changes. With a limit of 3 saves and a 180-wide prefab
        /// the width is 3 * 190 + 230 = 800. With none shown it is 725, and an unlimited list takes
        /// the full rect width.
        /// </summary>
        private void HugSaves()
        {
            Vector2 size;
            if (ShownSavesLimit <= 0)
            {
                // Save list fills entire screen
                size = new Vector2(rectToFitIn.rect.width, RectTransform.sizeDelta.y);
            }
            else
            {
                // Save list wraps around saves
                var width = currentAmountOfSavesShown <= 0 
                    ? MinimumWidth 
                    : currentAmountOfSavesShown * (mapItemSavePrefab.RectTransform.sizeDelta.x + 10f) + SpaceAroundSaves;
                
                size = new Vector2(width, RectTransform.sizeDelta.y);
            }
            
            savesScrollRect.vertical = currentAmountOfSavesShown > 1; // No need for scrolling if saves fit in horizontally

            if (!savesScrollRect.vertical)
            {
                // Without vertical scrolling, the content is moved back to the origin so it can't
                // stay scrolled out of view.
                savesScrollRect.content.anchoredPosition = Vector2.zero;
            }
            
            // Completing any running tween first means the new tween starts from the previous
            // target size instead of overlapping it.
            RectTransform.DOComplete();
            RectTransform.DOSizeDelta(size, 0.1f).Play();
        }

        /// <summary>
        /// Stores everything that GetItems, RefreshAsync and SetItem read, then forces a refresh.
        /// </summary>
        public void ShowForMap(LevelDefinition levelDefinition, IMapSettings startSettings, bool navigateToFirstSave = false, bool saveCreationMode = false, Action<SaveFile> overwriteSaveAction = null)
        {
            this.levelDefinition = levelDefinition;
            this.startSettings = startSettings;
            this.navigateToFirstSave = navigateToFirstSave;
            this.saveCreationMode = saveCreationMode;
            this.overwriteSaveAction = overwriteSaveAction;
            RefreshInMultipleFrames(true);
        }

        /// <summary>
        /// Clear empties the shown items first, then the list reloads without the discriminator
        /// filter.
        /// </summary>
        public void ClearDiscriminatorClicked()
        {
            startSettings = new DefaultSettings();
            Clear();
            RefreshInMultipleFrames(false);
        }

        public void ShowAllSavesClicked()
        {
            Deps.MenuController.GameMenu.ShowSaves(levelDefinition, startSettings);
        }

        /// <summary>
        /// Returns true if any active save item has its actions selected or its rename field open.
        /// Inactive children and children without a save item are skipped.
        /// </summary>
        public bool AnySaveActionSelected()
        {
            for (int i = 0; i < ItemList.childCount; i++)
            {
                var mapItemSave = ItemList.GetChild(i).GetComponent<MapItemSave>();
                if (mapItemSave == null || !mapItemSave.gameObject.activeInHierarchy)
                    continue;

                if (mapItemSave.actionsSelected || mapItemSave.RenameFieldShown)
                    return true;
            }

            return false;
        }
    }
}
