/*
 * Declares one event broker that contract, train, construction, research, UI and menu code use to
 * notify each other without holding references to one another. Code that wants a notification
 * either adds a handler with += to a typed event, or registers a UnityAction<object[]> under one
 * of the string keys the properties return. Code that reports something calls the matching Trigger
 * method or TriggerEvent with the same key. The Trigger methods are needed because C# lets only
 * the implementing class invoke an event, so other code cannot raise it directly. The interface
 * itself holds no state, so listener lists, the transient set and the next-frame deferral all
 * belong to whatever implements it.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Automation;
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
using static Game.ResearchController;
using Game.Schedule;
using Game.Story;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Game.TransportDemand;
using Game.Train;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

/// <summary>
/// Central hub with two channels: string-keyed events carrying untyped object arrays, and typed C#
/// events each paired with a Trigger method that raises it.
/// </summary>
public interface IEventManager
{
    /// <summary>
    /// These delegates are nested in the interface, so outside code names them as
    /// IEventManager.NewContractGeneratedHandler and so on. A method can be subscribed to an event
    /// only if its parameter list fits that event's delegate.
    /// </summary>
    public delegate void NewContractGeneratedHandler(Contract contract);
    /// <summary>
    /// No arguments are passed, so handlers learn only that the limit was hit, not the limit itself
    /// or the current count.
    /// </summary>
    public delegate void ContractsLimitReachedHandler();
    public delegate void ContractAcceptedHandler(Contract contract);
    public delegate void ContractConditionsAcceptedHandler(Contract contract);
    /// <summary>
    /// oldStatus is the status the contract had before rejection, so handlers can tell which state
    /// it was rejected from.
    /// </summary>
    public delegate void ContractRejectedHandler(Contract contract, ContractStatus oldStatus);
    /// <summary>
    /// BeforeLevelStarted hands over a Level, while EditorStarted hands over only a
    /// LevelDefinition. Editor handlers therefore get a definition, not a running level.
    /// </summary>
    public delegate void BeforeLevelStartedHandler(Level level);
    public delegate void EditorStartedHandler(LevelDefinition levelDefinition);
    public delegate void TaskStartedHandler(Task task);
    public delegate void TaskFulfilledHandler(Task task);
    /// <summary>
    /// The parameter is named task but typed SubTask. TaskFulfilled and SubTaskFulfilled are
    /// separate events with separate delegate types.
    /// </summary>
    public delegate void SubTaskFulfilledHandler(SubTask task);
    public delegate void ChapterFinishedHandler(Chapter chapter);
    public delegate void InterlockingChangedHandler();
    /// <summary>
    /// The three empty-action delegates take no arguments. A handler learns only which of the
    /// primary, secondary or middle actions happened, not where it happened or on what.
    /// </summary>
    public delegate void EmptyPrimaryActionHandler();
    public delegate void EmptySecondaryActionHandler();
    public delegate void EmptyMiddleActionHandler();
    public delegate void CameraMovedHandler(float distance);
    public delegate void CameraZoomedHandler(float distance);
    public delegate void BoardClearedActionHandler();
    public delegate void CloseAllPanelsActionHandler();
    /// <summary>
    /// Only the train is passed, so the reason it is waiting is not part of the arguments.
    /// </summary>
    public delegate void TrainWaitingHandler(Train train);
    /// <summary>
    /// movedBefore tells handlers whether the train was already moving when it stopped at the
    /// signal.
    /// </summary>
    public delegate void TrainStoppedAtSignalHandler(Train train, Semaphore stoppedAt, bool movedBefore);
    /// <summary>
    /// The Node is where the train stopped. Unlike TrainStoppedAtSignal, neither a signal nor a
    /// moved-before flag is passed.
    /// </summary>
    public delegate void TrainStoppedHandler(Train train, Node at);
    /// <summary>
    /// Handlers receive the previous stop-reason set; the new reasons are read from the train
    /// itself.
    /// </summary>
    public delegate void TrainStopReasonsChangedHandler(Train train, ISet<StopReason> oldStopReasons, bool sameSignalAsBefore);
    /// <summary>
    /// oldScheduleEnd is nullable, so handlers must accept a schedule that had no end before the
    /// change.
    /// </summary>
    public delegate void TrainScheduleChangedHandler(Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? oldScheduleEnd);
    public delegate void TrainNotMovingReassuredHandler(Train train);
    public delegate void TrainAddedHandler(Train train);
    /// <summary>
    /// TrainArrivedToStation and TrainDepartedFromStation share this delegate, so one method can be
    /// subscribed to both. Such a method cannot tell from its arguments which of the two events
    /// called it.
    /// </summary>
    public delegate void TrainStationVisitHandler(Train train, StationVisit scheduledVisit);
    /// <summary>
    /// TimeCycleFinished and CycleReportReady both take no arguments, so their handlers must fetch
    /// any cycle data on their own.
    /// </summary>
    public delegate void TimeCycleFinishedHandler();
    public delegate void CycleReportReadyHandler();
    public delegate void NarrationStartedHandler(Narration narration);
    public delegate void NarrationStoppedHandler(Narration narration);
    public delegate void TimetableStopChangedHandler(Train train, StationVisit stationVisit);
    public delegate void InventoryCountChangedHandler();
    public delegate void InventoryPresenceChangedHandler();
    public delegate void ColorPreferenceChangedHandler();
    /// <summary>
    /// SelectStarted carries a SelectObject, while SelectionStarted further down takes nothing.
    /// These are distinct events with distinct subscribers.
    /// </summary>
    public delegate void SelectStartedHandler(SelectObject selectObject);
    /// <summary>
    /// LocalizationChanged passes the new Locale, while StationsLocalizationChanged passes nothing.
    /// A station-name handler therefore gets no locale argument.
    /// </summary>
    public delegate void LocalizationChangedHandler(Locale locale);
    public delegate void StationsLocalizationChangedHandler();
    public delegate void StartingResearchStateChangedHandler();
    public delegate void GameModeChangedHandler();
    public delegate void MapGameModeChangedHandler();
    public delegate void InteractionModeChangedHandler();
    public delegate void ConstructionModeChangedHandler();
    public delegate void BuildingItemChangedHandler();
    public delegate void InterfaceConfigurationChangedHandler();
    /// <summary>
    /// SemaphoreBuilt and SemaphoreBulldozed use two delegate types with the same shape, one
    /// Semaphore each.
    /// </summary>
    public delegate void SemaphoreBuiltHandler(Semaphore semaphore);
    public delegate void SemaphoreBulldozedHandler(Semaphore semaphore);
    public delegate void CoachYardBuiltHandler(CoachYard coachYard);
    public delegate void TunnelBuiltHandler(Tunnel tunnel);
    /// <summary>
    /// PlatformBought delivers a Track, while PlatformBuilt, PlatformBulldozed and
    /// PlatformRelocated deliver a Platform. A handler written for one of these does not fit the
    /// others.
    /// </summary>
    public delegate void PlatformBoughtHandler(Track platform);
    public delegate void ManuallyAcceptedTrainInStationHandler(Train train);
    /// <summary>
    /// Wave start carries nothing, while wave end carries the ordinal and a failure flag, so
    /// handlers learn the wave number only when it finishes.
    /// </summary>
    public delegate void WaveStartedHandler();
    public delegate void BenchmarkOverrideSetHandler();
    /// <summary>
    /// waveOrdinal identifies the finished wave and wasFailed marks an unsuccessful one.
    /// </summary>
    public delegate void WaveFinishedHandler(int waveOrdinal, bool wasFailed);
    /// <summary>
    /// index selects a speed step, while realMultiplier is the time multiplier that step actually
    /// applies.
    /// </summary>
    public delegate void TimeSpeedChangedHandler(int index, float realMultiplier);
    public delegate void ResearchCompletedHandler(ResearchItem researchItem);
    public delegate void SettingsChangedHandler();
    /// <summary>
    /// Only the new level of detail is passed. A handler that needs the size of the change must
    /// keep the previous value itself.
    /// </summary>
    public delegate void LodChangedHandler(int newLevel);
    /// <summary>
    /// ZoomChanged passes a single float zoom, separate from the distance that CameraZoomedAction
    /// passes.
    /// </summary>
    public delegate void ZoomChangedHandler(float zoom);
    /// <summary>
    /// Both speeds are passed, so handlers can react to the direction of the change without storing
    /// earlier state.
    /// </summary>
    public delegate void ConnectionSpeedChangedHandler(Connection connection, int oldSpeed, int newSpeed);
    /// <summary>
    /// This passes the contract whose rejection is being confirmed. Rejection itself comes through
    /// ContractRejected together with the old status.
    /// </summary>
    public delegate void RejectContractConfirmationShownHandler(Contract contract);
    /// <summary>
    /// Trains are identified here by name strings rather than Train references.
    /// </summary>
    public delegate void TrainCrashedHandler(string firstTrainName, string secondTrainName);
    public delegate void OfferedContractsPanelShownHandler();
    public delegate void StationLimitReachedHandler();
    /// <summary>
    /// Both illustration delegate names begin with Trigger, yet they are ordinary handler types
    /// whose events are IllustrationEnded and IllustrationStarted. Each passes only a string id.
    /// </summary>
    public delegate void TriggerIllustrationEndedHandler(string id);
    public delegate void TriggerIllustrationStartedHandler(string id);
    public delegate void AutoblockBoughtHandler(AutoBlock autoBlock);
    /// <summary>
    /// StationColorChanged takes no arguments, so handlers are not told which station changed.
    /// </summary>
    public delegate void StationColorChangedHandler();
    /// <summary>
    /// The previous scheme is passed alongside the current one, so handlers can react to the
    /// specific switch.
    /// </summary>
    public delegate void CurrentControlSchemeChangedHandler(string currentControlScheme, string previousControlScheme);
    /// <summary>
    /// Each visibility delegate carries one bool, so a single event reports both showing (true) and
    /// hiding (false). A handler meant for only one case must test the flag.
    /// </summary>
    public delegate void BindingVisibilityChangedHandler(bool shown);
    public delegate void CompletionVisibilityChangedHandler(bool shown);
    public delegate void DifficultyVisibilityChangedHandler(bool shown);
    public delegate void DetailVisibilityChangedHandler(bool shown);
    /// <summary>
    /// The GameObject is the one that navigation should select on resuming.
    /// </summary>
    public delegate void ResumeNavigationHandler(GameObject gameObjectToSelect);
    public delegate void LastSelectedUpdatedHandler();
    public delegate void KeybindUpdatedHandler();
    public delegate void UIScaleResetHandler();
    public delegate void MenuTabSwitchedHandler();
    public delegate void MenuSubTabSwitchedHandler();
    /// <summary>
    /// GameSaved and LevelSaved take no arguments, so the saved file is not passed to handlers.
    /// </summary>
    public delegate void GameSavedHandler();
    public delegate void LevelSavedHandler();
    public delegate void MainMenuVisibilityChangedHandler(bool shown);
    public delegate void GameMenuVisibilityChangedHandler(bool shown);
    public delegate void TweensKilledHandler();
    /// <summary>
    /// The deleted map is passed as its LevelDefinition. SaveDeleted passes a SaveFile instead.
    /// </summary>
    public delegate void MapDeletedHandler(LevelDefinition deletedMap);
    /// <summary>
    /// Build mode uses two argument-free events, one for on and one for off, rather than the
    /// single-bool pattern of the visibility events.
    /// </summary>
    public delegate void BuildModeOnHandler();
    public delegate void BuildModeOffHandler();
    /// <summary>
    /// Both delegates pass only the train. TrainHighlightedStateChanged and
    /// TrainSelectedStateChanged handlers get no flag saying whether the state was set or cleared.
    /// </summary>
    public delegate void TrainHighlightedHandler(Train train);
    public delegate void TrainSelectedHandler(Train train);
    public delegate void PlatformBuiltHandler(Platform platform);
    public delegate void PlatformBulldozedHandler(Platform platform);
    /// <summary>
    /// Both tracks are passed, so a handler can update both sides of a move, for example clearing
    /// data on oldTrack and placing it on newTrack for the same platform.
    /// </summary>
    public delegate void PlatformRelocatedHandler(Platform platform, Track oldTrack, Track newTrack);
    /// <summary>
    /// The execution result goes with the action, so handlers can tell whether it ran and how.
    /// </summary>
    public delegate void ConstructionActionInitiatedHandler(Vector2 gridPoint, IConstructionWorker constructionWorker, ConstructionAction constructionAction, ConstructionAction.ExecutionResult executionResult);
    public delegate void FocusViewStateChangedHandler(bool focusViewActive);
    public delegate void BoardObjectBuiltHandler();
    /// <summary>
    /// The shortcut is an int paired with a building item id string, so handlers map one id to one
    /// number per call.
    /// </summary>
    public delegate void BuildButtonShortcutAddedHandler(string buildingItemId, int shortcut);
    /// <summary>
    /// The notification is described by NotificationData, a type nested inside
    /// InfoPanelsController.
    /// </summary>
    public delegate void CloseNotificationHandler(InfoPanelsController.NotificationData notificationData);
    public delegate void GameIconPlaceableClickedHandler(GameIconPlaceable placeable);
    /// <summary>
    /// Both the placed model object and its scene GameObject are passed, so a handler need not look
    /// one up from the other.
    /// </summary>
    public delegate void PlaceablePlacedHandler(IPlaceable placeable, GameObject gameObject);
    public delegate void TrainDetailsShownHandler(Train train);
    /// <summary>
    /// Configuration panels report a shown flag with the panel. UIPanelVisibilityChanged passes
    /// only the panel, so its handlers must query the panel to learn whether it is now visible.
    /// </summary>
    public delegate void ConfigurationPanelVisibilityChangedHandler(bool shown, IConfigurationPanelView changedPanel);
    public delegate void UIPanelVisibilityChangedHandler(AbstractUiView changedPanel);
    public delegate void StationClickedHandler(Station station);
    /// <summary>
    /// The full name Game.Board.IInteractable is written out because Game.Board is not among the
    /// imported namespaces.
    /// </summary>
    public delegate void OnInteractableElementHoveredHandler(Game.Board.IInteractable interactable);
    /// <summary>
    /// maxPointsPerCycleBeforeAward is the cycle cap as it stood before this award was applied.
    /// </summary>
    public delegate void OnExperiencePointsAwardedHandler(ResearchType tierType, int amount, int maxPointsPerCycleBeforeAward);
    /// <summary>
    /// Only the new tier is passed. Handlers that need the old tier must remember it.
    /// </summary>
    public delegate void OnNewUpgradeTierReachedHandler(ResearchType tierType, int newTier);
    public delegate void ShuntingCommandExecutedHandler(Train train);
    /// <summary>
    /// NodeMalfunctioned and NodeRepaired share this delegate, and so do TrainBrokeDown and
    /// TrainRecovered with TrainIncidentHandler. A shared handler cannot tell from its arguments
    /// which event called it.
    /// </summary>
    public delegate void NodeMaintenanceHandler(Node node);
    public delegate void TrainIncidentHandler(Train train);
    public delegate void ServiceLocoRosterChangedHandler(Game.MaintenanceDepot depot);
    public delegate void MaintenanceOverlayToggledHandler(bool active);
    public delegate void ShuntingCommandHighlightedHandler(int ordinalNumber);
    public delegate void ShuntingCommandHighlightClearedHandler();
    public delegate void SelectionStartedHandler();
    /// <summary>
    /// SelectionFinished carries the chosen IModelObject, while SelectionStarted carries nothing.
    /// </summary>
    public delegate void SelectionFinishedHandler(IModelObject modelObject);
    public delegate void BottomBarHeightChangedHandler();
    public delegate void EditorTimetablePanelSizeChangedHandler();
    /// <summary>
    /// ContractModified and ContractInstanceScheduled both use this delegate.
    /// </summary>
    public delegate void ContractModifiedHandler(Contract contract);
    public delegate void ExpectDelaysEnabledChangedHandler();
    public delegate void SaveDeletedHandler(SaveFile saveFile);
    public delegate void StarAwardedHandler(LevelDefinition level);
    public delegate void DiamondAwardedHandler(LevelDefinition level);
    /// <summary>
    /// The action being rebound is identified only by its Guid.
    /// </summary>
    public delegate void RebindActionStartedHandler(Guid reboundAction);
    /// <summary>
    /// isFirstSinkInStation lets handlers set up per-station state only once.
    /// </summary>
    public delegate void SinkBuiltHandler(SinkEntry sinkEntry, Station station, bool isFirstSinkInStation);
    /// <summary>
    /// Unlike SinkBuilt, this passes no flag marking the last sink in a station. A handler that
    /// created per-station state on the first sink gets no such signal on removal.
    /// </summary>
    public delegate void SinkBulldozedHandler(SinkEntry sinkEntry, Station station);
    /// <summary>
    /// firstTime separates the first fulfilment from repeats; previousStatus is the status before
    /// this one.
    /// </summary>
    public delegate void TransportDemandFulfilledHandler(TransportDemand transportDemand, TransportDemandStatus previousStatus, bool firstTime);

    /// <summary>
    /// Names of the string-keyed events, for use with StartingListening, StopListening and
    /// TriggerEvent.
    /// </summary>
    string NodeClicked { get; }

    /// <summary>
    /// Sender and listener are linked only by the key string. Read keys from these properties
    /// rather than retyping literals, because a misspelled literal registers or raises a key nobody
    /// else uses.
    /// </summary>
    string NodeRightClicked { get; }

    string StationRemoved { get; }

    string TrackBuilt { get; }

    string TrackAccessoryBuilt { get; }

    string DetailPanelShown { get; }

    string TrainSpawned { get; }

    string TrainDirectionChanged { get; }

    string TrainDetached { get; }

    string TrainAttached { get; }

    string TrainDisposed { get; }

    string TrainPassedPoint { get; }
    /// <summary>
    /// This is a string-keyed event, unlike the typed TrainScheduleChanged, so its arguments arrive
    /// untyped in an object array.
    /// </summary>
    string TrainScheduleFinished { get; }

    string RunThrough { get; }

    string OccupiedSegmentEntered { get; }

    string TrainDetailShown { get; }

    string PathCreated { get; }

    string PathNotCreated { get; }

    string PathDeleted { get; }

    string RoutingExited { get; }

    string ShortShunting { get; }

    /// <summary>
    /// LevelStarted is string-keyed while BeforeLevelStarted is typed. Listeners for these two
    /// steps subscribe through different channels.
    /// </summary>
    string LevelStarted { get; }

    string LevelCompleted { get; }

    string LevelFailed { get; }

    string LevelAdded { get; }

    string LevelListUpdated { get; }

    /// <summary>
    /// NotificationShown is string-keyed, but closing a notification goes through the typed
    /// CloseNotification event.
    /// </summary>
    string NotificationShown { get; }

    string BuildPlaceableItemSelected { get; }

    /// <summary>
    /// A listener added with transient set is meant to be removed by ClearTransient, unlike an
    /// ordinary one.
    /// </summary>
    void StartListening(string eventName, UnityAction<object[]> listener, bool transient = false);

    /// <summary>
    /// Pass the same delegate instance given to StartListening, or the listener cannot be matched
    /// for removal.
    /// </summary>
    void StopListening(string eventName, UnityAction<object[]> listener);

    /// <summary>
    /// args reach listeners as one object array; sender and listener must agree on the order and
    /// types of its elements.
    /// </summary>
    void TriggerEvent(string eventName, params object[] args);

    /// <summary>
    /// Subscribe with += and unsubscribe with -= using the same handler. Only the implementer can
    /// invoke the event, which is why each event is paired with a Trigger method like the one
    /// below.
    /// </summary>
    event NewContractGeneratedHandler NewContractGenerated;

    void TriggerNewContractGenerated(Contract contract);

    event ContractsLimitReachedHandler ContractsLimitReached;

    void TriggerContractsLimitReached();

    event ContractAcceptedHandler ContractAccepted;

    void TriggerContractAccepted(Contract contract);

    event ContractConditionsAcceptedHandler ContractConditionsAccepted;

    void TriggerContractConditionsAccepted(Contract contract);

    event ContractRejectedHandler ContractRejected;

    /// <summary>
    /// Pass the status the contract held before rejection, not its new one.
    /// </summary>
    void TriggerContractRejected(Contract contract, ContractStatus oldStatus);

    event BeforeLevelStartedHandler BeforeLevelStarted;

    void TriggerBeforeLevelStarted(Level level);

    event EditorStartedHandler EditorStarted;

    void TriggerEditorStarted(LevelDefinition levelDefinition);

    event TaskStartedHandler TaskStarted;

    void TriggerTaskStarted(Task task);

    event TaskFulfilledHandler TaskFulfilled;

    void TriggerTaskFulfilled(Task task);

    event SubTaskFulfilledHandler SubTaskFulfilled;

    void TriggerSubTaskFulfilled(SubTask task);

    event ChapterFinishedHandler ChapterFinished;

    /// <summary>
    /// Unlike the other Trigger methods, this name keeps the Handler suffix.
    /// </summary>
    void TriggerChapterFinishedHandler(Chapter chapter);

    event InterlockingChangedHandler InterlockingChanged;

    /// <summary>
    /// Raising is deferred to the next frame, so handlers see the state after the current frame's
    /// changes.
    /// </summary>
    void TriggerInterlockingChangedInNextFrame();

    event EmptyPrimaryActionHandler EmptyPrimaryAction;

    void TriggerEmptyPrimaryAction();

    event EmptySecondaryActionHandler EmptySecondaryAction;

    void TriggerEmptySecondaryAction();

    event EmptyMiddleActionHandler EmptyMiddleAction;

    void TriggerEmptyMiddleAction();

    event CameraMovedHandler CameraMovedAction;

    void TriggerCameraMovedAction(float distance);

    /// <summary>
    /// The event is CameraZoomedAction, but its Trigger method drops the Action suffix and is named
    /// TriggerCameraZoomed.
    /// </summary>
    event CameraZoomedHandler CameraZoomedAction;

    void TriggerCameraZoomed(float distance);

    /// <summary>
    /// BoardCleared and CloseAllPanels are raised by methods that add an Action suffix:
    /// TriggerBoardClearedAction and TriggerCloseAllPanelsAction.
    /// </summary>
    event BoardClearedActionHandler BoardCleared;

    void TriggerBoardClearedAction();

    event CloseAllPanelsActionHandler CloseAllPanels;

    void TriggerCloseAllPanelsAction();

    event TrainWaitingHandler TrainWaiting;

    void TriggerTrainWaiting(Train train);

    event TrainStoppedAtSignalHandler TrainStoppedAtSignal;
    void TriggerTrainStoppedAtSignal(Train train, Semaphore stoppedAt, bool movedBefore);

    event TrainStoppedHandler TrainStopped;

    void TriggerTrainStopped(Train train, Node at);

    event TrainStopReasonsChangedHandler TrainStopReasonsChanged;

    /// <summary>
    /// The parameter name is singular, but it holds the whole previous set of stop reasons handed
    /// to TrainStopReasonsChanged handlers.
    /// </summary>
    void TriggerTrainStopReasonsChanged(Train train, ISet<StopReason> oldStopReason, bool sameSignalAsBefore);

    event TrainScheduleChangedHandler TrainScheduleChanged;

    /// <summary>
    /// oldScheduleEnd may be null. A train that had no schedule end before its first visits were
    /// set is reported with null here.
    /// </summary>
    void TriggerTrainScheduleChanged(Train train, IEnumerable<StationVisit> updatedVisits, TimeSpan? oldScheduleEnd);

    event TrainNotMovingReassuredHandler TrainNotMovingReassured;

    void TriggerTrainNotMovingReassured(Train train);

    event TrainAddedHandler TrainAdded;

    void TriggerTrainAdded(Train train);

    /// <summary>
    /// Arrival and departure are two events with the same delegate, each raised by its own Trigger
    /// method.
    /// </summary>
    event TrainStationVisitHandler TrainArrivedToStation;

    void TriggerTrainArrivedToStation(Train train, StationVisit scheduledVisit);

    event TrainStationVisitHandler TrainDepartedFromStation;

    void TriggerTrainDepartedFromStation(Train train, StationVisit scheduledVisit);

    event TimeCycleFinishedHandler TimeCycleFinished;

    void TriggerTimeCycleFinished();

    /// <summary>
    /// This event uses the framework Action&lt;T&gt; rather than a named delegate, so any void
    /// method taking one Multiplayer.RailRoutePlayer can be subscribed.
    /// </summary>
    event Action<Multiplayer.RailRoutePlayer> MultiplayerContextChanged;

    void TriggerMultiplayerContextChanged(Multiplayer.RailRoutePlayer player);

    event CycleReportReadyHandler CycleReportReady;

    void TriggerCycleReportReady();

    event NarrationStartedHandler NarrationStarted;

    void TriggerNarrationStarted(Narration narration);

    event NarrationStoppedHandler NarrationStopped;

    void TriggerNarrationStopped(Narration narration);

    event TimetableStopChangedHandler TimetableStopChanged;

    void TriggerTimetableStopChanged(Train train, StationVisit stationVisit);

    event InventoryCountChangedHandler InventoryCountChanged;

    void TriggerInventoryCountChanged();

    event InventoryPresenceChangedHandler InventoryPresenceChanged;

    void TriggerInventoryPresenceChanged();

    event ColorPreferenceChangedHandler ColorPreferenceChanged;

    void TriggerColorPreferenceChanged();

    event SelectStartedHandler SelectStarted;

    void TriggerSelectStarted(SelectObject selectObject);

    event LocalizationChangedHandler LocalizationChanged;

    void TriggerLocalizationChanged(Locale locale);

    event StationsLocalizationChangedHandler StationsLocalizationChanged;

    void TriggerStationsLocalizationChanged();

    event StartingResearchStateChangedHandler StartingResearchStateChanged;

    void TriggerStartingResearchStateChanged();

    event GameModeChangedHandler GameModeChanged;

    void TriggerGameModeChanged();

    event MapGameModeChangedHandler MapGameModeChanged;

    /// <summary>
    /// Raises MapGameModeChanged, despite the Editor in its name.
    /// </summary>
    void TriggerEditorGameModeChanged();

    event InteractionModeChangedHandler InteractionModeChanged;

    void TriggerInteractionModeChanged();

    event ConstructionModeChangedHandler ConstructionModeChanged;

    void TriggerConstructionModeChanged();

    event BuildingItemChangedHandler BuildingItemChanged;

    void TriggerBuildingItemChanged();

    event InterfaceConfigurationChangedHandler InterfaceConfigurationChanged;

    void TriggerInterfaceConfigurationChanged();

    event SemaphoreBuiltHandler SemaphoreBuilt;

    /// <summary>
    /// Here the Trigger method carries an On prefix that the event lacks. TriggerOnPlatformBought
    /// and TriggerOnAutoblockBought follow the same pattern.
    /// </summary>
    void TriggerOnSemaphoreBuilt(Semaphore semaphore);

    event SemaphoreBulldozedHandler SemaphoreBulldozed;

    void TriggerOnSemaphoreBulldozed(Semaphore semaphore);

    event CoachYardBuiltHandler CoachYardBuilt;

    void TriggerCoachYardBuilt(CoachYard coachYard);

    event TunnelBuiltHandler TunnelBuilt;

    void TriggerTunnelBuilt(Tunnel tunnel);

    event PlatformBoughtHandler PlatformBought;

    void TriggerOnPlatformBought(Track platform);

    event ManuallyAcceptedTrainInStationHandler ManuallyAcceptedTrainInStation;

    void TriggerManuallyAcceptedTrainInStation(Train train);

    /// <summary>
    /// Here it is reversed: the event is OnWaveStarted, and TriggerWaveStarted is the method that
    /// raises it.
    /// </summary>
    event WaveStartedHandler OnWaveStarted;

    void TriggerWaveStarted();

    event BenchmarkOverrideSetHandler BenchmarkOverrideSet;

    void TriggerBenchmarkOverrideSet();

    event WaveFinishedHandler OnWaveFinished;

    void TriggerWaveFinished(int waveOrdinal, bool wasFailed);

    event TimeSpeedChangedHandler TimeSpeedChanged;

    /// <summary>
    /// Pass both the step index and the multiplier it applies, so handlers need no table of speed
    /// steps.
    /// </summary>
    void TriggerTimeSpeedChanged(int index, float realMultiplier);

    event ResearchCompletedHandler ResearchCompleted;

    void TriggerResearchCompleted(ResearchItem researchItem);

    event SettingsChangedHandler SettingsChanged;

    void TriggerSettingsChanged();

    event LodChangedHandler LodChanged;

    void TriggerLodChanged(int newLevel);

    event ZoomChangedHandler ZoomChanged;

    void TriggerZoomChanged(float zoom);

    event ConnectionSpeedChangedHandler ConnectionSpeedChanged;

    /// <summary>
    /// A handler can compare the two values. For example, oldSpeed 80 and newSpeed 120 gives a rise
    /// of 40, and swapping them gives a drop of 40.
    /// </summary>
    void TriggerConnectionSpeedChanged(Connection connection, int oldSpeed, int newSpeed);

    event RejectContractConfirmationShownHandler RejectContractConfirmationShown;

    void TriggerRejectContractConfirmationShown(Contract contract);

    event TrainCrashedHandler TrainCrashed;

    void TriggerTrainCrashed(string firstTrainName, string secondTrainName);

    event OfferedContractsPanelShownHandler OfferedContractsPanelShown;

    void TriggerOfferedContractsPanelShown();

    event StationLimitReachedHandler StationLimitReached;

    void TriggerStationLimitReached();

    event TriggerIllustrationEndedHandler IllustrationEnded;

    void TriggerIllustrationEnded(string id);

    event TriggerIllustrationStartedHandler IllustrationStarted;

    void TriggerIllustrationStarted(string id);

    event AutoblockBoughtHandler AutoblockBought;

    void TriggerOnAutoblockBought(AutoBlock autoBlock);

    event StationColorChangedHandler StationColorChanged;

    void TriggerStationColorChanged();

    event CurrentControlSchemeChangedHandler CurrentControlSchemeChanged;

    /// <summary>
    /// Pass the scheme now in use first and the previous one second, in that order.
    /// </summary>
    void TriggerCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme);

    event BindingVisibilityChangedHandler BindingVisibilityChanged;

    void TriggerBindingVisibilityChanged(bool shown);

    event CompletionVisibilityChangedHandler CompletionVisibilityChanged;

    void TriggerCompletionVisibilityChanged(bool shown);

    event DifficultyVisibilityChangedHandler DifficultyVisibilityChanged;

    void TriggerDifficultyVisibilityChanged(bool shown);

    event DetailVisibilityChangedHandler DetailVisibilityChanged;

    void TriggerDetailVisibilityChanged(bool shown);

    event ResumeNavigationHandler ResumeNavigation;

    void TriggerResumeNavigation(GameObject gameObjectToSelect);

    event LastSelectedUpdatedHandler LastSelectedUpdated;

    void TriggerLastSelectedUpdated();

    event KeybindUpdatedHandler KeybindUpdated;

    void TriggerKeybindUpdated();

    event UIScaleResetHandler UIScaleReset;

    void TriggerUIScaleReset();

    event MenuTabSwitchedHandler MenuTabSwitched;

    void TriggerMenuTabSwitched();

    event MenuSubTabSwitchedHandler MenuSubTabSwitched;

    void TriggerMenuSubTabSwitched();

    event GameSavedHandler GameSaved;

    void TriggerGameSaved();

    event LevelSavedHandler LevelSaved;

    void TriggerLevelSaved();

    event MainMenuVisibilityChangedHandler MainMenuVisibilityChanged;

    void TriggerMainMenuVisibilityChanged(bool shown);

    event GameMenuVisibilityChangedHandler GameMenuVisibilityChanged;

    void TriggerGameMenuVisibilityChanged(bool shown);

    event TweensKilledHandler TweensKilled;

    void TriggerTweensKilled();

    event MapDeletedHandler MapDeleted;

    void TriggerMapDeleted(LevelDefinition deletedMap);

    event BuildModeOnHandler BuildModeOn;

    void TriggerBuildModeOn();

    event BuildModeOffHandler BuildModeOff;

    void TriggerBuildModeOff();

    event TrainHighlightedHandler TrainHighlightedStateChanged;

    /// <summary>
    /// Paired by name with TrainHighlightedStateChanged; TriggerTrainSelected likewise pairs with
    /// TrainSelectedStateChanged.
    /// </summary>
    void TriggerTrainHighlighted(Train train);

    event TrainSelectedHandler TrainSelectedStateChanged;

    void TriggerTrainSelected(Train train);

    event PlatformBuiltHandler PlatformBuilt;

    void TriggerPlatformBuilt(Platform platform);

    event PlatformBulldozedHandler PlatformBulldozed;

    void TriggerPlatformBulldozed(Platform platform);

    event PlatformRelocatedHandler PlatformRelocated;

    void TriggerPlatformRelocated(Platform platform, Track oldTrack, Track newTrack);

    event ConstructionActionInitiatedHandler ConstructionActionInitiated;

    /// <summary>
    /// Pass the execution result together with the action, so handlers can tell whether it ran and
    /// how.
    /// </summary>
    void TriggerConstructionActionInitiated(Vector2 gridPoint, IConstructionWorker constructionWorker, ConstructionAction constructionAction, ConstructionAction.ExecutionResult executionResult);

    event FocusViewStateChangedHandler FocusViewStateChanged;

    /// <summary>
    /// Takes the current focus view, but FocusViewStateChanged handlers receive only the active
    /// flag.
    /// </summary>
    void TriggerFocusViewStateChanged(IFocusView currentFocusView, bool focusViewActive);

    event BoardObjectBuiltHandler BoardObjectBuilt;

    void TriggerBoardObjectBuilt();

    event BuildButtonShortcutAddedHandler BuildButtonShortcutAdded;

    void TriggerBuildButtonShortcutAdded(string buildingItemId, int shortcut);

    event CloseNotificationHandler CloseNotification;

    void TriggerCloseNotification(InfoPanelsController.NotificationData notificationData);

    event GameIconPlaceableClickedHandler GameIconPlaceableClicked;

    void TriggerGameIconPlaceableClicked(GameIconPlaceable placeable);

    event PlaceablePlacedHandler PlaceablePlaced;

    void TriggerPlaceablePlaced(IPlaceable placeable, GameObject gameObject);

    event TrainDetailsShownHandler TrainDetailsShown;

    void TriggerTrainDetailsShown(Train train);

    event ConfigurationPanelVisibilityChangedHandler ConfigurationPanelVisibilityChanged;

    void TriggerConfigurationPanelVisibilityChanged(bool shown, IConfigurationPanelView changedPanel);

    event UIPanelVisibilityChangedHandler UIPanelVisibilityChanged;

    void TriggerUIPanelVisibilityChanged(AbstractUiView changedPanel);

    event StationClickedHandler StationClicked;

    void TriggerStationClicked(Station station);

    event OnInteractableElementHoveredHandler InteractableElementHovered;

    void TriggerInteractableElementHovered(Game.Board.IInteractable interactable);

    event OnExperiencePointsAwardedHandler ExperiencePointsAwarded;

    /// <summary>
    /// The parameter is named researchType here but tierType in the delegate. It is the same value,
    /// and the cap must be the one in force before this award.
    /// </summary>
    void TriggerExperiencePointsAwarded(ResearchType researchType, int amount, int maxPointsPerCycleBeforeAward);

    event OnNewUpgradeTierReachedHandler NewUpgradeTierReached;

    void TriggerNewUpgradeTierReached(ResearchType tierType, int newTier);

    event ShuntingCommandExecutedHandler ShuntingCommandExecuted;

    void TriggerShuntingCommandExecuted(Train train);

    event ShuntingCommandHighlightedHandler ShuntingCommandHighlighted;

    void TriggerShuntingCommandHighlighted(int ordinalNumber);

    event ShuntingCommandHighlightClearedHandler ShuntingCommandHighlightCleared;

    void TriggerShuntingCommandHighlightCleared();

    event SelectionStartedHandler SelectionStarted;

    void TriggerSelectionStarted();

    event SelectionFinishedHandler SelectionFinished;

    void TriggerSelectionFinished(IModelObject modelObject);

    event BottomBarHeightChangedHandler BottomBarHeightChanged;

    void TriggerBottomBarHeightChanged();

    event EditorTimetablePanelSizeChangedHandler EditorTimetablePanelSizeChanged;

    void TriggerEditorTimetablePanelSizeChanged();

    event ContractModifiedHandler ContractModified;

    void TriggerContractModified(Contract contract);

    /// <summary>
    /// This event reuses ContractModifiedHandler, so its handlers have the same one-Contract shape
    /// as those for ContractModified.
    /// </summary>
    event ContractModifiedHandler ContractInstanceScheduled;

    void TriggerContractInstanceScheduled(Contract contract);

    event ExpectDelaysEnabledChangedHandler ExpectDelaysEnabledChanged;

    void TriggerExpectDelaysEnabledChanged();

    event SaveDeletedHandler SaveDeleted;

    void TriggerSaveDeleted(SaveFile saveFile);

    event StarAwardedHandler StarAwarded;

    void TriggerStarAwarded(LevelDefinition level);

    event DiamondAwardedHandler DiamondAwarded;

    void TriggerDiamondAwarded(LevelDefinition level);

    event RebindActionStartedHandler RebindActionStarted;

    void TriggerRebindActionStarted(Guid reboundAction);

    event SinkBuiltHandler SinkBuilt;

    /// <summary>
    /// Set isFirstSinkInStation to true only for the station's first sink, so handlers run their
    /// per-station setup once.
    /// </summary>
    void TriggerSinkBuilt(SinkEntry sinkEntry, Station station, bool isFirstSinkInStation);

    event SinkBulldozedHandler SinkBulldozed;

    void TriggerSinkBulldozed(SinkEntry sinkEntry, Station station);

    event TransportDemandFulfilledHandler TransportDemandFulfilled;
    /// <summary>
    /// Pass the status held before this fulfilment and whether this is the first one.
    /// </summary>
    void TriggerTransportDemandFulfilled(TransportDemand transportDemand, TransportDemandStatus previousStatus, bool firstTime);

    /// <summary>
    /// Each maintenance event below is paired with its Trigger method on the next line, with no
    /// blank line between them.
    /// </summary>
    event NodeMaintenanceHandler NodeMalfunctioned;
    void TriggerNodeMalfunctioned(Node node);
    event NodeMaintenanceHandler NodeRepaired;
    void TriggerNodeRepaired(Node node);
    event TrainIncidentHandler TrainBrokeDown;
    void TriggerTrainBrokeDown(Train train);
    event TrainIncidentHandler TrainRecovered;
    void TriggerTrainRecovered(Train train);
    event ServiceLocoRosterChangedHandler ServiceLocoRosterChanged;
    void TriggerServiceLocoRosterChanged(Game.MaintenanceDepot depot);
    event MaintenanceOverlayToggledHandler MaintenanceOverlayToggled;
    /// <summary>
    /// The bool reports the overlay's new state, true when it is switched on and false when it is
    /// switched off.
    /// </summary>
    void TriggerMaintenanceOverlayToggled(bool active);
    /// <summary>
    /// Drops the listeners that were registered as transient.
    /// </summary>
    void ClearTransient();
}
