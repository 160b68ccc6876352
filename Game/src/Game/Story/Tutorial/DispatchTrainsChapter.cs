/*
 * Runs the tutorial chapter in which the player dispatches commuter trains and then builds a
 * track. On activation it accepts six commuter contracts and picks the earliest scheduled train as
 * the target of the timetable-check task. Event handlers then react to waiting trains, clicks,
 * signals and ended narrations with voice hints, most of them played once behind a bool flag. When
 * commuter train 2021 is on board and both build cells are free, a construction narration starts;
 * when it ends, the build-track task is added. The nested state class carries the flags and
 * train/narration references across a save, and OnDestroy unsubscribes every handler and installs
 * the building and routing constraints used after this chapter.
 */
using Game.Achievements;
using Game.Board;
using Game.Board.Build;
using Game.Contract;
using Game.Context;
using Game.Hud;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.Modals;
using Game.Narrations;
using Game.Railroad;
using Game.Schedule;
using Game.Story;
using Game.Story.Tutorial;
using Game.Tasks;
using Game.Time;
using Game.Train;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using Utils;
using Random = UnityEngine.Random;

namespace Game.Story.Tutorial
{
	public class DispatchTrainsChapter : Chapter
	{
		/// <summary>
		/// Snapshot of the chapter for saving; Load rebuilds a chapter with the same flags and
		/// resolves the saved train and narration references back to live objects.
		/// </summary>
		[Serializable]
		public class DispatchTrainChapterState : SavedChapterState
		{
			private readonly bool buildTaskCreated;
			/// <summary>
			/// Kept so that a construction narration still playing at save time can, once it stops
			/// after loading, still be matched in NarrationStopped and create the build task.
			/// </summary>
			private readonly Narration.SavedNarrationReference buildingIntroNarration;
			private readonly bool firstNarrationPlayed;
			private readonly bool firstEndNarrationPlayed;
			private readonly TimeSpan startTime;
			private readonly bool trainEnterReminderWasPlayed;
			/// <summary>
			/// Null when no train has raised TrainWaiting yet, so both the constructor and Load
			/// guard it.
			/// </summary>
			private readonly Train.Train.SavedTrainReference waitingTrain;
			private readonly bool trainAcceptHintWasPlayed;
			private readonly bool shortcutNoteWasPlayed;
			private Train.Train.SavedTrainReference upcomingTrain;

			private DispatchTrainChapterState()
			{
			}

			public DispatchTrainChapterState(DispatchTrainsChapter item) : base(item)
			{
				buildTaskCreated = item.buildTaskCreated;
				firstNarrationPlayed = item.firstStartNarrationPlayed;
				firstEndNarrationPlayed = item.firstEndNarrationPlayed;
				startTime = item.startTime;
				trainEnterReminderWasPlayed = item.trainEnterReminderWasPlayed;
				trainAcceptHintWasPlayed = item.trainAcceptHintWasPlayed;
				shortcutNoteWasPlayed = item.shortcutNoteWasPlayed;
				if (item.waitingTrain != null)
				{
					waitingTrain = new Train.Train.SavedTrainReference(item.waitingTrain);
				}

				if (item.buildingIntroNarration != null)
				{
					buildingIntroNarration = new Narration.SavedNarrationReference(item.buildingIntroNarration);
				}

				upcomingTrain = new Train.Train.SavedTrainReference(item.upcomingTrain);
			}

			public override Chapter Load()
			{
				var instance = new DispatchTrainsChapter
				{
					buildTaskCreated = buildTaskCreated,
					firstStartNarrationPlayed = firstNarrationPlayed,
					firstEndNarrationPlayed = firstEndNarrationPlayed,
					startTime = startTime,
					trainEnterReminderWasPlayed = trainEnterReminderWasPlayed,
					trainAcceptHintWasPlayed = trainAcceptHintWasPlayed,
					shortcutNoteWasPlayed = shortcutNoteWasPlayed,
					upcomingTrain = upcomingTrain?.Load()
				};
				// Runs after the object initializer, so the base part is restored on an instance
				// that already holds this chapter's own fields.
				LoadBase(instance);
				if (waitingTrain != null)
				{
					instance.waitingTrain = waitingTrain.Load();
				}

				if (buildingIntroNarration != null)
				{
					instance.buildingIntroNarration = buildingIntroNarration.Load();
				}

				return instance;
			}
		}

		public override bool ShouldActivate => true;
		/// <summary>
		/// The build task spans these two cells, from (44,33) to (44,35); both must hold only free
		/// tracks before the construction narration can start.
		/// </summary>
		private readonly GridCell buildStartCell = Ctx.Deps.GameGrid.GetGridCell(44, 33);
		private readonly GridCell buildEndCell = Ctx.Deps.GameGrid.GetGridCell(44, 35);
		private Narration buildingIntroNarration;
		private bool buildTaskCreated;
		private bool firstStartNarrationPlayed;
		private bool firstEndNarrationPlayed;
		private TimeSpan startTime;
		private bool trainEnterReminderWasPlayed;
		private Train.Train waitingTrain;
		private bool trainAcceptHintWasPlayed;
		private bool shortcutNoteWasPlayed;
		private Train.Train upcomingTrain;

		public override void OnRegister()
		{
			// Until the build task exists, the construction constraint answers false for every
			// grid point, type and action.
			if (!buildTaskCreated)
			{
				Ctx.Deps.ConstructionController.BuildingConstraint =
					(gridPoint, type, action) => false;
			}
		}

		public override void OnActivate()
		{
			base.OnActivate();

			Ctx.Deps.NarrationController.Play(new NarrationDefinition("dispatch_trains").Immediately());

			AddAcceptedContracts();

			Ctx.Deps.MusicController.ChangeMixTo(MusicController.MixType.Custom);
			Ctx.Deps.MusicController.StartOfficeAmbient();
			Ctx.Deps.MusicController.SetLayerIntensities(0f);
			Ctx.Deps.MusicController.AddLayer(0.8f);
		}

		public override void OnFixedUpdateCall()
		{
			base.OnFixedUpdateCall();

			// The accept hint is armed again each time TrainWaiting stores a new waiting train.
			if (waitingTrain == null || trainAcceptHintWasPlayed)
			{
				return;
			}

			// Fires once the clock is within 50 seconds of the waiting train's first scheduled
			// visit and that train still exists off the board; for a 10:05:00 visit the hint can
			// play from 10:04:10.
			if (Ctx.Deps.GameControllers.TimeController.CurrentTime >= waitingTrain.FirstScheduled.From.Subtract(TimeSpan.FromSeconds(50)) &&
				Ctx.Deps.TrainRepository.Trains.Any(train => !train.OnBoard && !train.Disposed && train == waitingTrain))
			{
				trainAcceptHintWasPlayed = true;
				Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("train_accept_hint").Immediately());
			}
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();

			Ctx.Deps.MusicController.ClearIntensityOverride();
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainPassedPoint);
			Ctx.Deps.EventManager.TrainStoppedAtSignal += TrainStoppedAtSignal;
			Ctx.Deps.EventManager.NarrationStopped += NarrationStopped;
			Ctx.Deps.EventManager.TrainWaiting += TrainWaiting;
			Ctx.Deps.EventManager.TaskFulfilled += OnTaskFulfilled;
		}

		private void OnTaskFulfilled(Game.Tasks.Task task)
		{
			if (task is CheckTimetableTask)
			{
				// The on-time dispatching task, given 4 and startTime, is only added once the
				// timetable check made after the opening narration is done.
				lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(DispatchTrainsOnTimeTask.Create(4, startTime));
			}
			if (task is BuildTrackTask)
			{
				Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.StoryTrackBuilder);
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainScheduleFinished, TrainScheduleFinished);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeClicked, NodeClicked);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainPassedPoint);
			Ctx.Deps.EventManager.TrainStoppedAtSignal -= TrainStoppedAtSignal;
			Ctx.Deps.EventManager.NarrationStopped -= NarrationStopped;
			Ctx.Deps.EventManager.TrainWaiting -= TrainWaiting;
			Ctx.Deps.EventManager.TaskFulfilled -= OnTaskFulfilled;

			Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = null;
			// After this chapter, the constraint is false only where a conductor office belonging
			// to Dejvice stands; a cell with no office gives null, which differs from the station,
			// so it yields true.
			Ctx.Deps.ConstructionController.BuildingConstraint =
				(gridPoint, type, action) => Ctx.Deps.GameBoard.GetObject<Building.ConductorOffice.BoardConductorOffice>(gridPoint)?.OfficePlaceable.Office.Station != Ctx.Deps.StationRepository.GetStationByName("Dejvice");
		}

		private void TrainScheduleFinished(object[] args)
		{
			var train = (Train.Train)args[0];
			// Finished schedules from before the contracts' startTime are ignored.
			if (Ctx.Deps.GameControllers.TimeController.CurrentTime < startTime)
			{
				return;
			}
			if (train.AllVisitsOnTime)
			{
				// The on-time narration plays only for the first punctual train, while the delay
				// narration plays for every late one.
				if (firstEndNarrationPlayed)
				{
					return;
				}

				firstEndNarrationPlayed = true;
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_end").Immediately());
			}
			else
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_delay").Immediately());
			}
		}

		private void TrainWaiting(Train.Train train)
		{
			Ctx.Deps.MusicController.AddLayer(0.8f);
			Ctx.Deps.GameControllers.TimeController.TimeNormal();
			// This runs before the start narration below, so the reminder can only come on a later
			// waiting train, never in the same call that plays the start narration.
			if (!trainEnterReminderWasPlayed && firstStartNarrationPlayed)
			{
				trainEnterReminderWasPlayed = true;
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_enter_reminder").Immediately());
			}

			waitingTrain = train;
			trainAcceptHintWasPlayed = false;
			// The start narration waits for a commuter train of contract "102", which is the first
			// Dejvice–Bubny contract made by AddAcceptedContracts.
			if (!firstStartNarrationPlayed &&
				train.TrainType == TrainType.COMMUTER &&
				train.ContractLeg.Contract.ContractNumber == "102")
			{
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("train_on_time_start").Immediately());
				firstStartNarrationPlayed = true;
			}
		}

		private void InitBuildTrackTaskIfPossible(object[] arg0)
		{
			// A non-null narration means the construction intro is already playing, and the build
			// task only has to wait for it to end.
			if (buildingIntroNarration != null)
			{
				return;
			}
			if (buildTaskCreated)
			{
				return;
			}
			if (!Ctx.Deps.TrainRepository.GetTrainByTypeAndNumber(TrainType.COMMUTER, 2021).OnBoard)
			{
				return;
			}

			// Manual signals next to Dejvice tracks are released before the free-track checks
			// below, so routes they held don't keep the build cells allocated.
			Ctx.Deps.GameControllers.ManualRoutingController.DeallocateAllocatedManualSemaphores(
				Ctx.Deps.NodeRepository.GetSemaphores().Where(semaphore => semaphore.Connections.OfType<Track>()
					.Any(t => t.Platform?.Station?.Name == "Dejvice")));

			// If either cell still has a non-free track, this returns and waits for the next
			// train, node right-click or train-passed event to retry.
			if (buildStartCell.GetBoardTracks().Any(t => t.Track.AllocationState != Node.State.Free))
			{
				return;
			}

			if (buildEndCell.GetBoardTracks().Any(t => t.Track.AllocationState != Node.State.Free))
			{
				return;
			}

			buildingIntroNarration = Ctx.Deps.NarrationController.Play(new NarrationDefinition("construction_start").Immediately().WithTimeSpeedConstraint(1));
			// While building, manual routing is refused for any signal connected to a Dejvice
			// platform track, so no train is routed over the construction area.
			Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = semaphore =>
				!semaphore.Connections.OfType<Track>().Any(t => t.Platform?.Station?.Name == "Dejvice");

			// The retry events are dropped here; the task itself is created in NarrationStopped
			// once this narration ends.
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainSpawned, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, InitBuildTrackTaskIfPossible);
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.NodeRightClicked, InitBuildTrackTaskIfPossible);
		}

		private void OnTrainPassedPoint(object[] args)
		{
			if (shortcutNoteWasPlayed)
			{
				return;
			}

			var train = (Train.Train)args[0];
			var node = Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:45:34");
			// The note fires once, for the first freight train passing switch 45:34 after the
			// build task exists; the node is compared to args[1] as an object reference.
			if (buildTaskCreated && train.TrainType == TrainType.FREIGHT && (node as object) == args[1])
			{
				shortcutNoteWasPlayed = true;
				Ctx.Deps.NarrationController.Play(new NarrationDefinition("short_route_note").Immediately());
			}
		}

		private void NarrationStopped(Narration narration)
		{
			if (narration.Voiceover == "stretch1")
			{
				Ctx.Deps.MusicController.IncreaseIntensity();
			}
			if (narration.Voiceover == "dispatch_trains")
			{
				var dejvice = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
				// When the opening narration ends, the player is asked to check the Dejvice
				// timetable for the train picked in AddAcceptedContracts.
				Ctx.Deps.GameControllers.TasksController.AddTask(CheckTimetableTask.Create(dejvice, upcomingTrain));

				if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is TrainBottomBarPlaceable)
				{
					Ctx.Deps.UI.BottomBarController.ShowBottomBar(new GeneralBottomBarPlaceable());
				}
			}

			// Only the end of the construction intro creates the build task; clearing the field
			// first keeps a second stop of the same narration from adding it again.
			if (narration != buildingIntroNarration)
			{
				return;
			}
			buildingIntroNarration = null;
			Ctx.Deps.GameControllers.TasksController.AddTask(BuildTrackTask.Create(buildStartCell, buildEndCell));
			buildTaskCreated = true;
		}

		private void TrainStoppedAtSignal(Train.Train train, Semaphore stoppedAt, bool movedBefore)
		{
			// Only signals with at most one connection, and trains that had moved before stopping,
			// trigger the reverse reminder.
			if (stoppedAt.Connections.Count > 1)
			{
				return;
			}

			if (!movedBefore)
			{
				return;
			}

			Ctx.Deps.GameControllers.TimeController.TimeNormal();
			Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("reverse_reminder"));
		}

		private void NodeClicked(object[] args)
		{
			// A click on an allocated switch explains that it is locked; for manual signals, an
			// allocated one gets the stop reminder and one that is not acting gets the
			// not-clickable note.
			if (args[0] is Switch && (args[1] as Node.State?) == Node.State.Allocated) 
			{
				Ctx.Deps.GameControllers.TimeController.TimeNormal();
				Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("switch_locked_note"));
			}
			else if (args[0] is Semaphore semaphore && semaphore.Type == Semaphore.SemaphoreType.Manual)
			{
				if ((args[1] as Node.State?) == Node.State.Allocated)
				{
					Ctx.Deps.GameControllers.TimeController.TimeNormal();
					Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_stop_reminder"));
				}
				else if (!semaphore.IsActing)
				{
					Ctx.Deps.GameControllers.TimeController.TimeNormal();
					Ctx.Deps.NarrationController.PlayIfSilence(new NarrationDefinition("signal_not_clickable_note"));
				}
			}
		}

		public override void OnSkip()
		{
			base.OnSkip();
			// A skipped chapter still gets its contracts and startTime, which the later tutorial
			// depends on.
			AddAcceptedContracts();
		}

		private void AddAcceptedContracts()
		{
			// Contract times are built from this start; the current time is rounded up to a minute
			// using the 3-minute argument.
			startTime = TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime,
				TimeSpan.FromMinutes(3));

			// Three rounds create trains Com1020, Com1030 and Com1040 on Dejvice–Bubny–Dejvice at
			// startTime plus 0, 20 and 40 minutes, with contracts 102 to 104. They also create
			// Com2020 to Com2040 to the docks, 12 minutes after each of those, with contracts 202
			// to 204.
			for (int i = 0; i < 3; i++)
			{
				var timeOffset = TimeSpan.FromMinutes(i * 20);
				var number = i + 1;
				var dejviceBubnyDejvice = Game.Level.TrainLibray.DejviceBubnyDejvice($"Com10{number + 1}0", startTime + timeOffset);
				var dejviceToDocks = Game.Level.TrainLibray.DejviceToDocks($"Com20{number + 1}0", startTime + TimeSpan.FromMinutes(12) + timeOffset);
				var contract1 = Ctx.Deps.ContractController.CreateContractFromPrototype(
					dejviceBubnyDejvice,
					TrainType.COMMUTER,
					dejviceBubnyDejvice.ScheduledVisits.First().Station,
					ReuseMode.ARRIVE_EXIT,
					$"{101 + number}",
					true,
					TimeSpan.FromHours(1),
					mandatoryCount: 3,
					maxCount: null,
					paymentPerTrain: 4000,
					delayPenalization: 400,
					wrongPlatformPenalization: 100,
					expectedAverageSpeed: 33, status: ContractStatus.OFFERED);
				Ctx.Deps.ContractController.AcceptContract(contract1);
				Ctx.Deps.ContractController.AcceptContractConditions(contract1);

				var contract2 = Ctx.Deps.ContractController.CreateContractFromPrototype(
					dejviceToDocks,
					TrainType.COMMUTER,
					dejviceToDocks.ScheduledVisits.First().Station,
					ReuseMode.ARRIVE_EXIT,
					$"{201 + number}",
					true,
					TimeSpan.FromHours(1),
					mandatoryCount: 3,
					maxCount: null,
					paymentPerTrain: 2000,
					delayPenalization: 100,
					wrongPlatformPenalization: 100,
					expectedAverageSpeed: 33, status: ContractStatus.OFFERED);
				Ctx.Deps.ContractController.AcceptContract(contract2);
				Ctx.Deps.ContractController.AcceptContractConditions(contract2);
			}

			// Min throws on an empty timetable, so this relies on the contracts above having
			// scheduled trains; with equal first times, the first listed train wins.
			var scheduledTrains = Ctx.Deps.Timetable.GetScheduledTrains();
			var minFrom = scheduledTrains.Min(train => train.FirstScheduled.From);
			upcomingTrain = scheduledTrains.First(train => train.FirstScheduled.From == minFrom);
		}

		public override SavedChapterState GetSavedState() => new DispatchTrainChapterState(this);
	}
}
