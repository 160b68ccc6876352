/*
 * Panel for sharing the current level, shown from the main menu. On show it clears old upload
 * messages, fills in the map id and copyable map string, and asks the Steam Workshop and mod.io
 * backends whether they are usable, which sets their toggles. Every UI update recomputes whether
 * the share button is enabled and what its tooltip says. ShareClicked starts one upload per ticked
 * backend, and the two in-progress flags keep the button in its uploading state until both finish.
 * The panel also links to terms and social pages and exports stations behind a timed indicator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using Game.Context;
using Game.Controller;
using Game.Level;
using Game.LevelStorage;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu
{
    public class ShareLevelPanel : AbstractUiView
    {
        public TextMeshProUGUI MapId;

        public Button SaveButton = null!;
        public TextMeshProUGUI SaveButtonText = null!;
        
        public Button CopyButton = null!;
        public TextMeshProUGUI CopyButtonText = null!;
        public CachedLocalizedString LsCopyText = null!;
        public CachedLocalizedString LsCopiedText = null!;
        /// <summary>
        /// Setting the map string also sets the copy button state: the button is interactable only
        /// when there is a string, and its tooltip is shown only when there is none.
        /// </summary>
        public string? MapString
        {
            get => mapString;
            private set
            {
                mapString = value;
                // copyButtonTooltip is assigned in Awake, so this setter must not run before
                // Awake.
                copyButtonTooltip!.enabled = mapString == null;
                CopyButton.interactable = mapString != null;
            }
        }
        
        
        public GameObject SharedInWorkshop = null!;
        public GameObject SharedInModIo = null!;
        public Button ShareButton = null!;
        public TextMeshProUGUI ShareButtonLabel = null!;
        public GameObject SteamWorkshopInfoMessage = null!;
        public TextMeshProUGUI SteamWorkshopInfoMessageText = null!;
        public GameObject SteamWorkshopErrorMessage = null!;
        public TextMeshProUGUI SteamWorkshopErrorMessageText = null!;
        public GameObject ModIoInfoMessage = null!;
        public TextMeshProUGUI ModIoInfoMessageText = null!;
        public GameObject ModIoErrorMessage = null!;
        public TextMeshProUGUI ModIoErrorMessageText = null!;

        public MultiTargetToggle WorkshopToggle = null!;
        public GameObject WorkshopTerms = null!;
        public MultiTargetToggle ModioToggle = null!;
        public GameObject ModioIoEnableButton = null!;
        public GameObject ModIoTerms = null!;
        public GameObject stationsFileInfo = null!;
        
        [Space]
        public CachedLocalizedString LsSteamShareButtonCreateText = null!;
        public CachedLocalizedString LsSteamShareButtonUploadingText = null!;
        public CachedLocalizedString LsSteamShareViaWorkshopAs = null!;
        public CachedLocalizedString LsSteamUnavailableInDemo = null!;
        public CachedLocalizedString LsSteamNotValid = null!;
        public CachedLocalizedString LsSteamNotLoggedOn = null!;
        public CachedLocalizedString LsSteamScreenshotMissing = null!;
        public CachedLocalizedString LsSteamDefaultName = null!;
        public CachedLocalizedString LsSteamUploadInProgress = null!;
        public CachedLocalizedString LsUploadFinished = null!;
        public CachedLocalizedString LsSteamLimitExceeded = null!;
        public CachedLocalizedString LsSteamUploadFailed = null!;
        public CachedLocalizedString LsSteamItemMissing = null!;
        public CachedLocalizedString LsModIoNotEnabled = null!;
        
        private string? mapString;
        private Tooltip? shareButtonTooltip;
        private Tooltip? copyButtonTooltip;
        private Tooltip? workshopTooltip;
        private Tooltip? modIoTooltip;
        
        private TextMeshProUGUI? errorMessageLabel;
        
        /// <summary>
        /// Set by ShareClicked, cleared when each upload ends, and read by UpdateShareButton and
        /// Cleanup.
        /// </summary>
        private bool modIoUploadInProgress;
        private bool steamWorkshopIoUploadInProgress;
        

        protected override void Awake()
        {
            base.Awake();
            // Each tooltip is looked up once here; later code dereferences them with ! and relies
            // on each control carrying a Tooltip component.
            shareButtonTooltip = ShareButton.GetComponent<Tooltip>();
            copyButtonTooltip = CopyButton.GetComponent<Tooltip>();
            workshopTooltip = WorkshopToggle.GetComponent<Tooltip>();
            modIoTooltip = ModioToggle.GetComponent<Tooltip>();
        }

        protected override void OnShow()
        {
            // Hides info and error boxes left over from an earlier showing.
            CloseMessageModioClicked();
            CloseMessageSteamWorkshopClicked();
            ResetCopyButtonNow();
            var level = Deps.LevelController.CurrentLevel;
            if (level != null)
            {
                // Started first so the shared-in-workshop and shared-in-mod.io markers refresh
                // while the rest of OnShow runs.
                StartCoroutine(UpdateSharedInWorkshop().AsIEnumerator());
                
                MapId.text = level.LevelDefinition.Uuid;
                MapString = MapStringUtils.LevelToMapString(level.LevelDefinition);
            }

             // Both backend checks run each time the panel is shown, as coroutines wrapping tasks,
             // and finish in any order.
             StartCoroutine(CheckSteamBackendAvailable().AsIEnumerator());
             StartCoroutine(CheckModIoBackend().AsIEnumerator());
        }

        protected override void OnUiUpdate()
        {
            UpdateShareButton();
        }
        
        [UsedImplicitly]
        public void CopyToClipboardClicked()
        {
            // Unity's TextEditor puts the text on the system clipboard: all of its text is
            // selected, then copied.
            var mapStringTextEditor = new TextEditor {text = mapString};
            mapStringTextEditor.SelectAll();
            mapStringTextEditor.Copy();

            LsCopiedText.FillLocalizedString(s => CopyButtonText.text = s);
            // The button shows the copied label and stays disabled for two seconds, then
            // ResetCopyButton restores the normal label.
            CopyButton.interactable = false;
            StartCoroutine(ResetCopyButton());
        }

        private IEnumerator ResetCopyButton()
        {
            yield return new WaitForSeconds(2f);
            ResetCopyButtonNow();
        }

        private void ResetCopyButtonNow()
        {
            LsCopyText.FillLocalizedString(s => CopyButtonText.text = s);
            CopyButton.interactable = true;
        }

        private async Task CheckSteamBackendAvailable()
        {
            var valid = true;
            // Disabled gives the not-valid tooltip; enabled but not logged on gives the
            // not-logged-on tooltip. Either case unticks and locks the toggle, so ShareClicked
            // skips Steam.
            var steamStatus = await Ctx.Deps.UgcStorageController.IsBackendAvailableAsync(ExternalStorage.SteamWorkshop);
            if (!steamStatus.Enabled)
            {
                workshopTooltip!.DynamicLocalizedText = LsSteamNotValid;
                valid = false;
            }
            else if (!steamStatus.Authenticated)
            {
                workshopTooltip!.DynamicLocalizedText = LsSteamNotLoggedOn;
                valid = false;
            }

            WorkshopToggle.isOn = valid;
            WorkshopToggle.interactable = valid;
        }

        private async Task CheckModIoBackend()
        {
            var valid = true;
            // Both failure cases use the same tooltip text; the enable button is shown whenever
            // mod.io is unusable.
            var modIoStatus = await Ctx.Deps.UgcStorageController.IsBackendAvailableAsync(ExternalStorage.ModIo);
            if (!modIoStatus.Enabled)
            {
                modIoTooltip!.DynamicLocalizedText = LsModIoNotEnabled;
                valid = false;
            }
            else if (!modIoStatus.Authenticated)
            {
                modIoTooltip!.DynamicLocalizedText = LsModIoNotEnabled;
                valid = false;
            }

            ModioToggle.isOn = valid;
            ModioToggle.interactable = valid;
            ModioIoEnableButton.SetActive(!valid);
        }


        /// <summary>
        /// Runs on every UI update. Checks go in priority order and the first match wins: an upload
        /// in progress, then the default level name, then a missing screenshot. For example, a
        /// level still named with NewLevelName and without a screenshot reports DefaultName.
        /// </summary>
        private void UpdateShareButton()
        {
            var shareButtonEnabled = false;
            object[]? shareTooltipObject = null;
            CachedLocalizedString? shareButtonTooltipText = null;

            var result = UploadCheckResult.Ok;
            
            if (modIoUploadInProgress || steamWorkshopIoUploadInProgress)
            {
                result = UploadCheckResult.UploadInProgress;
            }
            else if (Deps.LevelController.CurrentLevel?.LevelDefinition.Name == Deps.LocalizationController.NewLevelName)
            {
                result = UploadCheckResult.DefaultName;
            }
            else if (!Deps.StorageController.ScreenshotExists(Deps.LevelController.CurrentLevel?.LevelDefinition))
            {
                result = UploadCheckResult.ScreenshotMissing;
            }

            switch (result)
            {
                case UploadCheckResult.Ok:
                    shareButtonEnabled = true;
                    shareButtonTooltipText = LsSteamShareViaWorkshopAs;
                    // The Steam user name is passed as a localization parameter for the share-as
                    // tooltip.
                    shareTooltipObject = new object[] {Steamworks.SteamClient.Name};

                    LsSteamShareButtonCreateText.FillLocalizedStringOnce(s => ShareButtonLabel.text = s);
                    break;
                case UploadCheckResult.UnavailableInDemo:
                    shareButtonTooltipText = LsSteamUnavailableInDemo;
                    break;
                case UploadCheckResult.UploadInProgress:
                    shareButtonTooltipText = LsSteamUploadInProgress;

                    LsSteamShareButtonUploadingText.FillLocalizedStringOnce(s => ShareButtonLabel.text = s);
                    break;
                case UploadCheckResult.DefaultName:
                    shareButtonTooltipText = LsSteamDefaultName;
                    break;
                case UploadCheckResult.ScreenshotMissing:
                    shareButtonTooltipText = LsSteamScreenshotMissing;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Compares against the button's state before it is updated below, so the shared
            // markers refresh only when the enabled state flips, for instance when an upload ends,
            // and not every frame.
            var steamMapCheckChanged = ShareButton.interactable != shareButtonEnabled;
            if (steamMapCheckChanged)
            {
                UpdateSharedInWorkshop();
            }

            ShareButton.interactable = shareButtonEnabled;
            // Tooltip text and parameters are replaced on every update; every result except Ok
            // leaves the parameters null.
            shareButtonTooltip!.DynamicLocalizedText = shareButtonTooltipText;
            shareButtonTooltip.LocalizationParameters = shareTooltipObject;
        }

        private async Task UpdateSharedInWorkshop()
        {
            // The backends are queried one after the other; a missing current level is passed
            // through as null.
            var shared = await Ctx.Deps.UgcStorageController.SharedInWorkshop(ExternalStorage.SteamWorkshop, Deps.LevelController.CurrentLevel?.LevelDefinition);
            SharedInWorkshop.SetActive(shared);

            var sharedInModIo = await Ctx.Deps.UgcStorageController.SharedInWorkshop(ExternalStorage.ModIo, Deps.LevelController.CurrentLevel?.LevelDefinition);
            SharedInModIo.SetActive(sharedInModIo);
        }

        [UsedImplicitlyAttribute]
        public void ShareClicked()
        {
            // Both toggles may be on, so both uploads can run at once. Each has its own flag and
            // its own message box.
            if (WorkshopToggle.isOn)
            {
                // The flag is set before the upload starts, so the next UI update already shows
                // the uploading label and disables the button.
                steamWorkshopIoUploadInProgress = true;
                CloseMessageSteamWorkshopClicked();
                StartCoroutine(UploadToSteamWorkshop(Deps.LevelController.CurrentLevel?.LevelDefinition).AsIEnumerator());
            }

            if (ModioToggle.isOn)
            {
                modIoUploadInProgress = true;
                CloseMessageModioClicked();
                StartCoroutine(UploadToModIo(Deps.LevelController.CurrentLevel?.LevelDefinition).AsIEnumerator());
            }
        }

        private async Task UploadToModIo(LevelDefinition levelDefinition)
        {
            var result = await Ctx.Deps.UgcStorageController.Upload(levelDefinition, ExternalStorage.ModIo);
            if (result.IsSuccess)
            {
                UpdateLabels(LsUploadFinished, ModIoInfoMessage, ModIoInfoMessageText);
            }
            else
            {
                // Backend errors are formatted into the generic failure text and shown in the
                // mod.io error box.
                UpdateLabels(LsSteamUploadFailed.GetLocalizedString(result.ErrorMessage), ModIoErrorMessage, ModIoErrorMessageText);
            }
            
            modIoUploadInProgress = false;
            Cleanup(levelDefinition);
        }

        private async Task UploadToSteamWorkshop(LevelDefinition levelDefinition)
        {
            var result = await Deps.UgcStorageController.Upload(levelDefinition, ExternalStorage.SteamWorkshop);
            if (result.IsSuccess)
            {
                UpdateLabels(LsUploadFinished, SteamWorkshopInfoMessage, SteamWorkshopInfoMessageText);
            }
            else
            {
                // Two known error strings map to their own messages; any other error text goes
                // through the generic formatted failure message.
                if (result.ErrorMessage == "SteamLimitExceeded") {
                    UpdateLabels(LsSteamLimitExceeded, SteamWorkshopErrorMessage, SteamWorkshopErrorMessageText);
                } else if (result.ErrorMessage == "SteamItemMissing") {
                    UpdateLabels(LsSteamItemMissing, SteamWorkshopErrorMessage, SteamWorkshopErrorMessageText);
                }
                else {
                    UpdateLabels(LsSteamUploadFailed.GetLocalizedString(result.ErrorMessage), SteamWorkshopErrorMessage, SteamWorkshopErrorMessageText);
                }
            }

            // The flag is cleared before Cleanup so that its check only sees the other upload.
            steamWorkshopIoUploadInProgress = false;
            Cleanup(levelDefinition);
        }
        
        private void UpdateLabels(string error, GameObject labelHolder, TextMeshProUGUI label)
        {
            label.text = error;
            labelHolder.SetActive(true);
        }

        /// <summary>
        /// Overload for localized strings; the label is filled through FillLocalizedStringOnce
        /// instead of being set directly.
        /// </summary>
        private void UpdateLabels(CachedLocalizedString localizedString, GameObject labelHolder, TextMeshProUGUI label)
        {
            localizedString.FillLocalizedStringOnce(s  => label.text = s);
            labelHolder.SetActive(true);
        }
        
        
        /// <summary>
        /// Storage cleanup runs only once both uploads have finished. For example, if both started
        /// and mod.io ends first, the Steam flag is still true and this returns; when Steam ends,
        /// cleanup runs for its level's Uuid.
        /// </summary>
        private void Cleanup(LevelDefinition levelDefinition)
        {
            if (modIoUploadInProgress || steamWorkshopIoUploadInProgress)
            {
                return;
            }
            Deps.StorageController.CleanupLAfterWorkshopUpload(levelDefinition.Uuid);
        }


        [UsedImplicitly]
        public void OpenInSteamWorkshopClicked()
        {
            Ctx.Deps.UgcStorageController.OpenInWorkshop(ExternalStorage.SteamWorkshop, Deps.LevelController.CurrentLevel?.LevelDefinition);
        }
        
        [UsedImplicitlyAttribute]
        public void OpenInModIoClicked()
        {
            Ctx.Deps.UgcStorageController.OpenInWorkshop(ExternalStorage.ModIo, Deps.LevelController.CurrentLevel?.LevelDefinition);
        }

        public void UpdateTermsList()
        {
            // Each backend's terms are shown only while its toggle is on.
            WorkshopTerms.gameObject.SetActive(WorkshopToggle.isOn);
            ModIoTerms.gameObject.SetActive(ModioToggle.isOn);
        }

        [UsedImplicitly]
        public void OpenSteamWorkshopTerms()
        {
            Ctx.Deps.SocialLinks.OpenSteamWorkshopTerms();
        }

        public void OpenModIoTerms()
        {
            Ctx.Deps.SocialLinks.OpenModIoTerms();
        }

        public void OpenUgcTerms()
        {
            Ctx.Deps.SocialLinks.OpenUgcTerms();
        }
        
        public void OpenDiscordClicked()
        {
            Ctx.Deps.SocialLinks.OpenDiscord();
        }

        public void CloseMessageModioClicked()
        {
            ModIoInfoMessage.SetActive(false);
            ModIoErrorMessage.SetActive(false);
        }

        public void CloseMessageSteamWorkshopClicked()
        {
            SteamWorkshopInfoMessage.SetActive(false);
            SteamWorkshopErrorMessage.SetActive(false);
        }

        public void OnDemoInfoClicked()
        {
            Ctx.Deps.SocialLinks.OpenSteamPage();
        }

        /// <summary>
        /// Goes to the main menu and opens its add-game view, then hides this panel.
        /// </summary>
        public void EnableModIoClicked()
        {
            Ctx.Deps.MenuController.ShowMainMenu();
            Ctx.Deps.MenuController.GameMenu.ShowAddGame();
            Hide();
        }

        /// <summary>
        /// async void so it can be bound directly to a button event; it awaits the export.
        /// </summary>
        public async void ExportStationsClicked()
        {
            await ExportStations();
        }

        private async Task ExportStations()
        {
            await Ctx.Deps.EditorController.ExportStations();
            // The info indicator appears only after the export completes, and
            // HideExportStationsIndicator hides it ten seconds later.
            stationsFileInfo.SetActiveWithCheck(true);
            StartCoroutine(HideExportStationsIndicator());
        }

        private IEnumerator HideExportStationsIndicator()
        {
            yield return new WaitForSeconds(10f);
            stationsFileInfo.SetActiveWithCheck(false);
        }

        public void OpenStationsExportDestination()
        {
            Ctx.Deps.EditorController.OpenTimetableExportDestination();
        }
    }
}
