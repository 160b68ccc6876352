/*
 * Shared base for map detail pages, holding the shown map and its start settings and filling the
 * header and detail widgets from them. SetMapInfoOnPage switches between a story layout, for a
 * first-time player on the "prague" map, and the default layout. It then fills the map item, name,
 * category and detail, and sets the optional voting, edit and workshop controls, each of which may
 * be left unassigned. SetEmptyMapInfo fills the same widgets from a placeholder definition. The
 * category label is refreshed whenever the map changes, the component is enabled or the language
 * changes, and it is cleared when no map is set. Subclasses override NewGameClicked and
 * ShowLeaderboard.
 */
using Game.Context;
using Game.Level;
using static Game.Level.StorageController;
using UnityEngine;
using UnityEngine.Localization.Components;
using Utils;

namespace Game.Hud.MainMenu.Pages
{
    public class MapDetailPageBase : MenuPage
    {
        [Header("UI Elements")] 
        [SerializeField] 
        protected MapItem mapItem;

        [SerializeField] 
        TMPro.TextMeshProUGUI mapName;
        [SerializeField]
        Tooltip mapNameTooltip;
        [SerializeField] 
        TMPro.TextMeshProUGUI mapCategory;
        [SerializeField] 
        protected MapDetail mapDetail;

        [Space] 
        [SerializeField]
        protected GameObject defaultMapDetailSection;
        [SerializeField]
        protected GameObject storyMapDetailSection;
        [SerializeField]
        protected RectTransform mapItemsRect;
        [SerializeField]
        protected TMPro.TextMeshProUGUI storyMapName;
        [SerializeField]
        protected LocalizeStringEvent storyMapDescriptionText;

        [Header("UI Elements - Optional")]
        [SerializeField]
        protected MapVoting mapVoting;
        [SerializeField]
        protected GameObject buttonRow;
        [SerializeField]
        protected UIElements.NormalButton continueButton;
        [SerializeField]
        protected UIElements.NormalButton newGameButton;
        [SerializeField]
        UIElements.NormalButton editButton;
        [SerializeField]
        UIElements.NormalButton openInWorkshopButton;
        [SerializeField]
        UIElements.NormalButton openInModIoButton;

        [Header("Localizations")]
        [SerializeField]
        Utils.CachedLocalizedString lsCategoryEndless;
        [SerializeField]
        Utils.CachedLocalizedString lsCategoryRushHour;
        [SerializeField]
        Utils.CachedLocalizedString lsCategoryTimetable;
        [Space]
        [SerializeField]
        protected Utils.CachedLocalizedString lsPlayStoryDescription;
        [SerializeField]
        protected Utils.CachedLocalizedString lsPlayTimetableDescription;
        [SerializeField]
        protected Utils.CachedLocalizedString lsPlayRushHourDescription;
        [SerializeField]
        protected Utils.CachedLocalizedString lsStoryOfJozicTitle;

        protected LevelDefinition shownMap;
        protected IMapSettings startSettings;

        /// <summary>
        /// Always null, so every save lookup made from these pages uses the null discriminator.
        /// </summary>
        protected const string discriminator = null;

        protected override void OnEnable()
        {
            base.OnEnable();
            Deps.EventManager.LocalizationChanged += OnLocalizationChanged;
            
            // Runs on every enable, including before any map is set, when it just clears the
            // category text.
            UpdateShownMapScoringModel();
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            Deps.EventManager.LocalizationChanged -= OnLocalizationChanged;
        }

        /// <summary>
        /// The story branch leaves buttonRow as it is, while the default branch turns it on;
        /// SetEmptyMapInfo is the path that turns it off.
        /// </summary>
        protected void SetMapInfoOnPage()
        {
            if (PlayerSettings.IsFirstTimePlayer() && shownMap.Uuid == "prague")
            {
                storyMapDescriptionText.StringReference = lsPlayStoryDescription;
                storyMapName.text = lsStoryOfJozicTitle.GetLocalizedString();
                mapItemsRect.anchoredPosition = new Vector2(-400, mapItemsRect.anchoredPosition.y);
                defaultMapDetailSection.SetActiveWithCheck(false);
                storyMapDetailSection.SetActiveWithCheck(true);
            }
            else
            {
                mapItemsRect.anchoredPosition = new Vector2(-50, mapItemsRect.anchoredPosition.y);
                defaultMapDetailSection.SetActiveWithCheck(true);
                storyMapDetailSection.SetActiveWithCheck(false);
                if (buttonRow != null)
                {
                    buttonRow.SetActiveWithCheck(true);
                }
            }
            
            mapItem.SetItem(shownMap);
            // The tooltip always carries the full name but is enabled only if the label overflows,
            // which the coroutine checks after the frame's layout.
            mapName.text = mapNameTooltip.Text = shownMap.Name;
            StartCoroutine(RefreshMapNameTooltip());
            
            UpdateShownMapScoringModel();

            mapDetail.SetItem(shownMap);

            if (mapVoting != null)
            {
                mapVoting.SetupMapForVoting(shownMap);
            }

            if (editButton != null)
            {
                editButton.gameObject.SetActive(shownMap.Editable);
            }

            // The ?. on each line lets the workshop and mod.io buttons be assigned independently.
            if (openInWorkshopButton == null && openInModIoButton == null)
                return;

            openInWorkshopButton?.gameObject.SetActive(shownMap.Storage == Storage.Steam);
            openInModIoButton?.gameObject.SetActive(shownMap.Storage == Storage.ModIo);
        }

        protected void SetEmptyMapInfo()
        {
            mapItemsRect.anchoredPosition = new Vector2(-50, mapItemsRect.anchoredPosition.y);
            defaultMapDetailSection.SetActiveWithCheck(true);
            storyMapDetailSection.SetActiveWithCheck(false);

            if (buttonRow != null)
            {
                buttonRow.SetActiveWithCheck(false);
            }

            // Uses ScoringModel.None, so UpdateShownMapScoringModel would show no category for
            // this placeholder; the category is also cleared directly below.
            var emptyMapDefinition = new LevelDefinition("No map loaded", null, null, 0, true, false, false, true, true,
                false, ScoringModel.None, 0, 0, 0, 0, 0, 0, false, null);
            mapItem.SetItem(emptyMapDefinition);
            mapName.text = mapNameTooltip.Text = "No map loaded";
            StartCoroutine(RefreshMapNameTooltip());
            mapCategory.text = "";
            mapDetail.SetItem(emptyMapDefinition);
            if (mapVoting != null)
            {
                mapVoting.SetupMapForVoting(null);
            }

            if (editButton != null)
            {
                editButton.gameObject.SetActive(false);
            }
        }
        
        void OnLocalizationChanged(UnityEngine.Localization.Locale locale)
        {
            // Just always refresh when changing the language, even if not shown. Is not too heavy.
            UpdateShownMapScoringModel();
        }

        /// <summary>
        /// Waits for the end of the frame so isTextOverflowing reflects the new text after layout.
        /// </summary>
        System.Collections.IEnumerator RefreshMapNameTooltip()
        {
            yield return new WaitForEndOfFrame();
            mapNameTooltip.enabled = mapName.isTextOverflowing;
        }

        /// <summary>
        /// A null shownMap makes the switch value null and falls through to default, clearing the
        /// label; Score maps use the timetable wording.
        /// </summary>
        protected void UpdateShownMapScoringModel()
        {
            switch (shownMap?.ScoringModel)
            {
                case ScoringModel.Economy:
                    lsCategoryEndless.FillLocalizedString(s => mapCategory.text = s);
                    break;
                case ScoringModel.Score:
                    lsCategoryTimetable.FillLocalizedString(s => mapCategory.text = s);
                    break;
                case ScoringModel.RushHour:
                    lsCategoryRushHour.FillLocalizedString(s => mapCategory.text = s);
                    break;
                default:
                    mapCategory.text = "";
                    break;
            }
        }

        /// <summary>
        /// The base class acts only for a Rush Hour map opened in contest mode, starting the game
        /// directly with the stored settings.
        /// </summary>
        public virtual void NewGameClicked()
        {
            if (shownMap.ScoringModel == ScoringModel.RushHour && startSettings.ContestParticipation)
                SceneController.Get().StartNewGameWithoutReloadingScene(shownMap, startSettings, true);
        }

        public virtual void ContinueClicked()
        {
            SaveFile lastSave = Deps.StorageController.LastSave(shownMap, discriminator);
            SceneController.Get().LoadSavedGame(lastSave);
        }

        public virtual void EditMapClicked()
        {
            // If the editor already has this map open, hiding the menu is enough; otherwise the
            // scene controller opens the map in the editor.
            if (Deps.CurrentMode == GameMode.Editor && shownMap?.Equals(Deps.LevelController.CurrentLevel?.LevelDefinition) == true)
            {
                Deps.MenuController.HideMainMenu();
            }
            else
            {
                Deps.SceneController.EditLevel(shownMap);
            }
        }

        public virtual void ShowLeaderboard()
        {

        }
        
        public void OpenInSteamWorkshopClicked()
        {
            Deps.UgcStorageController.OpenInWorkshop(ExternalStorage.SteamWorkshop, shownMap);
        }
        
        public void OpenInModIoClicked()
        {
            Deps.UgcStorageController.OpenInWorkshop(ExternalStorage.ModIo, shownMap);
        }
        
        /// <summary>
        /// Toggles by Uuid and then rebinds the map item so it reflects the new state, which
        /// MapDetailPage reads back through mapItem.Favorited.
        /// </summary>
        public void ToggleFavoriteClicked()
        {
            PlayerSettings.ToggleMapFavorited(shownMap.Uuid);
            mapItem.SetItem(shownMap);
        }
    }
}
