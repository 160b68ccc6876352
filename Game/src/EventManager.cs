using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using FMOD.Studio;
using Game;
using Game.Automation;
using Game.Board;
using Game.Building;
using Game.Contract;
using Game.Controller;
using Game.FocusViews;
using Game.GameIcons;
using Game.Hud.InGame.ConfigurationPanel;
using Game.Hud.InGame.PanelControllers;
using Game.Level;
using static Game.Level.StorageController;
using Game.Narrations;
using Game.Placeables;
using Game.Railroad;
using Game.Schedule;
using Game.Story;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Game.Train;
using Game.TransportDemand;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;
using Action = System.Action;

/// <summary>
/// Central hub for two mechanisms. Typed C# events fire synchronously on their Trigger methods.
/// String-named UnityEvents are queued and delivered a frame later through TriggerEvent.
/// </summary>
public class EventManager : MonoBehaviour, IEventManager {

    /// <summary>
    /// A concrete subclass is needed because Unity cannot serialize the generic
    /// UnityEvent&lt;object[]&gt; directly. Arguments travel untyped as object[], so listeners must
    /// cast them back themselves.
    /// </summary>
    [Serializable]
    public class MyUnityEvent : UnityEvent<object[]> {
    }

    // use dictionary for listeners. Use types to reuse single string
    public string NodeClicked => "nodeClicked";
    public string NodeRightClicked => "nodeRightClicked";
    public string StationVisitLogged => "stationVisitLogged";

    public string StationRemoved => "stationRemoved";
    public string PlatformRemoved => "platformRemoved";

    public string TrackBuilt => "TrackBuilt";

    public string TrackAccessoryBuilt => "TrackAccessoryBuilt";
    public string DetailPanelShown => "DetailPanelShown";
    public string TrainSpawned => "trainSpawned";
    public string TrainDirectionChanged => "trainDirectionChanged";
    public string TrainDetached => "trainDetached";
    public string TrainAttached => "trainAttached";
    public string TrainDisposed => "trainDisposed";
    public string TrainPassedPoint => "trainPassedPoint";

    /// <summary>
    /// The key differs from the property name. Code subscribing by literal must use
    /// "trainAtTerminus".
    /// </summary>
    public string TrainScheduleFinished => "trainAtTerminus";

    public string RunThrough => "RunThrough";
    public string OccupiedSegmentEntered => "OccupiedSegmentEntered";

    [Obsolete("Replaced by new event trainDetailsShown, called from train bottom bar")]
    public string TrainDetailShown => "trainDetailShown";

    public string PathCreated => "pathCreated";

    public string PathNotCreated => "pathNotCreated";

    public string PathDeleted => "pathDeleted";
    /// <summary>
    /// The key is "routingDisabled", not the property name.
    /// </summary>
    public string RoutingExited => "routingDisabled";

    public string ShortShunting => "shortShunting";
    public string LevelStarted => "LevelStarted";

    public string LevelCompleted => "LevelCompleted";

    public string LevelFailed => "LevelFailed";
    public string LevelAdded => "LevelAdded";

    public string LevelListUpdated => "LevelListUpdated";
    public string PrimaryExperiencePointAwarded => "PrimaryExperiencePointAwarded";
    public string ResearchComplete => "ResearchComplete";
    public string SelectObjectSelecting => "SelectObjectSelecting";
    public string SelectObjectSelected => "SelectObjectSelected";
    public string NotificationShown => "NotificationShown";

    public string BuildPlaceableItemSelected => "BuildPlaceableItemSelected";
    /// <summary>
    /// Typed events below deliver inside the Trigger call, so handlers run before the Trigger
    /// method returns. With no subscriber, the null-conditional call does nothing.
    /// </summary>
    public event IEventManager.NewContractGeneratedHandler NewContractGenerated;
    /// <summary>
    /// Called when new contract is generated
    /// Emitter: ContractsController when new contract is generated.
    /// Received by: ContractGeneratedNotificationController display notification.
    /// </summary>
    /// <param name="contract">Newly generated contract</param>
    public void TriggerNewContractGenerated(Contract contract) {
        NewContractGenerated?.SafeInvoke(contract);
    }

    public event IEventManager.ContractsLimitReachedHandler ContractsLimitReached;
    /// <summary>
    /// Called when maximum amount of currently available contracts is reached.
    /// Emitter: ContractController
    /// Received: GenerateContractToggle object
    /// </summary>
    public void TriggerContractsLimitReached() {
        ContractsLimitReached?.SafeInvoke();
    }

    public event IEventManager.ContractAcceptedHandler ContractAccepted;
    /// <summary>
    /// Called when contracts is accepted for the first time.
    /// Emitter: ContractController.AcceptContract
    /// Received: ContractsDetailPanel to update UI.
    /// </summary>
    /// <param name="contract"></param>
    public void TriggerContractAccepted(Contract contract) {
        ContractAccepted?.SafeInvoke(contract);
    }

    public event IEventManager.ContractConditionsAcceptedHandler ContractConditionsAccepted;
    /// <summary>
    /// Called when contracts is manually accepted by player. (i.e passenger is accepting the train's schedule)
    /// Emitter: ContractController.AcceptContractConditions
    /// Received: ContractsDetailPanel to update UI.
    /// </summary>
    /// <param name="contract"></param>
    public void TriggerContractConditionsAccepted(Contract contract) {
        ContractConditionsAccepted?.SafeInvoke(contract);
    }

    public event IEventManager.ContractRejectedHandler ContractRejected;
    /// <summary>
    /// Called when the contract gets rejected by either player or the fail condition being met.
    /// Emitter: ContractController.RejectContract (reason:Player rejects) or EventManager.OnContractFail (reason: fail condition met).
    /// Receiver: contractsDetailPanel for updating UI, ContractHistoryPanelController to add new ContractHistoryEntry, and RewardController to remove reward. 
    /// </summary>
    /// <param name="contract">Contract being rejected.</param>
    /// <param name="oldStatus">is used to check if contract was InProgress when it failed</param>
    public void TriggerContractRejected(Contract contract, ContractStatus oldStatus) {
        // oldStatus is the status before rejection. Receivers compare it to tell a running
        // contract that failed from a merely offered one.
        ContractRejected?.SafeInvoke(contract, oldStatus);
    }

    public event IEventManager.BeforeLevelStartedHandler BeforeLevelStarted;
    /// <summary>
    /// Called before level starts. Here you need to build apply data to level like GameState.Instance.Level values.
    /// </summary>
    /// <param name="level"></param>
    public void TriggerBeforeLevelStarted(Level level) {
        BeforeLevelStarted?.SafeInvoke(level);
    }

    public event IEventManager.EditorStartedHandler EditorStarted;
    
    public void TriggerEditorStarted(LevelDefinition levelDefinition) {
        EditorStarted?.SafeInvoke(levelDefinition);
    }

    public event IEventManager.TaskStartedHandler TaskStarted;
    /// <summary>
    /// Called when new task starts.
    /// Emitter: LevelTaskController
    /// Receiver: UiController
    /// </summary>
    /// <param name="task"></param>
    public void TriggerTaskStarted(Task task) {
        TaskStarted?.SafeInvoke(task);
    }
    public event IEventManager.TaskFulfilledHandler TaskFulfilled;
    /// <summary>
    /// Called when task is fulfilled.
    /// Emitter: LevelTaskController
    /// Receiver: Ui.Common.TaskInProgressPanel -> hide task info. Ui.Common.TaskFulfilledNotificationController -> Show notification. 
    /// </summary>
    /// <param name="task"></param>
    public void TriggerTaskFulfilled(Task task) {
        TaskFulfilled?.SafeInvoke(task);
    }
    public event IEventManager.SubTaskFulfilledHandler SubTaskFulfilled;
    /// <summary>
    /// Called when subtask is fulfilled.
    /// Emitter: LevelTaskController
    /// Consumers: SubTasksProgressPanelController -> update info panel.
    /// </summary>
    /// <param name="task"></param>
    public void TriggerSubTaskFulfilled(SubTask task) {
        SubTaskFulfilled?.SafeInvoke(task);
    }

    public event IEventManager.ChapterFinishedHandler ChapterFinished;
    /// <summary>
    /// Called when chapter is finished.
    /// Emitter: StoryManager
    /// Consumers: EndOnPlatform
    /// </summary>
    /// <param name="chapter"></param>
    public void TriggerChapterFinishedHandler(Chapter chapter) {
        ChapterFinished?.SafeInvoke(chapter);
    }

    public event IEventManager.InterlockingChangedHandler InterlockingChanged;

    private bool interlockingChangedPlanned;

    /// <summary>
    /// Coalesces repeated requests: however many calls arrive before the coroutine runs,
    /// subscribers get a single InterlockingChanged notification.
    /// </summary>
    public void TriggerInterlockingChangedInNextFrame() {
        // A request is already pending, so this call folds into it instead of starting a second
        // coroutine.
        if (interlockingChangedPlanned) {
            return;
        }

        // The flag is set right after StartCoroutine; the coroutine's first step is a yield, so it
        // cannot clear the flag before this line runs.
        StartCoroutine(TriggerInterlockingChangedAsync());
        interlockingChangedPlanned = true;
    }

    /// <summary>
    /// Waits for the next physics step, then fires InterlockingChanged once for every request
    /// gathered in the meantime.
    /// </summary>
    private IEnumerator TriggerInterlockingChangedAsync() {
        // Waiting until after FixedUpdate lets every change made during this step finish before
        // listeners read the interlocking state.
        yield return new WaitForFixedUpdate();
        // The flag is cleared before the invoke. A handler that requests another change then
        // schedules a fresh notification instead of being dropped.
        interlockingChangedPlanned = false;
        
        InterlockingChanged?.SafeInvoke();
    }
    
    public event IEventManager.EmptyPrimaryActionHandler EmptyPrimaryAction;
    
    public void TriggerEmptyPrimaryAction() {
        EmptyPrimaryAction?.SafeInvoke();
    }

    public event IEventManager.EmptySecondaryActionHandler EmptySecondaryAction;
    
    public void TriggerEmptySecondaryAction() {
        EmptySecondaryAction?.SafeInvoke();
    }
    
    public event IEventManager.EmptyMiddleActionHandler EmptyMiddleAction;
    
    public void TriggerEmptyMiddleAction() {
        EmptyMiddleAction?.SafeInvoke();
    }

    public event IEventManager.CameraMovedHandler CameraMovedAction;
    
    public void TriggerCameraMovedAction(float distance) {
        CameraMovedAction?.SafeInvoke(distance);
    }
    
    public event IEventManager.CameraZoomedHandler CameraZoomedAction;
    
    public void TriggerCameraZoomed(float distance) {
        CameraZoomedAction?.SafeInvoke(distance);
    }
    
    public event IEventManager.BoardClearedActionHandler BoardCleared;
    
    public void TriggerBoardClearedAction() {
        BoardCleared?.SafeInvoke();
    }
    
    public event IEventManager.CloseAllPanelsActionHandler CloseAllPanels;
    
    public void TriggerCloseAllPanelsAction() {
        CloseAllPanels?.SafeInvoke();
    }

    public event IEventManager.TrainWaitingHandler TrainWaiting;
    /// <summary>
    /// Train waits because:
    /// - unset direction,
    /// - car won't fit,
    /// - node occupied
    /// </summary>
    /// <param name="train"></param>
    public void TriggerTrainWaiting(Train train) {
        TrainWaiting?.SafeInvoke(train);
    }

    public event IEventManager.TrainStoppedHandler TrainStopped;
    /// <summary>
    /// Train ended with no further options
    /// </summary>
    /// <param name="train"></param>
    public void TriggerTrainStopped(Train train, Node at) {
        TrainStopped?.SafeInvoke(train, at);
    }

    public event IEventManager.TrainStoppedAtSignalHandler TrainStoppedAtSignal;
    /// <summary>
    /// Train is stopped at signal
    /// </summary>
    /// <param name="train"></param>
    public void TriggerTrainStoppedAtSignal(Train train, Semaphore stoppedAt, bool movedBefore) { TrainStoppedAtSignal?.SafeInvoke(train, stoppedAt, movedBefore); }
    public event IEventManager.TrainStopReasonsChangedHandler TrainStopReasonsChanged;

    /// <summary>
    /// oldStopReason holds the reasons before the change. sameSignalAsBefore tells whether the
    /// train is still held by the same signal.
    /// </summary>
    public void TriggerTrainStopReasonsChanged(Train train, ISet<StopReason> oldStopReason,
        bool sameSignalAsBefore) {
        TrainStopReasonsChanged?.SafeInvoke(train, oldStopReason, sameSignalAsBefore);
    }

    public event IEventManager.TrainScheduleChangedHandler TrainScheduleChanged;

    /// <summary>
    /// Called when stop in the Train timetable gets changed by changes of departure time or visit's expected duration.
    /// Train schedule itself must be already upated to the new state.
    /// </summary>
    /// <param name="train"></param>
    /// <param name="updatedVisits"></param>
    /// <param name="oldScheduleEnd"></param>
    public void TriggerTrainScheduleChanged(Train train, IEnumerable<StationVisit> updatedVisits,
        TimeSpan? oldScheduleEnd) {
        TrainScheduleChanged.SafeInvoke(train, updatedVisits, oldScheduleEnd);
    }

    public event IEventManager.TrainNotMovingReassuredHandler TrainNotMovingReassured;

    /// <summary>
    /// Train waits because:
    /// - unset direction,
    /// - car won't fit,
    /// - node occupied
    /// </summary>
    /// <param name="train"></param>
    public void TriggerTrainNotMovingReassured(Train train) {
        TrainNotMovingReassured?.SafeInvoke(train);
    }
    public event IEventManager.TrainAddedHandler TrainAdded;

    public void TriggerTrainAdded(Train train) {
        TrainAdded?.SafeInvoke(train);
    }

    public event IEventManager.TrainStationVisitHandler TrainArrivedToStation;
    /// <summary>
    /// Train has arrived to the station for the scheduled visit. Only if the train has already spend minimalDwellTime there.
    /// If the train reaches terminal station, TriggerTrainArrivedToStation is called first, and then TriggerScheduleFinished.
    /// </summary>
    /// <param name="train"></param>
    /// <param name="scheduledVisit"></param>
    public void TriggerTrainArrivedToStation(Train train, StationVisit scheduledVisit) {
        TrainArrivedToStation?.SafeInvoke(train, scheduledVisit);
    }
    
    public event IEventManager.TrainStationVisitHandler TrainDepartedFromStation;
    /// <summary>
    /// Called when train has departed from the station.
    /// </summary>
    /// <param name="train"></param>
    /// <param name="scheduledVisit"></param>
    public void TriggerTrainDepartedFromStation(Train train, StationVisit scheduledVisit) {
        TrainDepartedFromStation?.SafeInvoke(train, scheduledVisit);
    }
    
    public event IEventManager.TimeCycleFinishedHandler TimeCycleFinished;

    public void TriggerTimeCycleFinished() {
        TimeCycleFinished?.SafeInvoke();
    }

    public event Action<Multiplayer.RailRoutePlayer> MultiplayerContextChanged;

    public void TriggerMultiplayerContextChanged(Multiplayer.RailRoutePlayer player) {
        MultiplayerContextChanged?.SafeInvoke(player);
    }

    public event IEventManager.CycleReportReadyHandler CycleReportReady;

    public void TriggerCycleReportReady() {
        CycleReportReady?.SafeInvoke();
    }

    public event IEventManager.NarrationStartedHandler NarrationStarted;

    public void TriggerNarrationStarted(Narration narration) {
        NarrationStarted?.SafeInvoke(narration);
    }

    public event IEventManager.NarrationStoppedHandler NarrationStopped;

    public void TriggerNarrationStopped(Narration narration) {
        NarrationStopped?.SafeInvoke(narration);
    }
    public event IEventManager.TimetableStopChangedHandler TimetableStopChanged;
    /// <summary>
    /// Called  when contents of existing stop gets changed.
    /// </summary>
    /// <param name="train"></param>
    /// <param name="stationVisit"></param>
    public void TriggerTimetableStopChanged(Train train, StationVisit stationVisit) {
        TimetableStopChanged?.SafeInvoke(train, stationVisit);
    }

    public event IEventManager.InventoryCountChangedHandler InventoryCountChanged;
    /// <summary>
    /// Called when inventory is updated by new size(count).
    /// </summary>
    public void TriggerInventoryCountChanged() {
        InventoryCountChanged?.SafeInvoke();
    }

    public event IEventManager.InventoryPresenceChangedHandler InventoryPresenceChanged;
    
    /// <summary>
    /// Called when inventory is updated by new content(items objects).
    /// </summary>
    public void TriggerInventoryPresenceChanged() {
        InventoryPresenceChanged?.SafeInvoke();
    }

    public event IEventManager.ColorPreferenceChangedHandler ColorPreferenceChanged;

    /// <summary>
    /// Called when ColorPreferences in GameState Settings option are changed.
    /// </summary>
    public void TriggerColorPreferenceChanged() {
        ColorPreferenceChanged?.SafeInvoke();
    }

    public event IEventManager.SelectStartedHandler SelectStarted;
    /// <summary>
    /// Triggered when player first show and moves around with SelectObject.
    /// </summary>
    public void TriggerSelectStarted(SelectObject selectObject) {
        SelectStarted?.SafeInvoke(selectObject);
    }
    public event IEventManager.ManuallyAcceptedTrainInStationHandler ManuallyAcceptedTrainInStation;

    public void TriggerManuallyAcceptedTrainInStation(Train train) { ManuallyAcceptedTrainInStation?.SafeInvoke(train); }
    
    public event IEventManager.PlatformBoughtHandler PlatformBought;
    public void TriggerOnPlatformBought(Track platform) { PlatformBought?.SafeInvoke(platform); }

    public event IEventManager.SemaphoreBuiltHandler SemaphoreBuilt;

    /// <summary>
    /// Called at the end of the frame after the semaphore is built.
    /// </summary>
    /// <param name="semaphore">semaphore which was built</param>
    public void TriggerOnSemaphoreBuilt(Semaphore semaphore) { SemaphoreBuilt?.SafeInvoke(semaphore); }

    public event IEventManager.SemaphoreBulldozedHandler SemaphoreBulldozed;

    /// <summary>
    /// Called at the end of the frame after the semaphore is bulldozed.
    /// </summary>
    /// <param name="semaphore">semaphore which was bulldozed</param>
    public void TriggerOnSemaphoreBulldozed(Semaphore semaphore) { SemaphoreBulldozed?.SafeInvoke(semaphore); }

    public event IEventManager.CoachYardBuiltHandler CoachYardBuilt;

    /// <summary>
    /// Called at the end of the frame after the CoachYard is built
    /// </summary>
    /// <param name="coachYard">CoachYard which was built</param>
    public void TriggerCoachYardBuilt(CoachYard coachYard) { CoachYardBuilt?.SafeInvoke(coachYard); }

    public event IEventManager.TunnelBuiltHandler TunnelBuilt;

    /// <summary>
    /// Called at the end of the frame after the tunnel is built.
    /// </summary>
    /// <param name="tunnel"></param>
    public void TriggerTunnelBuilt(Tunnel tunnel) { TunnelBuilt?.SafeInvoke(tunnel); }

    public event IEventManager.LocalizationChangedHandler LocalizationChanged;

    /// <summary>
    /// Called every time new localization is set. FOr listening to only station names see
    /// <ref ref="StationsLocalizationChanged"/>
    /// </summary>
    /// <param name="locale">localization needed for getting current localization for release localized TextMeshPro</param>
    public void TriggerLocalizationChanged(Locale locale) { LocalizationChanged?.SafeInvoke(locale); }

    
    public event IEventManager.StationsLocalizationChangedHandler StationsLocalizationChanged;

    /// <summary>
    /// Called every time new localization for station names is called.
    /// </summary>
    public void TriggerStationsLocalizationChanged() { StationsLocalizationChanged?.SafeInvoke(); }

    public event IEventManager.StartingResearchStateChangedHandler StartingResearchStateChanged;
    public void TriggerStartingResearchStateChanged() { StartingResearchStateChanged?.SafeInvoke(); }
    
    public event IEventManager.WaveStartedHandler OnWaveStarted;
    public void TriggerWaveStarted() { OnWaveStarted?.SafeInvoke(); }
    
    public event IEventManager.BenchmarkOverrideSetHandler BenchmarkOverrideSet;
    public void TriggerBenchmarkOverrideSet() { BenchmarkOverrideSet?.Invoke(); }
    
    public event IEventManager.WaveFinishedHandler OnWaveFinished;
    /// <summary>
    /// waveOrdinal identifies which wave ended. wasFailed separates a failed wave from a completed
    /// one.
    /// </summary>
    public void TriggerWaveFinished(int waveOrdinal, bool wasFailed) { OnWaveFinished?.SafeInvoke(waveOrdinal, wasFailed); }

    public event IEventManager.GameModeChangedHandler GameModeChanged;
    public void TriggerGameModeChanged() { GameModeChanged?.SafeInvoke(); }

    public event IEventManager.MapGameModeChangedHandler MapGameModeChanged;
    public void TriggerEditorGameModeChanged() { MapGameModeChanged?.SafeInvoke(); }
    
    public event IEventManager.InteractionModeChangedHandler InteractionModeChanged;
    public void TriggerInteractionModeChanged()  { InteractionModeChanged?.SafeInvoke(); }

    public event IEventManager.ConstructionModeChangedHandler ConstructionModeChanged;
    public void TriggerConstructionModeChanged() { ConstructionModeChanged?.SafeInvoke(); }

    public event IEventManager.BuildingItemChangedHandler BuildingItemChanged;
    public void TriggerBuildingItemChanged() { BuildingItemChanged?.SafeInvoke(); }
    
    public event IEventManager.InterfaceConfigurationChangedHandler InterfaceConfigurationChanged;
    public void TriggerInterfaceConfigurationChanged() { InterfaceConfigurationChanged?.SafeInvoke(); }

    public event IEventManager.TimeSpeedChangedHandler TimeSpeedChanged;
    /// <summary>
    /// index selects the speed step. realMultiplier is the resulting time factor passed alongside,
    /// so listeners need not look it up.
    /// </summary>
    public void TriggerTimeSpeedChanged(int index, float realMultiplier) { TimeSpeedChanged?.SafeInvoke(index, realMultiplier);}

    public event IEventManager.ResearchCompletedHandler ResearchCompleted;
    public void TriggerResearchCompleted(ResearchController.ResearchItem researchItem)
    { ResearchCompleted?.SafeInvoke(researchItem); }

    public event IEventManager.SettingsChangedHandler SettingsChanged;
    public void TriggerSettingsChanged() { SettingsChanged?.SafeInvoke(); }


    public event IEventManager.LodChangedHandler LodChanged;
    public void TriggerLodChanged(int newLevel)
    {
        LodChanged?.SafeInvoke(newLevel);
    }

    public event IEventManager.ZoomChangedHandler ZoomChanged;
    public void TriggerZoomChanged(float zoom) { ZoomChanged?.SafeInvoke(zoom); }
    
    public event IEventManager.ConnectionSpeedChangedHandler ConnectionSpeedChanged;
    /// <summary>
    /// Called when the speed is changed for connection. Removing th connection is concidered having a speed 0.
    /// </summary>
    /// <param name="connection">Connection which whose speed has changed</param>
    /// <param name="oldSpeed">the old speed or 0 if the track was built</param>
    /// <param name="newSpeed">the new speed or 0 if the track was bulldozed</param>
    public void TriggerConnectionSpeedChanged(Connection connection, int oldSpeed, int newSpeed) { ConnectionSpeedChanged?.SafeInvoke(connection, oldSpeed, newSpeed); }
    
    public event IEventManager.RejectContractConfirmationShownHandler RejectContractConfirmationShown;

    /// <summary>
    /// Called when confirmation panel for reject contract is shown.
    /// Currently is used to hide ContractsDetailsPanel.
    /// </summary>
    /// <param name="contract">Reject contract</param>
    public void TriggerRejectContractConfirmationShown(Contract contract) { RejectContractConfirmationShown?.SafeInvoke(contract); }

    public event IEventManager.TrainCrashedHandler TrainCrashed;

    public void TriggerTrainCrashed(string firstTrainName, string secondTrainName) {
        TrainCrashed?.SafeInvoke(firstTrainName, secondTrainName);
    }
    
    public event IEventManager.StationLimitReachedHandler StationLimitReached;

    /// <summary>
    /// Triggered when there is a trying to build a platform while there already is maximum station amount for the methematic task.
    /// </summary>
    public void TriggerStationLimitReached() { StationLimitReached?.SafeInvoke(); }
    
    public event IEventManager.TriggerIllustrationEndedHandler IllustrationEnded;
    public void TriggerIllustrationEnded(string id) { IllustrationEnded?.SafeInvoke(id); }
    
    public event IEventManager.TriggerIllustrationStartedHandler IllustrationStarted;
    public void TriggerIllustrationStarted(string id) { IllustrationStarted?.SafeInvoke(id); }
    
    public event IEventManager.OfferedContractsPanelShownHandler OfferedContractsPanelShown;
    public void TriggerOfferedContractsPanelShown() { OfferedContractsPanelShown?.SafeInvoke(); }
    
    public event IEventManager.AutoblockBoughtHandler AutoblockBought;
    public void TriggerOnAutoblockBought(AutoBlock autoBlock) { AutoblockBought?.SafeInvoke(autoBlock); }

    public event IEventManager.StationColorChangedHandler StationColorChanged;

    public void TriggerStationColorChanged() { StationColorChanged?.SafeInvoke(); }

    public event IEventManager.CurrentControlSchemeChangedHandler CurrentControlSchemeChanged;

    public void TriggerCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme) {
        CurrentControlSchemeChanged?.SafeInvoke(currentControlScheme, previousControlScheme);
    }

    public event IEventManager.BindingVisibilityChangedHandler BindingVisibilityChanged;

    public void TriggerBindingVisibilityChanged(bool shown) { BindingVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.CompletionVisibilityChangedHandler CompletionVisibilityChanged;

    public void TriggerCompletionVisibilityChanged(bool shown) { CompletionVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.DifficultyVisibilityChangedHandler DifficultyVisibilityChanged;

    public void TriggerDifficultyVisibilityChanged(bool shown) { DifficultyVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.DetailVisibilityChangedHandler DetailVisibilityChanged;

    public void TriggerDetailVisibilityChanged(bool shown) { DetailVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.ResumeNavigationHandler ResumeNavigation;

    public void TriggerResumeNavigation(GameObject gameObjectToSelect) { ResumeNavigation?.SafeInvoke(gameObjectToSelect); }

    public event IEventManager.LastSelectedUpdatedHandler LastSelectedUpdated;

    public void TriggerLastSelectedUpdated() { LastSelectedUpdated?.SafeInvoke();}

    public event IEventManager.KeybindUpdatedHandler KeybindUpdated;

    public void TriggerKeybindUpdated() { KeybindUpdated?.SafeInvoke(); }

    public event IEventManager.UIScaleResetHandler UIScaleReset;

    public void TriggerUIScaleReset() { UIScaleReset?.SafeInvoke(); }

    public event IEventManager.MenuTabSwitchedHandler MenuTabSwitched;

    public void TriggerMenuTabSwitched() { MenuTabSwitched?.SafeInvoke(); }

    public event IEventManager.MenuSubTabSwitchedHandler MenuSubTabSwitched;

    public void TriggerMenuSubTabSwitched() { MenuSubTabSwitched?.SafeInvoke(); }

    public event IEventManager.GameSavedHandler GameSaved;

    public void TriggerGameSaved() { GameSaved?.SafeInvoke(); }

    public event IEventManager.LevelSavedHandler LevelSaved;

    public void TriggerLevelSaved() { LevelSaved?.SafeInvoke(); }

    public event IEventManager.MainMenuVisibilityChangedHandler MainMenuVisibilityChanged;

    public void TriggerMainMenuVisibilityChanged(bool shown) { MainMenuVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.GameMenuVisibilityChangedHandler GameMenuVisibilityChanged;
    
    public void TriggerGameMenuVisibilityChanged(bool shown) { GameMenuVisibilityChanged?.SafeInvoke(shown); }

    public event IEventManager.TrainHighlightedHandler TrainHighlightedStateChanged;

    public void TriggerTrainHighlighted(Train train) { TrainHighlightedStateChanged?.SafeInvoke(train); }

    public event IEventManager.TrainSelectedHandler TrainSelectedStateChanged;

    public void TriggerTrainSelected(Train train) { TrainSelectedStateChanged?.SafeInvoke(train); }

    public event IEventManager.TweensKilledHandler TweensKilled;

    /// <summary>
    /// Callback triggered by OverlayController when all DOTween sequences are killed (e.g. by clicking "End Level" button).
    /// Effect: Resets all persistent and temporary state of focus views (e.g. timetable graph panel) after prematurely ending the level.
    /// </summary>
    public void TriggerTweensKilled() { TweensKilled?.SafeInvoke(); }

    public event IEventManager.MapDeletedHandler MapDeleted;
    
    public void TriggerMapDeleted(LevelDefinition deletedMap) { MapDeleted?.SafeInvoke(deletedMap); }
    
    public event IEventManager.BuildModeOnHandler BuildModeOn;
    public void TriggerBuildModeOn() { BuildModeOn?.SafeInvoke(); }


    public event IEventManager.BuildModeOffHandler BuildModeOff;
    public void TriggerBuildModeOff() { BuildModeOff?.SafeInvoke(); }

    public event IEventManager.PlatformBuiltHandler PlatformBuilt;
    public void TriggerPlatformBuilt(Platform platform) { PlatformBuilt?.SafeInvoke(platform); }

    public event IEventManager.PlatformBulldozedHandler PlatformBulldozed;
    public void TriggerPlatformBulldozed(Platform platform) { PlatformBulldozed?.SafeInvoke(platform); }

    public event IEventManager.PlatformRelocatedHandler PlatformRelocated;
    public void TriggerPlatformRelocated(Platform platform, Track oldTrack, Track newTrack) {
        PlatformRelocated?.SafeInvoke(platform, oldTrack, newTrack);
    }

    public event IEventManager.BuildButtonShortcutAddedHandler BuildButtonShortcutAdded;

    public void TriggerBuildButtonShortcutAdded(string buildingItemId, int shortcut) { BuildButtonShortcutAdded?.SafeInvoke(buildingItemId, shortcut); }

    public event IEventManager.ConstructionActionInitiatedHandler ConstructionActionInitiated;
    /// <summary>
    /// Triggered when construction action is initiated. This event is valid only for interactive actions - running actions from
    /// construction schedules do not triggered it.
    /// </summary>
    /// <param name="gridPoint">Grid point for which the action was initiated</param>
    /// <param name="constructionWorker">Construction worker in progress. This can be null for non-scheduled construction.</param>
    /// <param name="constructionAction">Construction action to be executed</param>
    /// <param name="executionResult">Result of action execution</param>
    public void TriggerConstructionActionInitiated(Vector2 gridPoint, IConstructionWorker constructionWorker, ConstructionAction constructionAction,
        ConstructionAction.ExecutionResult executionResult) {
        ConstructionActionInitiated?.SafeInvoke(gridPoint, constructionWorker, constructionAction, executionResult);
    }
    public event IEventManager.BoardObjectBuiltHandler BoardObjectBuilt;
    
    /// <summary>
    /// Triggered in place where is built object build. 
    /// </summary>
    public void TriggerBoardObjectBuilt() { BoardObjectBuilt?.SafeInvoke(); }

    public event IEventManager.CloseNotificationHandler CloseNotification;

    public void TriggerCloseNotification(InfoPanelsController.NotificationData notificationData) { CloseNotification?.SafeInvoke(notificationData); }

    public event IEventManager.FocusViewStateChangedHandler FocusViewStateChanged;
    /// <summary>
    /// Triggered when the state of the focus view changes. This can be because of opening or closing the view.
    /// </summary>
    /// <param name="currentFocusView">Reference to current focus view triggering the event</param>
    /// <param name="focusViewActive">New active/inactive state</param>
    public void TriggerFocusViewStateChanged(IFocusView currentFocusView, bool focusViewActive) {
        FocusViewStateChanged?.SafeInvoke(focusViewActive);
    }

    public event IEventManager.GameIconPlaceableClickedHandler GameIconPlaceableClicked;
    /// <summary>
    /// Triggered when the UI icon should be clicked from the level task
    /// </summary>
    /// <param name="placeable">Placeable object target of the event</param>
    public void TriggerGameIconPlaceableClicked(GameIconPlaceable placeable) {
        GameIconPlaceableClicked?.SafeInvoke(placeable);
    }

    public event IEventManager.PlaceablePlacedHandler PlaceablePlaced;

    /// <summary>
    /// Triggered when the placeable object is placed on the board
    /// </summary>
    /// <param name="placeable">Placeable object target of the event</param>
    /// <param name="gameObject">GameObject triggering the event</param>
    public void TriggerPlaceablePlaced(IPlaceable placeable, GameObject gameObject) {
        PlaceablePlaced?.SafeInvoke(placeable, gameObject);
    }

    public event IEventManager.TrainDetailsShownHandler TrainDetailsShown;
    public void TriggerTrainDetailsShown(Train train) { TrainDetailsShown?.SafeInvoke(train); }

    public event IEventManager.ConfigurationPanelVisibilityChangedHandler ConfigurationPanelVisibilityChanged;

    /// <summary>
    /// Triggered when the configuration panel gets closed
    /// </summary>
    /// <param name="shown">Whether the panel is shown</param>
    /// <param name="changedPanel">The configuration panel that was closed</param>
    public void TriggerConfigurationPanelVisibilityChanged(bool shown, IConfigurationPanelView changedPanel) { ConfigurationPanelVisibilityChanged?.SafeInvoke(shown, changedPanel); }

    public event IEventManager.UIPanelVisibilityChangedHandler UIPanelVisibilityChanged;

    /// <summary>
    /// Triggered when the main UI panel gets closed
    /// </summary>
    /// <param name="changedPanel">The UI panel that was closed</param>
    public void TriggerUIPanelVisibilityChanged(AbstractUiView changedPanel) { UIPanelVisibilityChanged?.SafeInvoke(changedPanel); }

    public event IEventManager.StationClickedHandler StationClicked;

    /// <summary>
    /// Triggered when station is clicked
    /// Emitter: NodeClickHandler.HandleNodeClick
    /// Consumers: TimetableGraph added for example
    /// </summary>
    public void TriggerStationClicked(Station station) { StationClicked?.SafeInvoke(station); }

    public event IEventManager.OnInteractableElementHoveredHandler InteractableElementHovered;
    
    /// <summary>
    /// Triggered by interactable element when hover is over it.
    /// </summary>
    /// <param name="interactable">Interactable element trigerring the event. The event is also triggered on box itself when it is conumed.</param>
    public void TriggerInteractableElementHovered(IInteractable interactable) { InteractableElementHovered?.SafeInvoke(interactable); }
    
    public event IEventManager.OnExperiencePointsAwardedHandler ExperiencePointsAwarded;

    /// <summary>
    /// Triggered when experience points are awarded because of researchable triggetr like finished cycle or destribution of player's PassengerTimer.
    /// </summary>
    /// <param name="researchType"><see cref="ResearchController.ResearchType"/>Research type, target of the award.</param>
    /// <param name="amount">Amount of experience points added.</param>
    /// <param name="maxPointsPerCycleBeforeAward">Max amount of experience points recevied with single cycle before the award is distributed.</param>
    public void TriggerExperiencePointsAwarded(ResearchController.ResearchType researchType, int amount, int maxPointsPerCycleBeforeAward) {
        ExperiencePointsAwarded?.SafeInvoke(researchType, amount, maxPointsPerCycleBeforeAward);
    }

    public event IEventManager.OnNewUpgradeTierReachedHandler NewUpgradeTierReached;

    /// <summary>
    /// Triggered when new research level gets achieved.
    /// </summary>
    /// <param name="tierType">Tier type</param>
    /// <param name="newTier">index of the new level</param>
    public void TriggerNewUpgradeTierReached(ResearchController.ResearchType tierType, int newTier) {
        NewUpgradeTierReached?.SafeInvoke(tierType, newTier);
    }

    public event IEventManager.ShuntingCommandExecutedHandler ShuntingCommandExecuted;
    /// <summary>
    /// Emited in <ref ref="ShuntingCommandsController.ExecuteInternal"/> when shunting command is executed.
    /// </summary>
    /// <param name="train">Train for which the shunting command has executed</param>
    public void TriggerShuntingCommandExecuted(Train train) { ShuntingCommandExecuted?.SafeInvoke(train); }
    public event IEventManager.ShuntingCommandHighlightedHandler ShuntingCommandHighlighted;
    /// <summary>
    /// Triggered when highlighting shunting command. Not to be mixed with <ref ref="TriggerTrainHighlighted"/> which
    /// is for highlighting trains in general. This event is constraint only for highlighting shunt trains caused by
    /// shunting commands.
    /// </summary>
    /// <param name="ordinalNumber">Ordinal number (starting at 0) for shunting command to highlight</param>
    public void TriggerShuntingCommandHighlighted(int ordinalNumber) { ShuntingCommandHighlighted?.SafeInvoke(ordinalNumber); }
    
    public event IEventManager.ShuntingCommandHighlightClearedHandler ShuntingCommandHighlightCleared;
    /// <summary>
    /// Triggered when highlighting of currently highlighted shunting commend is no longer needed. Not to be mixed with
    /// <ref ref="TriggerTrainHighlighted"/> which  is for highlighting trains in general. This event is constraint only
    /// for highlighting shunt trains caused by  shunting commands.
    /// </summary>
    public void TriggerShuntingCommandHighlightCleared() { ShuntingCommandHighlightCleared?.SafeInvoke(); }
    
    public event IEventManager.SelectionStartedHandler SelectionStarted;
    /// <summary>
    /// Called when selection of model object has been started, i.e user clicked on SelectObject button in the shop.
    /// Various side-effects can be expected throught triggered events.
    /// </summary>
    public void TriggerSelectionStarted() { SelectionStarted?.SafeInvoke(); }
    
    public event IEventManager.SelectionFinishedHandler SelectionFinished;
    
    /// <summary>
    /// Called when selection of model object has been finished, i.e user clicked on any model object.
    /// Various side-effects can be expected throught triggered events.
    /// </summary>
    public void TriggerSelectionFinished(IModelObject modelObject) { SelectionFinished?.SafeInvoke(modelObject); }
    
    public event IEventManager.BottomBarHeightChangedHandler BottomBarHeightChanged;
    /// <summary>
    /// Called when heigh of the bottom bar panel or the bar itslef including buttons is changed.
    /// </summary>
    public void TriggerBottomBarHeightChanged() { BottomBarHeightChanged?.SafeInvoke(); }
    public event IEventManager.EditorTimetablePanelSizeChangedHandler EditorTimetablePanelSizeChanged;

    /// <summary>
    /// Called when editor panel with shuntbing command changes its size
    /// </summary>
    public void TriggerEditorTimetablePanelSizeChanged() {
        EditorTimetablePanelSizeChanged?.SafeInvoke();
    }

    public event IEventManager.ContractModifiedHandler ContractModified;
    /// <summary>
    /// Trigered by <ref ref="TrainEditor.ShowGuideTimetableDialog"/> to hide ContractsDetailPanel. 
    /// </summary>
    public void TriggerContractModified(Contract contract) {
        ContractModified?.SafeInvoke(contract);
    }

    public event IEventManager.ContractModifiedHandler ContractInstanceScheduled;

    public void TriggerContractInstanceScheduled(Contract contract) {
        ContractInstanceScheduled?.SafeInvoke(contract);
    }

    public event IEventManager.ExpectDelaysEnabledChangedHandler ExpectDelaysEnabledChanged;

    public void TriggerExpectDelaysEnabledChanged() {
        ExpectDelaysEnabledChanged?.SafeInvoke();
    }

    public event IEventManager.SaveDeletedHandler SaveDeleted;

    /// <summary>
    /// Triggered when the save file gets deleted
    /// </summary>
    /// <param name="saveFile">Save file that was deleted</param>
    public void TriggerSaveDeleted(SaveFile saveFile) {
        SaveDeleted?.SafeInvoke(saveFile);
    }

    public event IEventManager.StarAwardedHandler StarAwarded;

    /// <summary>
    /// Triggered when player gets star on passed level.
    /// </summary>
    /// <param name="level"></param>
    public void TriggerStarAwarded(LevelDefinition level) {
        StarAwarded?.SafeInvoke(level);
    }

    public event IEventManager.DiamondAwardedHandler DiamondAwarded;

    /// <summary>
    /// Triggered when player gets diamond on passed level.
    /// </summary>
    /// <param name="level"></param>
    public void TriggerDiamondAwarded(LevelDefinition level) {
        DiamondAwarded?.SafeInvoke(level);
    }

    public event IEventManager.RebindActionStartedHandler RebindActionStarted;

    public void TriggerRebindActionStarted(Guid reboundAction) { RebindActionStarted?.SafeInvoke(reboundAction); }

    public event IEventManager.SinkBuiltHandler SinkBuilt;

    /// <summary>
    /// Triggered when sink gets built.
    /// </summary>
    /// <param name="sinkEntry">Additional information about built sink.</param>
    /// <param name="station">Station on which the sink was built.</param>
    /// <param name="isFirstSinkInStation">True if the sink is first in the station.</param>
    public void TriggerSinkBuilt(SinkEntry sinkEntry, Station station, bool isFirstSinkInStation) {
        SinkBuilt?.SafeInvoke(sinkEntry, station, isFirstSinkInStation);
    }

    public event IEventManager.SinkBulldozedHandler SinkBulldozed;

    /// <summary>
    /// Triggerd when sink gets bulldozed.
    /// </summary>
    /// <param name="sinkEntry">Additional information about bulldozed sink.</param>
    /// <param name="station">Station from which were sink bulldozed.</param>
    public void TriggerSinkBulldozed(SinkEntry sinkEntry, Station station) {
        SinkBulldozed?.SafeInvoke(sinkEntry, station);
    }

    public event IEventManager.TransportDemandFulfilledHandler TransportDemandFulfilled;

    /// <summary>
    /// Triggered when transport demand was successfully fulfilled. It's status is set to <see cref="Game.TransportDemand.TransportDemandStatus.Success"/>
    /// </summary>
    /// <param name="transportDemand">Transport demand that was fullfilled.</param>
    /// <param name="previousStatus">Status that was transport demand in before fullfilling.</param>
    /// <param name="firstTime">True if it is fullfilming the transport demand the first time.</param>
    public void TriggerTransportDemandFulfilled(TransportDemand transportDemand, TransportDemandStatus previousStatus, bool firstTime) {
        TransportDemandFulfilled?.SafeInvoke(transportDemand, previousStatus, firstTime);
    }

    public event IEventManager.NodeMaintenanceHandler NodeMalfunctioned;
    public void TriggerNodeMalfunctioned(Node node) {
        NodeMalfunctioned?.SafeInvoke(node);
    }

    public event IEventManager.NodeMaintenanceHandler NodeRepaired;
    public void TriggerNodeRepaired(Node node) {
        NodeRepaired?.SafeInvoke(node);
    }

    public event IEventManager.TrainIncidentHandler TrainBrokeDown;
    public void TriggerTrainBrokeDown(Train train) {
        TrainBrokeDown?.SafeInvoke(train);
    }

    public event IEventManager.TrainIncidentHandler TrainRecovered;
    public void TriggerTrainRecovered(Train train) {
        TrainRecovered?.SafeInvoke(train);
    }

    public event IEventManager.ServiceLocoRosterChangedHandler ServiceLocoRosterChanged;
    public void TriggerServiceLocoRosterChanged(Game.MaintenanceDepot depot) {
        ServiceLocoRosterChanged?.SafeInvoke(depot);
    }

    public event IEventManager.MaintenanceOverlayToggledHandler MaintenanceOverlayToggled;
    public void TriggerMaintenanceOverlayToggled(bool active) {
        MaintenanceOverlayToggled?.SafeInvoke(active);
    }

    /// <summary>
    /// Remove and destroy all transient listeners
    /// </summary>
    public void ClearTransient() {
        eventDictionary.Values.ForEach(x => transientListeners.ForEach(x.RemoveListener));
        // Cleared only after the removal pass, because the loop above reads this set for every
        // event.
        transientListeners.Clear();
    }


    //Start listening method
    public void StartListening(string eventName, UnityAction<object[]> listener, bool transient = false) {
        // Several listeners may share one name. They run in the order UnityEvent keeps them.
        if (eventDictionary.TryGetValue(eventName, out var thisEvent)) {
            thisEvent.AddListener(listener);
        } else {
            thisEvent = new MyUnityEvent();
            thisEvent.AddListener(listener);
            eventDictionary.Add(eventName, thisEvent);
        }

        // Transient listeners are tracked by delegate identity in a set. Adding the same delegate
        // twice records it once, so one ClearTransient or StopListening forgets it.
        if (transient) {
            transientListeners.Add(listener);
        }
    }

    //Stop listening method
    public void StopListening(string eventName, UnityAction<object[]> listener) {
        if (eventDictionary.TryGetValue(eventName, out var thisEvent)) {
            thisEvent.RemoveListener(listener);
        }

        transientListeners.Remove(listener);
    }

    //Trigger a UnityEvent with params - see popUpQueue for example usage
    public void TriggerEvent(string eventName, params object[] args) {
        StartCoroutine(TriggerEvents(eventName, args));
    }

    /// <summary>
    /// Yields one frame, then invokes the named event if it has been registered. Public so callers
    /// can yield on it and resume after delivery.
    /// </summary>
    public IEnumerator TriggerEvents(string eventName, params object[] args) {
        // This is the one-frame delay that makes TriggerEvent a queued event and not an immediate
        // call.
        yield return null;

        // The lookup is case-sensitive on the exact string. Use the name properties above, not
        // literals, because several values differ from their property names (for example
        // TrainScheduleFinished is "trainAtTerminus").
        if (eventDictionary.TryGetValue(eventName, out var thisEvent)) {
            yield return RunEvent(thisEvent, args);
        }
    }

    /// <summary>
    /// An exception from the invocation is logged and does not propagate, so the caller's coroutine
    /// keeps running.
    /// </summary>
    private IEnumerator RunEvent(MyUnityEvent thisUnityEvent, object[] args) {
        try {
            thisUnityEvent.Invoke(args);
        } catch (Exception exception) {
            Debug.LogException(exception);
        }

        // The extra frame means a caller yielding on TriggerEvents resumes one frame after
        // delivery.
        yield return null;
    }

    /// <summary>
    /// Maps an event name to its UnityEvent. It is filled lazily by StartListening and read by
    /// TriggerEvents.
    /// </summary>
    private Dictionary<string, MyUnityEvent> eventDictionary = new();
    /// <summary>
    /// Listeners registered with transient = true, removed in bulk by ClearTransient.
    /// </summary>
    private readonly HashSet<UnityAction<object[]>> transientListeners = new();
    
}
