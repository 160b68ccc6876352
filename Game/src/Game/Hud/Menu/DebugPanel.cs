/*
 * Implements an in-game debug panel whose handlers call straight into the shared Deps services:
 * cheats that grant money or research, time and story skips, music controls, save helpers, test
 * contract generation and a station search. Awake hooks two input actions, one that opens the
 * panel unless the main menu is shown and one that writes three screenshots, and OnDestroy unhooks
 * them. OnShow copies current settings into the controls once, while OnUiUpdate keeps the cheat
 * indicators and music slider in step every update. The station search keeps its result list and a
 * live enumerator in fields so StationNameChanged and NextStationClicked can cycle through
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.ConductorOffice;
using Game.Building.DispatcherOffice;
using Game.Building.Office;
using Game.Building.SurveyOffice;
using Game.Context;
using Game.Controller;
using Game.Railroad;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Game.Hud.Menu {
    
    public class DebugPanel : AbstractUiView {
        
        public Toggle AutosaveEnabled;

        public Toggle SnapshotPlayerLog;

        public GameObject CheatingWarning;

        public GameObject CheatedInfo;

        public Slider MusicIntensity;

        public CustomInputField stationName;

        /// <summary>
        /// Latest station search matches, sorted by grid position; replaced as a whole on each new
        /// search rather than modified in place.
        /// </summary>
        List<Station> stationSearchResult = new List<Station>();

        /// <summary>
        /// List&lt;T&gt;.Enumerator is a struct, so it lives in a field to keep its position
        /// between NextStationClicked calls; each MoveNext advances the stored copy.
        /// </summary>
        private List<Station>.Enumerator stationSearchResultEnumerator;

        protected override void Awake() {
            base.Awake();
            // Starts the enumerator over the initial empty list, so NextStationClicked before any
            // search finds nothing and returns.
            stationSearchResultEnumerator = stationSearchResult.GetEnumerator();
            // Both handlers are removed in OnDestroy; without that the input actions would keep
            // calling into a destroyed panel.
            Deps.InputActions.UiControls.ShowDebugPanel.performed += OnShowDebugPanel;
            Deps.InputActions.ScreenshotControls.TakeScreenshot.performed += TakeScreenshot;
        }

        private void OnDestroy() {
            Deps.InputActions.UiControls.ShowDebugPanel.performed -= OnShowDebugPanel;
            Deps.InputActions.ScreenshotControls.TakeScreenshot.performed -= TakeScreenshot;
        }

        private void OnShowDebugPanel(InputAction.CallbackContext callbackContext) {
            // The debug shortcut does nothing while the main menu is open.
            if (Deps.MenuController.MainMenuShown) {
                return;
            }

            Deps.GameButtons.ShowDebugPanel();
        }

        protected override void OnShow() {
            // Assigning isOn directly raises the toggle's change event, unlike the WithoutNotify
            // setters used for the other two controls.
            AutosaveEnabled.isOn = ((GameController)Deps.GameController).AutosaveEnabled;
            SnapshotPlayerLog.SetIsOnWithoutNotify(PlayerSettings.HasSnapshotPlayerLog());
            MusicIntensity.SetValueWithoutNotify(Deps.MusicController.Intensity);
        }

        protected override void OnUiUpdate() {
            // Exactly one of the two objects is active: the warning before any cheat is recorded,
            // the info after.
            CheatingWarning.SetActive(!Deps.GameControllers.Wallet.HasCheated);
            CheatedInfo.SetActive(Deps.GameControllers.Wallet.HasCheated);
            // Resynced every update without notify so the slider follows the controller without
            // calling MusicIntensityChanged, which would set an override.
            MusicIntensity.SetValueWithoutNotify(Deps.MusicController.Intensity);
        }

        public void AutosaveEnabledChanged() {
            ((GameController)Deps.GameController).AutosaveEnabled = AutosaveEnabled.isOn;
        }

        public void SnapshotPlayerLogChanged() {
            PlayerSettings.SetSnapshotPlayerLog(SnapshotPlayerLog.isOn);
        }

        public void OpenSavesDirectoryClicked() {
            Deps.StorageController.OpenSavesDirectory();
        }

        /// <summary>
        /// Each cheat handler records cheating before granting, so the next OnUiUpdate swaps the
        /// warning for the cheated info.
        /// </summary>
        public void MoneyClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.Plus(10000);
        }

        public void MegaMoneyClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.Plus(100000);
        }

        public void ResearchPrimaryClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.AddResearchPointsPrimary(10);
        }

        public void ResearchSecondaryClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.GameControllers.Wallet.AddResearchPointsSecondary(10);
        }

        public void ResearchAllClicked() {
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.ResearchController.ResearchAll();
        }

        /// <summary>
        /// Writes three files, each named by the current time in yyyy-MM-dd_HH-mm-ss format plus a
        /// suffix: a normal capture, a double-size capture (superSize 2), and a 3840x2160 capture
        /// made by ScreenshotController.
        /// </summary>
        private void TakeScreenshot(InputAction.CallbackContext callbackContext) {
            ScreenCapture.CaptureScreenshot(Deps.StorageController.GetScreenshotPath($"{System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")} ScreenshotWithUINormalSize"));
            ScreenCapture.CaptureScreenshot(Deps.StorageController.GetScreenshotPath($"{System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")} ScreenshotWithUIDoubleSize"), 2);
            Deps.ScreenshotController.CaptureScreenshot(Deps.StorageController.GetScreenshotPath($"{System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss")} ScreenshotWithoutUI4K"), 1, 3840, 2160);
        }

        /// <summary>
        /// Tops secondary research points up to 3 only when tier requirements are not yet ignored,
        /// fewer than 3 points are held and neither listed research is done; for example 1 point
        /// held adds 3 - 1 = 2. It then records cheating and sets IgnoreTierRequirements, so later
        /// calls skip the top-up.
        /// </summary>
        public void UnlockAllTiersClicked() {
            if (!Deps.ResearchController.IgnoreTierRequirements
                && Deps.GameControllers.Wallet.ResearchPointsSecondary < 3
                && !Deps.ResearchController.HasResearched(ResearchController.Research.FreightAdvancedContracts)
                && !Deps.ResearchController.HasResearched(ResearchController.Research.RegionalContracts)) {
                var missingResearchPoints = 3 - Deps.GameControllers.Wallet.ResearchPointsSecondary;
                Deps.GameControllers.Wallet.AddResearchPointsSecondary(missingResearchPoints);
            }
            Deps.GameControllers.Wallet.RecordCheating();
            Deps.ResearchController.IgnoreTierRequirements = true;
        }

        public void StationNameChanged() {
            // Empty or whitespace-only input returns early and keeps the previous results and
            // enumerator position.
            if (string.IsNullOrWhiteSpace(stationName.InputField.text)) {
                return;
            }

            // Matches names case-insensitively by prefix, then orders by grid x and then y, with a
            // missing GridPoint counted as 0 so such stations sort with coordinate 0.
            stationSearchResult = Deps.StationRepository.GetStations()
                                          .Where(s => s.LocalizedName.ToLower().StartsWith(stationName.InputField.text.ToLower()))
                                          .OrderBy(s => s.GridPoint?.x ?? 0)
                                          .ThenBy(s => s.GridPoint?.y ?? 0).ToList();
            // A fresh enumerator is needed because the old one belongs to the replaced list; the
            // first match, if any, is focused right away.
            stationSearchResultEnumerator = stationSearchResult.GetEnumerator();
            if (stationSearchResultEnumerator.MoveNext()) {
                Deps.CameraController.FocusToStation(stationSearchResultEnumerator.Current);
            }
        }

        /// <summary>
        /// Cycles through the results and wraps around: with matches A and B, after a search
        /// focuses A, clicks give B, then A again.
        /// </summary>
        public void NextStationClicked() {
            if (!stationSearchResultEnumerator.MoveNext()) {
                // On reaching the end the enumerator is restarted; if the list is empty the second
                // MoveNext also fails and nothing is focused.
                stationSearchResultEnumerator = stationSearchResult.GetEnumerator();
                if (!stationSearchResultEnumerator.MoveNext()) {
                    return;
                }
            }

            Deps.CameraController.FocusToStation(stationSearchResultEnumerator.Current);
        }

        public void MusicIntensityChanged() {
            // The slider value becomes an override until ClearMusicIntensity removes it.
            Deps.MusicController.SetIntensityOverride(MusicIntensity.value, true);
        }

        /// <summary>
        /// Moves game time forward by exactly 15 minutes from the current time.
        /// </summary>
        public void TimeJump() {
            Deps.GameControllers.TimeController.SetTime(Deps.GameControllers.TimeController.CurrentTime.Add(TimeSpan.FromMinutes(15)));
        }

        public void ClearSchedulePresets() {
            Deps.ContractController.ClearPresets();
        }

        public void Autosave() {
            ((GameController)Deps.GameController).ForceAutoSave(null);
        }

        /// <summary>
        /// Clears current tasks and narration before skipping the active chapter.
        /// </summary>
        public void SkipChapter() {
            Deps.GameControllers.TasksController.Clear();
            Deps.NarrationController.Clear();
            Deps.StoryController.SkipActiveChapter();
        }

        public void RecalculateItineraries() {
            Deps.TransportDemandsController.RecalculateItineraries();
        }

        public void ClearMusicIntensity() {
            Deps.MusicController.ClearIntensityOverride();
        }

        public void NextTrack() {
            Deps.MusicController.PlayByName(Deps.MusicController.GetRandomTrackName(), 0);
        }

        public void StopMusic() {
            Deps.MusicController.Stop();
        }

        /// <summary>
        /// Builds five fixed test contracts between five named stations and offers each at its
        /// owning station's conductor office.
        /// </summary>
        public void AddDebugRedContracts() {
            Station dejvice = Deps.StationRepository.GetStationByName("Dejvice");
            Station podbaba = Deps.StationRepository.GetStationByName("Podbaba");
            Station bubny = Deps.StationRepository.GetStationByName("Bubny");
            Station holesovice = Deps.StationRepository.GetStationByName("Holesovice");
            Station masaryk = Deps.StationRepository.GetStationByName("Masaryk Station");
            // If any of the five stations is missing on the current map, nothing is created.
            if (dejvice == null || podbaba == null || bubny == null || holesovice == null || masaryk == null) {
                return;
            }

            // The object initializer sets research awards and penalties that the constructor does
            // not take.
            var c1 = new Contract.Contract(null, dejvice, Contract.TrainType.REG, "1", false, TimeSpan.FromHours(1), 5, null, 100) {
                  PrimaryResearchAward = 0, SecondaryResearchAward = 1,
                  DelayPenalization = 1000, WrongPlatformPenalization = 500
              };
            // Each leg gets its routing from DetermineRouting before it is added to the contract's
            // Legs; the first leg of each contract uses ARRIVE_KEEP with a nonzero time span.
            var c1_leg1 = new Contract.ContractLeg(null, "1/I", c1, Contract.ReuseMode.ARRIVE_KEEP, new(dejvice, true, false), null, new(bubny, false, true), TimeSpan.FromMinutes(3), false);
            c1_leg1.RoutingResult = Deps.ContractController.DetermineRouting(c1_leg1);
            c1_leg1.PaymentPerTrainFixed = 1000;
            c1_leg1.PaymentPerTrainBySpeed = 2000;
            c1.Legs.Add(c1_leg1);
            // The final leg of every contract uses REUSE_EXIT with TimeSpan.Zero.
            var c1_leg2 = new Contract.ContractLeg(null, "1/II", c1, Contract.ReuseMode.REUSE_EXIT, new(bubny, false, false), null, new(podbaba, true, true), TimeSpan.Zero, false);
            c1_leg2.RoutingResult = Deps.ContractController.DetermineRouting(c1_leg2);
            c1_leg2.PaymentPerTrainFixed = 1000;
            c1_leg2.PaymentPerTrainBySpeed = 2000;
            c1.Legs.Add(c1_leg2);
            (Deps.ContractController as Contract.ContractController)?.AddContract(c1);

            var c2 = new Contract.Contract(null, podbaba, Contract.TrainType.REG, "2", false, TimeSpan.FromHours(1), 5, null, 120) {
                  PrimaryResearchAward = 0, SecondaryResearchAward = 1,
                  DelayPenalization = 2000, WrongPlatformPenalization = 400
              };
            var c2_leg1 = new Contract.ContractLeg(null, "2/I", c2, Contract.ReuseMode.ARRIVE_KEEP, new(podbaba, true, false), null, new(holesovice, false, true), TimeSpan.FromMinutes(15), false);
            c2_leg1.RoutingResult = Deps.ContractController.DetermineRouting(c2_leg1);
            c2_leg1.PaymentPerTrainFixed = 2000;
            c2_leg1.PaymentPerTrainBySpeed = 2000;
            c2.Legs.Add(c2_leg1);
            var c2_leg2 = new Contract.ContractLeg(null, "2/II", c2, Contract.ReuseMode.REUSE_EXIT, new(bubny, false, false), null, new(podbaba, true, true), TimeSpan.Zero, false);
            c2_leg2.RoutingResult = Deps.ContractController.DetermineRouting(c2_leg2);
            c2_leg2.PaymentPerTrainFixed = 1000;
            c2_leg2.PaymentPerTrainBySpeed = 2000;
            c2.Legs.Add(c2_leg2);
            (Deps.ContractController as Contract.ContractController)?.AddContract(c2);

            var c3 = new Contract.Contract(null, holesovice, Contract.TrainType.REG, "3", false, TimeSpan.FromHours(1), 5, null, 110) {
                  PrimaryResearchAward = 0, SecondaryResearchAward = 1,
                  DelayPenalization = 1000, WrongPlatformPenalization = 500
              };
            var c3_leg1 = new Contract.ContractLeg(null, "3/I", c3, Contract.ReuseMode.ARRIVE_KEEP, new(podbaba, true, false), new(holesovice, false, false), new(masaryk, false, true), TimeSpan.FromMinutes(5), false);
            c3_leg1.RoutingResult = Deps.ContractController.DetermineRouting(c3_leg1);
            c3_leg1.PaymentPerTrainFixed = 500;
            c3_leg1.PaymentPerTrainBySpeed = 500;
            c3.Legs.Add(c3_leg1);
            var c3_leg2 = new Contract.ContractLeg(null, "3/II", c3, Contract.ReuseMode.REUSE_EXIT, new(masaryk, false, false), new(bubny, false, false), new(dejvice, true, true), TimeSpan.Zero, false);
            c3_leg2.RoutingResult = Deps.ContractController.DetermineRouting(c3_leg2);
            c3_leg2.PaymentPerTrainFixed = 500;
            c3_leg2.PaymentPerTrainBySpeed = 1000;
            c3.Legs.Add(c3_leg2);
            (Deps.ContractController as Contract.ContractController)?.AddContract(c3);

            var c4 = new Contract.Contract(null, bubny, Contract.TrainType.REG, "4", false, TimeSpan.FromHours(1), 5, null, 150) {
                  PrimaryResearchAward = 0, SecondaryResearchAward = 1,
                  DelayPenalization = 400, WrongPlatformPenalization = 600
              };
            var c4_leg1 = new Contract.ContractLeg(null, "4/I", c4, Contract.ReuseMode.ARRIVE_KEEP, new(dejvice, true, false), new(bubny, false, false), new(masaryk, false, true), TimeSpan.FromMinutes(10), false);
            c4_leg1.RoutingResult = Deps.ContractController.DetermineRouting(c4_leg1);
            c4_leg1.PaymentPerTrainFixed = 2000;
            c4_leg1.PaymentPerTrainBySpeed = 3000;
            c4.Legs.Add(c4_leg1);
            var c4_leg2 = new Contract.ContractLeg(null, "4/II", c4, Contract.ReuseMode.REUSE_EXIT, new(holesovice, false, false), new(bubny, false, false), new(dejvice, true, true), TimeSpan.Zero, false);
            c4_leg2.RoutingResult = Deps.ContractController.DetermineRouting(c4_leg2);
            c4_leg2.PaymentPerTrainFixed = 3000;
            c4_leg2.PaymentPerTrainBySpeed = 3000;
            c4.Legs.Add(c4_leg2);
            (Deps.ContractController as Contract.ContractController)?.AddContract(c4);

            var c5 = new Contract.Contract(null, masaryk, Contract.TrainType.REG, "5", false, TimeSpan.FromHours(1), 5, null, 60) {
                PrimaryResearchAward = 0, SecondaryResearchAward = 1,
                DelayPenalization = 2000, WrongPlatformPenalization = 1000
                  };
            var c5_leg1 = new Contract.ContractLeg(null, "5/I", c5, Contract.ReuseMode.ARRIVE_KEEP, new(dejvice, true, false), new(bubny, false, false), new(masaryk, false, true), TimeSpan.FromMinutes(5), false);
            c5_leg1.RoutingResult = Deps.ContractController.DetermineRouting(c5_leg1);
            c5_leg1.PaymentPerTrainFixed = 2000;
            c5_leg1.PaymentPerTrainBySpeed = 3000;
            c5.Legs.Add(c5_leg1);
            // Contract 5 alone has three legs, with a middle REUSE_KEEP leg between the
            // ARRIVE_KEEP and REUSE_EXIT legs.
            var c5_leg2 = new Contract.ContractLeg(null, "4/II", c5, Contract.ReuseMode.REUSE_KEEP, new(masaryk, false, false), null, new(holesovice, true, true), TimeSpan.FromMinutes(20), false);
            c5_leg2.RoutingResult = Deps.ContractController.DetermineRouting(c5_leg2);
            c5_leg2.PaymentPerTrainFixed = 3000;
            c5_leg2.PaymentPerTrainBySpeed = 3000;
            c5.Legs.Add(c5_leg2);
            var c5_leg3 = new Contract.ContractLeg(null, "4/III", c5, Contract.ReuseMode.REUSE_EXIT, new(bubny, false, false), null, new(podbaba, true, true), TimeSpan.Zero, false);
            c5_leg3.RoutingResult = Deps.ContractController.DetermineRouting(c5_leg3);
            c5_leg3.PaymentPerTrainFixed = 3000;
            c5_leg3.PaymentPerTrainBySpeed = 3000;
            c5.Legs.Add(c5_leg3);
            (Deps.ContractController as Contract.ContractController)?.AddContract(c5);

            var contracts = new[] { c1, c2, c3, c4, c5 };
            // Indexes conductor-office placeables by station; ToDictionary requires each station
            // to appear at most once, and the indexer below requires every owning station to have
            // such a placeable.
            var redConductorOffices = Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficeOfferedContractsPlaceable>().ToDictionary(p => p.Office.Station);
            foreach (var contract in contracts) {
                Deps.ContractController.Contracts.Add(contract);
                // AddOfferedContract's result is wrapped by AsIEnumerator so it runs as a Unity
                // coroutine on this panel.
                StartCoroutine(redConductorOffices[contract.OwningStation].AddOfferedContract(contract).AsIEnumerator());
            }
        }

        public void GenerateRandomGreenContract() {
            // Uses whichever StationInfoPanelView is found in the scene; nothing happens if none
            // exists, it has no station, or that station has no matching office placeable.
            var stationInfoPanelView = FindObjectOfType<Hud.InGame.InfoPanel.Variants.StationInfoPanelView>();
            if (stationInfoPanelView == null) {
                return;
            }

            var station = stationInfoPanelView.StationInfoPanelModel.Station;
            if (station == null) {
                return;
            }
            
            var offeredContractsPlaceable = Deps.PlaceableController.GetPlaceablesOfType<ConductorOfficeOfferedContractsPlaceable>().FirstOrDefault(p => station == p.Office.Station);
            if (offeredContractsPlaceable == null) {
                return;
            }
            // GenerateOfferedContract is non-public, so it is reached by reflection on the base
            // type and invoked with no arguments; the null-conditional skips the call when no such
            // method is found.
            typeof(OfferedContractsPlaceable).GetMethod("GenerateOfferedContract", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(offeredContractsPlaceable, null);
        }

        public void GenerateRandomRedContract() {
            var stationInfoPanelView = FindObjectOfType<Hud.InGame.InfoPanel.Variants.StationInfoPanelView>();
            if (stationInfoPanelView == null) {
                return;
            }

            var station = stationInfoPanelView.StationInfoPanelModel.Station;
            if (station == null) {
                return;
            }
            
            // Same path as GenerateRandomGreenContract, except it looks for a dispatcher-office
            // placeable.
            var offeredContractsPlaceable = Deps.PlaceableController.GetPlaceablesOfType<DispatcherOfficeOfferedContractsPlaceable>().FirstOrDefault(p => station == p.Office.Station);
            if (offeredContractsPlaceable == null) {
                return;
            }
            typeof(OfferedContractsPlaceable).GetMethod("GenerateOfferedContract", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)?.Invoke(offeredContractsPlaceable, null);
        }

        public void InitHappyPassengers() {
            // ToList materializes the placeables before ForEach, so the loop does not run over the
            // query while they are being destroyed.
            Deps.PlaceableController.GetPlaceablesOfType<SurveyOfficePlaceable>().ToList().ForEach(p => p.Destroy());
            // The existing survey offices are removed even when the DLC is not owned; only
            // rebuilding and enabling depend on ownership.
            if (!Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers)) {
                return;
            }
            // Rebuilding runs as a coroutine, so the enabled flag is set before the offices finish
            // building.
            StartCoroutine(Deps.TransportDemandsController.BuildSurveyOffices());
            Deps.LevelController.StartSettings.HappyPassengersEnabled = true;
        }
    }
}
