/*
 * Shows the details of one map chosen from a list and lets the player step to the previous or next
 * map in that list, which wraps around through MathUtils.ModularAddition. ShowForLevel picks the
 * list, taken from the caller or from every level in the map's category, and then calls SetItem.
 * SetItem fills the shared header through the base class, sets up continue, favorite, delete and
 * leaderboard buttons and resolves the map's index. The index stays cached between calls and is
 * set to -1 on hide, so the next SetItem finds the map again by Uuid. A subscription to main-menu
 * visibility hides the tab selector while the menu is hidden, and OnShow shows it again.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud.MainMenu;
using Game.Level;
using Game.Score;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.SceneManagement;
using Utils;

namespace Game.Hud.MainMenu.Pages
{
    public class MapDetailPage : MapDetailPageBase
    {
        [Header("Shown map navigation")]
        [SerializeField]
        TMPro.TextMeshProUGUI previousMapName;
        [SerializeField]
        TMPro.TextMeshProUGUI currentMapName;
        [SerializeField]
        TMPro.TextMeshProUGUI nextMapName;
        [SerializeField]
        TabSelector tabSelector;
        [SerializeField]
        NormalButton previousMapButton;
        [SerializeField]
        NormalButton nextMapButton;
        
        [Header("UI Elements - Map Detail Page")]
        [SerializeField]
        GameObject deleteButton;
        [SerializeField]
        ToggleButton favoriteMapToggle;
        [SerializeField]
        GameObject leaderboardButton;
        [Space]
        [SerializeField]
        GameObject mapDescription;
        [SerializeField]
        TMPro.TextMeshProUGUI mapDescriptionText;
        [SerializeField]
        GameObject mapAuthor;
        [SerializeField]
        TMPro.TextMeshProUGUI mapAuthorText;
        [SerializeField] 
        protected GameObject recentSavesSection;
        [SerializeField]
        protected MapListSaves mapListSaves;
        [SerializeField]
        GameObject railRouteBanner;

        [Header("Localizations")]
        [SerializeField]
        private CachedLocalizedString lsDeleteMapTitle;
        [SerializeField]
        private CachedLocalizedString lsDeleteMapDescription;
        [SerializeField]
        private CachedLocalizedString lsYes;
        [SerializeField]
        private CachedLocalizedString lsNo;

        List<LevelDefinition> maps;
        Texture customScreenshot;
        int? shownMapIndex;
        int nextMapIndex;
        int previousMapIndex;
        
        /// <summary>
        /// Subscribes in Awake and unsubscribes in OnDestroy, so the handler stays attached while
        /// the page is inactive.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            Ctx.Deps.EventManager.MainMenuVisibilityChanged += MainMenuVisibilityChanged;
        }

        void OnDestroy()
        {
            Ctx.Deps.EventManager.MainMenuVisibilityChanged -= MainMenuVisibilityChanged;
        }

        void MainMenuVisibilityChanged(bool shown)
        {
            if (!shown && gameObject.activeInHierarchy)
            {
                tabSelector.gameObject.SetActive(false);
            }
        }
        
        /// <summary>
        /// -1 is not null, so the next SetItem skips IndexOf and looks the map up by Uuid, which
        /// still works when the list holds different instances of the same map.
        /// </summary>
        protected override void OnHide()
        {
            base.OnHide();
            shownMapIndex = -1;
        }

        protected override void OnShow()
        {
            base.OnShow();
            tabSelector.gameObject.SetActiveWithCheck(true);
        }

        /// <summary>
        /// An empty custom list counts as no list, so the category's maps are used instead.
        /// </summary>
        public void ShowForLevel(
            LevelDefinition levelDefinition, IMapSettings startSettings, List<LevelDefinition> customMapList = null,
            Texture customScreenshot = null)
        {
            maps = customMapList == null || customMapList.Count == 0 ? 
                Deps.StorageController.GetLevelDefinitions(levelDefinition.LevelCategory).ToList()
                : customMapList;

            this.customScreenshot = customScreenshot;
            SetItem(levelDefinition, startSettings);
            
            // Set after SetItem, whose base-class code calls mapItem.SetItem, so the custom
            // screenshot is applied last.
            if (customScreenshot != null)
            {
                mapItem.SetCustomScreenshot(customScreenshot);
            }
        }
        
        void SetItem(LevelDefinition mapToShow, IMapSettings startSettings)
        {
            if (maps.Count == 0)
            {
                Debug.LogError("Set available maps first");
                return;
            }
            
            // if called from a transition back to the same map
            if (Equals(shownMap, mapToShow) && Equals(this.startSettings, startSettings))
            {
                return;
            }

            shownMap = mapToShow;
            this.startSettings = startSettings;
        
            SetMapInfoOnPage();
            
            // Saves are looked up with the base class's null discriminator.
            continueButton.gameObject.SetActiveWithCheck(Deps.StorageController.HasSaves(shownMap, discriminator));
            // Hidden only for a first-time player on the "prague" map, the same case that gets the
            // story layout in SetMapInfoOnPage.
            favoriteMapToggle.gameObject.SetActiveWithCheck(!PlayerSettings.IsFirstTimePlayer() || shownMap.Uuid != "prague");
            if (favoriteMapToggle.gameObject.activeSelf)
                favoriteMapToggle.SetIsOnWithoutNotify(mapItem.Favorited);

            // Deletable maps are editable maps or maps from Steam or mod.io that are actually
            // stored locally, and never while viewing a contest or when no settings were given.
            var showDeleteButton = (shownMap.Editable || shownMap.Storage == Storage.Steam || shownMap.Storage == Storage.ModIo) &&
                                   startSettings != null && !startSettings.ContestParticipation &&
                                   Deps.StorageController.HasLevel(shownMap.Storage, shownMap);
            deleteButton.SetActive(showDeleteButton);

            leaderboardButton.SetActive(shownMap.ScoringModel == ScoringModel.RushHour || shownMap.ScoringModel == ScoringModel.Economy);

            currentMapName.text = shownMap.Name;

            // IndexOf is used only while no index is cached; if it returns -1, FindIndex retries
            // by Uuid.
            if (shownMapIndex == null)
                shownMapIndex = maps.IndexOf(mapToShow);

            if (shownMapIndex < 0)
                shownMapIndex = maps.FindIndex(map => map.Uuid == mapToShow.Uuid);
            
            // The previous label needs at least three maps and the next label at least two, so
            // with two maps only one neighbour name is shown; with one map both arrows are
            // disabled.
            previousMapName.gameObject.SetActive(maps.Count > 2);
            nextMapName.gameObject.SetActive(maps.Count > 1);
            
            previousMapButton.ButtonState = nextMapButton.ButtonState = maps.Count > 1 ? CustomButtonState.Default : CustomButtonState.Disabled;
            
            nextMapIndex = MathUtils.ModularAddition(shownMapIndex.Value, 1, maps.Count);
            previousMapIndex = MathUtils.ModularAddition(shownMapIndex.Value, -1, maps.Count);

            previousMapName.text = maps[previousMapIndex].Name;
            nextMapName.text = maps[nextMapIndex].Name;
            StartCoroutine(tabSelector.UpdateSelectedTabIndicator());
            
            SetItemDescription();
            
            railRouteBanner.SetActiveWithCheck(false);
            
            mapListSaves.ShowForMap(shownMap, startSettings);
        }

        void SetItemDescription()
        {
            mapDescriptionText.text = Deps.UgcStorageController.GetItemDescriptionLong(shownMap);
            mapDescription.SetActiveWithCheck(!mapDescriptionText.text.IsNullEmptyOrWhiteSpace() || !shownMap.MapAuthor.IsNullEmptyOrWhiteSpace());

            mapAuthorText.text = shownMap.MapAuthor;
            mapAuthor.SetActiveWithCheck(!shownMap.MapAuthor.IsNullEmptyOrWhiteSpace());
        }

        /// <summary>
        /// Prefers Continue over New Game for initial focus, and returns null when neither is
        /// active.
        /// </summary>
        public override GameObject GetCalculatedFirstSelected()
        {
            if (continueButton.isActiveAndEnabled)
                return continueButton.gameObject;
            if (newGameButton.isActiveAndEnabled)
                return newGameButton.gameObject;
            return null;
        }

        /// <summary>
        /// Uses the index computed by the last SetItem and fresh default settings, so the next map
        /// always opens outside contest mode.
        /// </summary>
        public void ShowNextMap()
        {
            Deps.EventManager.TriggerMenuSubTabSwitched();
            shownMapIndex = nextMapIndex;
            SetItem(maps[shownMapIndex.Value], new DefaultSettings());
        }
        
        public void ShowPreviousMap()
        {
            Deps.EventManager.TriggerMenuSubTabSwitched();
            shownMapIndex = previousMapIndex;
            SetItem(maps[shownMapIndex.Value], new DefaultSettings());
        }
        
        /// <summary>
        /// Only the Yes button has an action: remove the map, close this overlay, then raise the
        /// deleted event with the removed map.
        /// </summary>
        public void DeleteClicked()
        {
            ModalDialogUiController.CreateTopmostModalDialog()
                .WithTitle(lsDeleteMapTitle)
                .WithText(lsDeleteMapDescription)
                .WithButton(lsYes,
                    () =>
                    {
                        Deps.StorageController.RemoveLevel(shownMap);
                        Deps.MenuController.GameMenu.CloseOverlayPage();
                        Deps.EventManager.TriggerMapDeleted(shownMap);
                    }
                )
                .WithButton(lsNo)
                .OverMainMenu()
                .PreventsClosingOfMainMenu()
                .Show();
        }

        public override void NewGameClicked()
        {
            base.NewGameClicked();

            // Forwards the map list and custom screenshot so the settings page opens with the same
            // context as this one.
            Deps.MenuController.GameMenu.ShowNewGameSettings(shownMap, startSettings, maps, customScreenshot);
        }
        
        public override void ShowLeaderboard()
        {
            Deps.MenuController.GameMenu.ShowLeaderboard(shownMap, startSettings);
        }

        /// <summary>
        /// The overlay closes when nothing is selected or when no save action in the saves list has
        /// focus; otherwise the back input is left to the saves list.
        /// </summary>
        public void BackClicked()
        {
            if (EventSystem.current.currentSelectedGameObject == null || !mapListSaves.AnySaveActionSelected())
            {
                Deps.MenuController.GameMenu.CloseOverlayPage();
            }
        }
    }
}
