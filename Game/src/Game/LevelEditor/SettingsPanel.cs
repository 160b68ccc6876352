/*
 * Level editor settings panel for the map being edited. When shown, it copies the current level
 * definition into its widgets (RefreshFields) and then decides which rows are visible
 * (ControlUIVisibility). Visibility depends on whether a level is loaded and on the level's
 * scoring model. Field edits flow back through OnAnyFieldUpdate, which parses the numeric fields
 * into the definition and colours invalid ones. Mode and inventory changes go through a
 * confirmation modal before ChangeMode or UpdateInventoryEnabled reset the state that depends on
 * them. With no level loaded, the panel collects width, height and name and builds an empty map in
 * a coroutine. While the checklist is visible, every UI update recomputes its toggles from
 * stations and contracts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Building.ConductorOffice;
using Game.Contract;
using Game.Controller;
using Game.Hud;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.LevelEditor
{
    /// <summary>
    /// Overrides the Awake, OnShow and OnUiUpdate hooks of AbstractUiView; the public methods below
    /// are the panel's button, toggle, dropdown and field handlers.
    /// </summary>
    public class SettingsPanel : AbstractUiView
    {
        [Header("General information")]
        public GameObject IdContent;
        public TextMeshProUGUI IdField;
        public TMP_InputField NameField;
        public GameObject MapWikiContent;

        [Header("Map size")]
        public GameObject MapSizeContent;
        public TextMeshProUGUI SizeField;
        public GameObject MapSizeWarning;
        public GameObject WidthFieldContent;
        public TMP_InputField WidthField;
        public TMP_Text WidthPlaceholderText;
        public GameObject HeightFieldContent;
        public TMP_InputField HeightField;
        public TMP_Text HeightPlaceholderText;

        [Header("Mode specific settings")]
        public GameObject ModeContent;
        public TMP_Dropdown ModeDropdown;
        public GameObject InventoryContent;
        public Toggle InventoryToggle;
        public GameObject BuildingEnabledContent;
        public Toggle BuildingEnabledToggle;
        public GameObject StartingMoneyContent;
        public TMP_InputField StartingMoneyField;
        public GameObject PerfectTimeFieldContent;
        public TMP_InputField PerfectTimeField;
        public GameObject PerfectScoreHolder;
        public TextMeshProUGUI ComputedScore;
        public GameObject WaveTrainEnterTimeoutContent;
        public TextMeshProUGUI WaveTrainEnterTimeoutField;

        [Header("Map general settings")]
        public GameObject DifficultyContent;
        public TMP_Dropdown Difficulty;
        public ImageView ImageView;
        public GameObject ScreenshotContent;
        public GameObject ErrorMessage;

        [Header("Map saving")]
        public Button SaveButton;
        public TextMeshProUGUI SaveButtonText;
        public CachedLocalizedString LsSaveText;
        public CachedLocalizedString LsSavingText;
        public CachedLocalizedString LsSavedText;
        public Button CreateButton;

        [Header("Mode change modal localisations")]
        public CachedLocalizedString LsInventoryReset;
        public CachedLocalizedString LsInventoryResetTurnedOff;
        public CachedLocalizedString LsResearchReset;
        public CachedLocalizedString LsResearchResetDescription;
        public CachedLocalizedString LsInventoryAndResearchReset;
        public CachedLocalizedString LsInventoryAndResearchResetDescription;
        public CachedLocalizedString LsInventoryAndResearchAndRushHourReset;
        public CachedLocalizedString LsInventoryAndResearchAndRushHourResetDescription;
        public CachedLocalizedString LsContinue;
        public CachedLocalizedString LsCancel;


        [Header("Map size limit localisation")]
        public CachedLocalizedString LsMapSize;

        [Header("Mode checklist")]
        public GameObject ModeChecklistContent;
        public GameObject ManualChecksContent;
        
        [Header("Checklist for all modes")]
        public GameObject ModeCheckEachStationHasPlatform;
        public Toggle ModeCheckEachStationHasPlatformToggle;
        public GameObject ModeCheckEachBorderStationHasSink;
        public Toggle ModeCheckEachBorderStationHasSinkToggle;
        public GameObject ModeChecklistNoConsecutiveVisits;
        public Toggle ModeChecklistNoConsecutiveVisitsToggle;
        public GameObject ModeChecklistVisitsStationsValid;
        public Toggle ModeChecklistVisitsStationsValidToggle;
        
        [Header("Checklist Endless mode")]
        public GameObject ModeCheckAtLeastOneConductorOffice;
        public Toggle ModeCheckAtLeastOneConductorOfficeToggle;
        
        [Header("Checklist Timetable mode")]
        public GameObject ModeChecklistContractsContent;
        public Toggle ModeChecklistTrainsToggle;
        
        [Header("Checklist Rush Hour mode")]
        public GameObject ModeChecklistStationsContent;
        public Toggle ModeChecklistStationsToggle;
        public GameObject ModeChecklistTwoStopsContent;
        public Toggle ModeChecklistTwoStopsToggle;
        public GameObject ModeChecklistStationSignsContent;
        public Toggle ModeChecklistStationSignsToggle;
        public GameObject ModeChecklistInitialStationsContent;
        public Toggle ModeChecklistInitialStationsToggle;

        /// <summary>
        /// Set for the whole of RefreshFields so that a nested refresh returns at once and
        /// OnAnyFieldUpdate does not write widget values back into the definition while the widgets
        /// are being filled.
        /// </summary>
        private bool refreshingFields;
        /// <summary>
        /// Captured once in Awake; numeric fields switch between this and the error colour as they
        /// fail or pass parsing.
        /// </summary>
        private Color defaultTextFieldBackground;
        /// <summary>
        /// Taken from the first text child of ErrorMessage, so an invalid field's background
        /// matches the error message's text colour.
        /// </summary>
        private Color erroneousTextFieldBackground;
        /// <summary>
        /// Inclusive bounds for width and height; ValidateMapSize clamps to them and the
        /// placeholders display them.
        /// </summary>
        private const int minMapSize = 3;
        private const int maxMapSize = 350;
        /// <summary>
        /// Bounds for the rush hour train enter timeout stepper; stepping past either end wraps to
        /// the other end.
        /// </summary>
        private TimeSpan minWavesTimeValue = TimeSpan.FromMinutes(1);
        private TimeSpan maxWavesTimeValue = TimeSpan.FromHours(1);
        /// <summary>
        /// Working copy of the definition's TrainEnterTimeout; the stepper changes this value first
        /// and then writes it back to the definition.
        /// </summary>
        private TimeSpan waveTrainEnterTimeout;

        /// <summary>
        /// Null-safe check along the whole Deps chain; levelDefinition below dereferences the same
        /// chain without checks, so it only has meaning once this is true.
        /// </summary>
        private bool LevelInitialized => Deps?.LevelController?.CurrentLevel != null;
        private LevelDefinition levelDefinition => Deps.LevelController.CurrentLevel.LevelDefinition;
        /// <summary>
        /// Dropdown index 0 maps to Score and 1 to Economy; every other index, including 2, maps to
        /// RushHour. RefreshFields applies the reverse mapping.
        /// </summary>
        private ScoringModel Mode => ModeDropdown.value switch
        {
            0 => ScoringModel.Score,
            1 => ScoringModel.Economy,
            _ => ScoringModel.RushHour,
        };

        protected override void Awake()
        {
            base.Awake();
            // Both numeric fields share this background as their normal colour.
            defaultTextFieldBackground = StartingMoneyField.image.color;
            erroneousTextFieldBackground = ErrorMessage.GetComponentsInChildren<TextMeshProUGUI>().First().color;
            
            // Fills the width and height placeholders with the localized size hint, formatted with
            // 3 and 350.
            LsMapSize.FillLocalizedString(s => WidthPlaceholderText.text = s, minMapSize, maxMapSize);
            LsMapSize.FillLocalizedString(s => HeightPlaceholderText.text = s, minMapSize, maxMapSize);
        }

        protected override void OnShow()
        {
            // Values are refreshed before visibility, and the visibility pass also resets the save
            // button and recomputes the score text.
            RefreshFields();
            ControlUIVisibility();
        }

        private void RefreshFields()
        {
            // Re-entry guard; any nested call does nothing until the flag is cleared at the end.
            if (refreshingFields) return;
            refreshingFields = true;

            if (LevelInitialized)
            {
                var mapWidth = Deps.GameGrid.ColumnsCount();
                var mapHeight = Deps.GameGrid.RowsCount();
                IdField.text = levelDefinition.Uuid;
                // Shown as rows x columns, so a grid with 20 rows and 30 columns reads "20x30".
                SizeField.text = $"{mapHeight}x{mapWidth}";
                NameField.SetTextWithoutNotify(levelDefinition.Name);
                BuildingEnabledToggle.SetIsOnWithoutNotify(levelDefinition.UnrestrictedBuildingEnabled);
                StartingMoneyField.SetTextWithoutNotify(levelDefinition.InitialScore.ToString());
                // Uses the reverse of the Mode property's mapping, so Score selects 0, Economy 1
                // and RushHour 2. The WithoutNotify setters keep these writes from firing change
                // handlers.
                ModeDropdown.SetValueWithoutNotify(levelDefinition.ScoringModel switch
                {
                    ScoringModel.Score => 0,
                    ScoringModel.Economy => 1,
                    ScoringModel.RushHour => 2,
                });
                InventoryToggle.SetIsOnWithoutNotify(levelDefinition.HasInventory);

                PerfectTimeField.SetTextWithoutNotify(levelDefinition.PerfectScore.ToString());
                // A null timeout is shown as 5 minutes, the same value ChangeMode assigns on
                // entering RushHour. Only the Hours and Minutes parts are formatted, so 90 minutes
                // would read "01:30".
                waveTrainEnterTimeout = levelDefinition.TrainEnterTimeout ?? TimeSpan.FromMinutes(5);
                WaveTrainEnterTimeoutField.text =
                    $"{waveTrainEnterTimeout.Hours:D2}:{waveTrainEnterTimeout.Minutes:D2}";

                Difficulty.SetValueWithoutNotify(levelDefinition.Difficulty);

                ShowScreenshot();
            }
            else
            {
                // No level is loaded: only the name is prefilled, with the localized default level
                // name.
                NameField.SetTextWithoutNotify(Deps.LocalizationController.NewLevelName);

                // Show keyboard when showing the settings menu for the first time and no map is loaded
                // Editor close/open is filtered out using the MainMenuShown flag
                if (!Deps.MenuController.MainMenuShown)
                {
                    NameField.ActivateInputField();
                }
            }

            refreshingFields = false;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // The checklist container is hidden whenever no level is loaded, so this early return
            // also keeps the checks below away from an empty editor.
            if (!ModeChecklistContent.activeSelf) return;

            var stations = Deps.StationRepository.GetStations();

            // Deferred query: each Count or All below enumerates the stations again.
            var borderStations = stations
                .Where(station => station.BorderStation);

            var contracts = Deps.ContractController.Contracts;
            if (ModeChecklistContractsContent.activeSelf)
            {
                // Timetable (Score) check: passes as soon as any contract exists.
                ModeChecklistTrainsToggle.isOn = contracts.Count > 0;
            }
            if (ModeChecklistTwoStopsContent.activeSelf)
            {
                // Passes when at least one contract visits exactly two distinct stations, every
                // visit's station exists and may be initial, and the first and last visits are at
                // border stations. For example, a schedule A, B, A with A a border station and
                // both stations allowed as initial passes.
                ModeChecklistTwoStopsToggle.isOn = contracts.Any(contract =>
                {
                    var schedule = contract.Schedule
                        .Select(visit => visit.Station)
                        .Distinct();

                    if (schedule.Count() == 2)
                    {
                        return contract.Schedule.All(visit => visit.Station != null && visit.Station.MayBeInitial) &&
                               contract.Schedule.First().Station.BorderStation &&
                               contract.Schedule.Last().Station.BorderStation;
                    }
                    return false;
                });
            }
            if (ModeChecklistStationsContent.activeSelf)
            {
                // Passes when at least one border station exists.
                ModeChecklistStationsToggle.isOn = borderStations.Count() > 0;
            }
            if (ModeChecklistStationSignsContent.activeSelf)
            {
                // All returns true on an empty sequence, so with no border stations this check
                // passes while the stations check above fails.
                ModeChecklistStationSignsToggle.isOn = borderStations.All(station => station.StationSign != null);
            }
            if (ModeChecklistInitialStationsContent.activeSelf)
            {
                // Every border station that may be initial must appear in at least one contract's
                // schedule; if there is none, the check passes vacuously.
                ModeChecklistInitialStationsToggle.isOn = borderStations
                    .Where(station => station.MayBeInitial)
                    .All(initialBorderStation => contracts.Any(contract =>
                        contract.Schedule.Any(visit => visit.Station == initialBorderStation)));
            }
            
            // visits flattens all schedules into one list, and firstVisits holds the origin of
            // each contract's first leg. Both are built on every update while the checklist is
            // visible.
            var visits = contracts.Select(contract => contract.Schedule).SelectMany(schedule => schedule).ToList();
            var firstVisits = contracts.Select(contract => contract.Legs[0].Origin).ToList();
            if (ModeChecklistVisitsStationsValid.activeSelf)
            {
                // Fails if any visit has no station, or if its station's name is not reported by
                // the station repository.
                ModeChecklistVisitsStationsValidToggle.isOn = visits.All(visit => 
                    visit.Station != null && Deps.StationRepository.ContainStation(visit.Station.Name));
            }
            if (ModeCheckEachStationHasPlatform.activeSelf)
            {
                // Visits without a station are skipped here because the check above already
                // reports them. Every remaining visit's station needs at least one track assigned
                // as a platform.
                ModeCheckEachStationHasPlatformToggle.isOn = visits
                    .Where(visit => visit.Station != null)
                    .All(visit => visit.Station.Tracks.Values.Count(track => track.IsAssignedAsPlatform) > 0);
            }
            if (ModeCheckEachBorderStationHasSink.activeSelf)
            {
                // Only the stations of first-leg origins are checked: each needs a platform track
                // that also has a sink. Null origins and null stations are filtered out first.
                ModeCheckEachBorderStationHasSinkToggle.isOn = firstVisits
                    .Where(visit => visit?.Station != null)
                    .Select(visit => visit.Station)
                    .All(station => station.Tracks.Values.Any(track => track.IsAssignedAsPlatform && track.HasSink));
            }
            
            if (ModeChecklistNoConsecutiveVisits.activeSelf)
            {
                // Fails when, in any contract, two adjacent visits use the same non-null platform.
                // The break leaves only the inner loop, but the flag stays set for the rest of the
                // contracts.
                var twoSuccessiveVisits = false;
                foreach (var contract in contracts)
                {
                    var schedule = contract.Schedule.ToList();
                    
                    for (var i = 1; i < schedule.Count; i++)
                    {
                        if (schedule[i].Platform != null && 
                            schedule[i-1].Platform != null && 
                            schedule[i].Platform == schedule[i-1].Platform)
                        {
                            twoSuccessiveVisits = true;
                            break;
                        }
                    }
                }

                ModeChecklistNoConsecutiveVisitsToggle.isOn = !twoSuccessiveVisits;
            }
            
            if (ModeCheckAtLeastOneConductorOffice.activeSelf)
            {
                // Unlike the other toggles, this one is set without firing its change event.
                ModeCheckAtLeastOneConductorOfficeToggle.SetIsOnWithoutNotify(Deps.PlaceableController
                    .GetPlaceablesOfType<ConductorOfficePlaceable>().Any());
            }
        }

        private void ShowScreenshot()
        {
            // Loads the stored screenshot texture for the current definition; this runs on refresh
            // and after a save started by CaptureScreenshot completes.
            ImageView.Image.texture = Deps.StorageController.LevelScreenshot(levelDefinition);
            ImageView.Refresh();
        }

        private void ControlUIVisibility()
        {
            // Every pass restores the "save" label and interactivity, including passes triggered
            // by field edits.
            ResetSaveButtonNow();
            // No level: only the size inputs, the name, the create button and the size warning
            // remain; every level-dependent row is hidden.
            if (!LevelInitialized)
            {
                WidthFieldContent.SetActive(true);
                HeightFieldContent.SetActive(true);
                CreateButton.gameObject.SetActive(true);
                MapSizeWarning.SetActive(true);
                IdContent.SetActive(false);
                MapSizeContent.SetActive(false);
                ModeContent.SetActive(false);
                InventoryContent.SetActive(false);
                StartingMoneyContent.SetActive(false);
                PerfectTimeFieldContent.SetActive(false);
                DifficultyContent.SetActive(false);
                PerfectScoreHolder.SetActive(false);
                ComputedScore.gameObject.SetActive(false);
                ScreenshotContent.SetActive(false);
                SaveButton.gameObject.SetActive(false);
                WaveTrainEnterTimeoutContent.SetActive(false);
                MapWikiContent.SetActive(false);
                ModeChecklistContent.SetActive(false);
                return;
            }

            // Level loaded: the generic rows are switched on, and the switch below then narrows
            // them per mode. For example, StartingMoneyContent ends hidden in Score and RushHour.
            WidthFieldContent.SetActive(false);
            HeightFieldContent.SetActive(false);
            CreateButton.gameObject.SetActive(false);
            MapSizeWarning.SetActive(false);
            IdContent.SetActive(true);
            MapSizeContent.SetActive(true);
            ModeContent.SetActive(true);
            StartingMoneyContent.SetActive(true);
            PerfectTimeFieldContent.SetActive(true);
            DifficultyContent.SetActive(true);
            ComputedScore.gameObject.SetActive(true);
            PerfectScoreHolder.SetActive(true);
            ScreenshotContent.SetActive(true);
            SaveButton.gameObject.SetActive(true);
            MapWikiContent.SetActive(true);
            ModeChecklistContent.SetActive(true);

            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    StartingMoneyContent.SetActive(false);
                    PerfectScoreHolder.SetActive(true);
                    // Computed score is 10 points per scheduled visit across all contracts; 3
                    // contracts with 4 visits each give "120". FillComputedScore copies this value
                    // into the perfect score field.
                    ComputedScore.text = Deps.ContractController.Contracts
                        .SelectMany(contract => contract.Schedule)
                        .Count() * 10 + "";
                    InventoryContent.SetActive(true);
                    WaveTrainEnterTimeoutContent.SetActive(false);
                    
                    ModeChecklistStationsContent.SetActive(false);
                    ModeChecklistContractsContent.SetActive(true);
                    ModeChecklistTwoStopsContent.SetActive(false);
                    ModeChecklistStationSignsContent.SetActive(false);
                    ModeChecklistInitialStationsContent.SetActive(false);
                    ManualChecksContent.SetActive(false);
                    ModeCheckAtLeastOneConductorOffice.SetActive(false);
                    break;
                // Economy shows starting money and the conductor office check, and hides the
                // inventory and timetable checks.
                case ScoringModel.Economy:
                    StartingMoneyContent.SetActive(true);
                    PerfectScoreHolder.SetActive(false);
                    InventoryContent.SetActive(false);
                    WaveTrainEnterTimeoutContent.SetActive(false);

                    ModeChecklistStationsContent.SetActive(false);
                    ModeChecklistContractsContent.SetActive(false);
                    ModeChecklistTwoStopsContent.SetActive(false);
                    ModeChecklistStationSignsContent.SetActive(false);
                    ModeChecklistInitialStationsContent.SetActive(false);
                    ManualChecksContent.SetActive(false);
                    ModeCheckAtLeastOneConductorOffice.SetActive(true);
                    break;
                // RushHour shows the timeout stepper, the station-related checks and the manual
                // checks list.
                case ScoringModel.RushHour:
                    StartingMoneyContent.SetActive(false);
                    PerfectScoreHolder.SetActive(false);
                    InventoryContent.SetActive(false);
                    WaveTrainEnterTimeoutContent.SetActive(true);
                    
                    ModeChecklistStationsContent.SetActive(true);
                    ModeChecklistContractsContent.SetActive(false);
                    ModeChecklistTwoStopsContent.SetActive(true);
                    ModeChecklistStationSignsContent.SetActive(true);
                    ModeChecklistInitialStationsContent.SetActive(true);
                    ManualChecksContent.SetActive(true);
                    ModeCheckAtLeastOneConductorOffice.SetActive(false);
                    break;
            }
        }

        [UsedImplicitly]
        public void OnAnyFieldUpdate()
        {
            // Visibility and name sanitizing run even while refreshing or with no level loaded;
            // only the writes into the definition are guarded.
            ControlUIVisibility();

            NameField.text = StringUtils.SanitizeLevelName(NameField.text);
            if (refreshingFields || !LevelInitialized) return;

            var hasErrors = false;

            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    var perfectScore = PerfectTimeField.text;
                    // The parse writes straight into the definition. A failed int.TryParse stores
                    // 0, so the text "12a" sets PerfectScore to 0 and turns the field to the error
                    // colour.
                    hasErrors |= !int.TryParse(perfectScore, out levelDefinition.PerfectScore);
                    PerfectTimeField.image.color =
                        hasErrors ? erroneousTextFieldBackground : defaultTextFieldBackground;
                    break;
                case ScoringModel.Economy:
                    var startingMoney = StartingMoneyField.text;
                    // Same pattern for the Economy starting money; RushHour has no parsed field,
                    // so hasErrors stays false and the error message is hidden.
                    hasErrors |= !int.TryParse(startingMoney, out levelDefinition.InitialScore);
                    StartingMoneyField.image.color =
                        hasErrors ? erroneousTextFieldBackground : defaultTextFieldBackground;
                    break;
            }

            ErrorMessage.SetActive(hasErrors);

            // Does nothing unless the inventory toggle differs from the definition's HasInventory.
            UpdateInventoryEnabled();

            // Difficulty and name are copied on every edit, and both flags below are forced to
            // true.
            levelDefinition.Difficulty = Difficulty.value;
            levelDefinition.Name = NameField.text;
            levelDefinition.ConfirmEachContract = true;
            levelDefinition.SaveLoadPossible = true;
        }

        public void OnModeChanged()
        {
            // A dropdown value that already matches the level's mode is a no-op, so putting the
            // dropdown back to the current mode opens no dialog.
            if (Mode == levelDefinition.ScoringModel)
            {
                return;
            }

            Game.Hud.Modals.GenericModal.ModalDialogBuilder resetDialog = ModalDialogUiController.CreateTopmostModalDialog();

            // The dialog text is chosen by the mode being left, not by the mode being chosen.
            switch (levelDefinition.ScoringModel)
            {
                case ScoringModel.Score:
                    resetDialog
                        .WithTitle(LsResearchReset)
                        .WithText(LsResearchResetDescription);
                    break;
                case ScoringModel.Economy:
                    resetDialog
                        .WithTitle(LsInventoryAndResearchReset)
                        .WithText(LsInventoryAndResearchResetDescription);
                    break;
                case ScoringModel.RushHour:
                    resetDialog
                        .WithTitle(LsInventoryAndResearchAndRushHourReset)
                        .WithText(LsInventoryAndResearchAndRushHourResetDescription);
                    break;
            }

            // Continue applies ChangeMode. Cancel writes the current mode's enum integer back to
            // the dropdown.
            resetDialog
                .WithButton(LsContinue, ChangeMode)
                .WithButton(LsCancel, () => ModeDropdown.value = (int)levelDefinition.ScoringModel)
                .Show();
        }

        private void ChangeMode()
        {
            // Stored first because ApplyModeDefaults below reads levelDefinition.ScoringModel.
            levelDefinition.ScoringModel = Mode;

            switch (Mode)
            {
                // Score: research reset, starting money zeroed, no contracts, not endless,
                // inventory on, building restricted.
                case ScoringModel.Score:
                    ResetResearch(Mode);
                    levelDefinition.InitialScore = 0;
                    levelDefinition.Endless = false;
                    levelDefinition.ContractsEnabled = false;
                    levelDefinition.HasInventory = true;
                    levelDefinition.UnrestrictedBuildingEnabled = false;
                    break;
                // Economy: research reset, inventory cleared and disabled, perfect score zeroed,
                // endless with contracts and unrestricted building.
                case ScoringModel.Economy:
                    ResetResearch(Mode);
                    Deps.InventoryController.Clear();
                    levelDefinition.PerfectScore = 0;
                    levelDefinition.Endless = true;
                    levelDefinition.ContractsEnabled = true;
                    levelDefinition.HasInventory = false;
                    levelDefinition.UnrestrictedBuildingEnabled = true;
                    break;
                // RushHour: trains are converted to a waves schedule, the timeout returns to 5
                // minutes, wave onset settings return to default, and regional contracts are
                // rejected.
                case ScoringModel.RushHour:
                    ResetResearch(Mode);
                    Deps.InventoryController.Clear();
                    levelDefinition.InitialScore = 0;
                    levelDefinition.Endless = true;
                    levelDefinition.ContractsEnabled = false;
                    levelDefinition.HasInventory = true;
                    Deps.Timetable.ConvertTrainsToWavesSchedule();
                    levelDefinition.TrainEnterTimeout = TimeSpan.FromMinutes(5);
                    Deps.EditorController.WaveOnsetConfigController.ResetToDefault();
                    levelDefinition.UnrestrictedBuildingEnabled = true;

                    Deps.ContractController.RejectRegionalContracts();
                    break;
            }

            // Runs after the mode-specific steps. Listeners are then notified of the mode and
            // inventory change, and finally the widgets and visibility are rebuilt so they show
            // the new values.
            Deps.ContractController.ApplyModeDefaults(levelDefinition.ScoringModel);
            Deps.EventManager.TriggerEditorGameModeChanged();
            Deps.EventManager.TriggerInventoryPresenceChanged();

            RefreshFields();
            ControlUIVisibility();
        }

        public void OnInventoryToggled()
        {
            // Turning the inventory on applies at once. Turning it off asks first because it
            // clears the inventory; Cancel puts the toggle back without firing this handler again.
            if (InventoryToggle.isOn)
            {
                UpdateInventoryEnabled();
            }
            else
            {
                ModalDialogUiController.CreateTopmostModalDialog()
                    .WithTitle(LsInventoryReset)
                    .WithText(LsInventoryResetTurnedOff)
                    .WithButton(LsContinue, UpdateInventoryEnabled)
                    .WithButton(LsCancel, () => InventoryToggle.SetIsOnWithoutNotify(true))
                    .Show();
            }
        }

        private void UpdateInventoryEnabled()
        {
            // No-op when the definition already matches the toggle. Otherwise the inventory is
            // cleared only when it is being turned off, and the presence event fires either way.
            if (levelDefinition.HasInventory == InventoryToggle.isOn)
            {
                return;
            }

            if (!InventoryToggle.isOn)
            {
                Deps.InventoryController.Clear();
            }

            levelDefinition.HasInventory = InventoryToggle.isOn;
            Deps.EventManager.TriggerInventoryPresenceChanged();
        }

        public void FillComputedScore()
        {
            // Copies the computed score text; the value reaches the definition only when
            // OnAnyFieldUpdate parses the field.
            PerfectTimeField.text = ComputedScore.text;
        }

        [UsedImplicitly]
        public void CaptureScreenshot()
        {
            // Saves the level, then reloads the screenshot through the onFinish callback.
            SaveClicked(ShowScreenshot);
        }

        private void SaveClicked(Action onFinish)
        {
            // The save coroutine starts first. The label then switches to "saving" and the button
            // is disabled until ResetSaveButton restores it.
            StartCoroutine(Deps.EditorController.Save(asNew: false, onFinish: onFinish));


            LsSavingText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = false;

            StartCoroutine(ResetSaveButton());
        }

        public void SaveClicked()
        {
            SaveClicked(null);
        }

        private IEnumerator ResetSaveButton()
        {
            // Waits until the editor controller no longer reports a save in progress, then shows
            // "saved" for 2 seconds before restoring the normal button.
            yield return new WaitUntilWithTimeout(() => !SavingInProgress());

            LsSavedText.FillLocalizedString(s => SaveButtonText.text = s);
            yield return new WaitForSeconds(2);

            ResetSaveButtonNow();
        }

        private bool SavingInProgress()
        {
            return Deps.EditorController.SavingInProgress;
        }

        private void ResetSaveButtonNow()
        {
            LsSaveText.FillLocalizedString(s => SaveButtonText.text = s);
            SaveButton.interactable = true;
        }

        public void GenerateNewId()
        {
            // A new random GUID is stored in the definition and shown in the id field together.
            IdField.text = levelDefinition.Uuid = Guid.NewGuid().ToString();
        }

        public void CreateButtonClicked()
        {
            // Creation is ignored while height, width or name is empty.
            if (HeightField.text == string.Empty || WidthField.text == string.Empty || NameField.text == string.Empty)
            {
                return;
            }

            StartCoroutine(CreateMap());
        }

        public void ValidateMapSize()
        {
            if (HeightField.text != string.Empty)
            {
                var height = int.Parse(HeightField.text);
                // Clamped into [3, 350]: 500 becomes 350 and 1 becomes 3, and the clamped value is
                // written back into the field.
                height = Math.Max(Math.Min(height, maxMapSize), minMapSize);
                HeightField.text = "" + height;
            }

            if (WidthField.text != string.Empty)
            {
                var width = int.Parse(WidthField.text);
                width = Math.Max(Math.Min(width, maxMapSize), minMapSize);
                WidthField.text = "" + width;
            }
        }

        private IEnumerator CreateMap()
        {
            // Parses the size fields; CreateButtonClicked has already checked that they are not
            // empty.
            var height = int.Parse(HeightField.text);
            var width = int.Parse(WidthField.text);

            // Waits until the empty level exists. Only after that does levelDefinition refer to
            // the new level, so the name is set here and the panel then switches to the
            // loaded-level layout.
            yield return Deps.EditorController.StartEmptyLevel(height, width);

            levelDefinition.Name = StringUtils.SanitizeLevelName(NameField.text);

            Show();
            RefreshFields();
            ControlUIVisibility();
        }

        private void ResetResearch(ScoringModel currentScoringModel)
        {
            // Clears the level's stored research state, then resets the research controller, seeds
            // defaults for the given mode and application version, and notifies listeners.
            Deps.LevelController.CurrentLevel.ResearchState = null;
            Deps.ResearchController.Reset();
            Deps.ResearchController.InitDefaults(currentScoringModel, Deps.ApplicationVersion);
            Deps.EventManager.TriggerStartingResearchStateChanged();
        }

        public void TrainEnterTimeoutIncreaseClicked()
        {
            // At or above 60 minutes the value wraps to 1 minute; otherwise it grows by one
            // minute, so 5 becomes 6 and 60 becomes 1. RefreshFields then redraws the display.
            if (waveTrainEnterTimeout >= maxWavesTimeValue)
            {
                waveTrainEnterTimeout = minWavesTimeValue;
            }
            else
            {
                waveTrainEnterTimeout = waveTrainEnterTimeout + TimeSpan.FromMinutes(1);
            }

            levelDefinition.TrainEnterTimeout = waveTrainEnterTimeout;

            RefreshFields();
        }

        public void TrainEnterTimeoutDecreaseClicked()
        {
            // At or below 1 minute the value wraps to 60 minutes; otherwise it drops by one
            // minute.
            if (waveTrainEnterTimeout <= minWavesTimeValue)
            {
                waveTrainEnterTimeout = maxWavesTimeValue;
            }
            else
            {
                waveTrainEnterTimeout = waveTrainEnterTimeout - TimeSpan.FromMinutes(1);
            }

            levelDefinition.TrainEnterTimeout = waveTrainEnterTimeout;

            RefreshFields();
        }

        public void OpenWiki()
        {
            // Hands off to the social links service to open the editor wiki.
            Deps.SocialLinks.OpenEditorWiki();
        }
    }
}
