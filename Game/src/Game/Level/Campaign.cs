/*
 * Sets up the campaign level through its script. On start, the train library is given the station
 * map, and then one of two paths runs. Without narrated story, three pairs of commuter contracts
 * are created and accepted at once. With narrated story, a research constraint is installed, a
 * fixed sequence of story chapters is registered, and one switch near Docks is flipped. Save and
 * Load carry three flags through SavedCampaign, and Load installs the research constraint again
 * because the delegate itself is not part of the saved state.
 */
using Game.Railroad;
using Game.Schedule;
using Game.Story.Illustrations;
using Game.Story.Tutorial;
using Game.Story.Tutorial.MiniTutorialChapters;
using UnityEngine;
using System;
using System.Linq;
using Game.Contract;
using Game.Story;
using Game.Context;
using Game.Time;

namespace Game.Level
{
	public class Campaign : Level
	{
		public Campaign()
		{
			LevelScript = new CampaignScript();
		}

		public const String RushHourTrial = "RushHourTrial";
		public const String RushHourPassed = "RushHourPassed";

		public class CampaignScript : LevelScript
		{
			/// <summary>
			/// Nullable, so Load only overwrites it when the saved value is set; otherwise it keeps
			/// its current value.
			/// </summary>
			public bool? HasPlayerHelpedMilos;
			public bool HasPlayerGivenMilosPersonalRecords;
			public bool HasFinishedBasicTracksUpgrade;

			protected override void Start()
			{
				// Runs before either branch, so the library already has the station map when
				// AddAcceptedContracts builds trains from it.
				TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());

				// Without narrated story, no chapters are registered; the player just starts with
				// pre-accepted contracts.
				if (!Ctx.Deps.LevelController.StartSettings.NarratedStoryEnabled) {
					AddAcceptedContracts();
					return;
				}

				Debug.Log("Starting the campaign");

				Station station = Ctx.Deps.StationRepository.GetStationByName("Dejvice");
				// A direct cast throws if the named node exists but has another type; a null
				// lookup result stays null.
				Semaphore leftSemaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:47:34");
				Semaphore rightSemaphore = (Semaphore)Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:32");
				Track leftTrack = (Track)Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:47,34-52,34:0");
				Track rightTrack = (Track)Ctx.Deps.NodeRepository.GetNodeByName("Node:Track:26,33-31,33:0");

				// Installed before the chapters are registered, so the basic track speed research
				// is locked from the start of the story.
				SetResearchConstraint();

				// Chapters are registered in this order, with wait chapters of 10 s, 15 s, 15 min
				// and 3 s placed between some of them.
				Ctx.Deps.StoryController.RegisterChapter(new IntroductionChapter(rightSemaphore));
				Ctx.Deps.StoryController.RegisterChapter(new RoutingChapter());

				Ctx.Deps.StoryController.RegisterChapter(new BeforeFirstTrainChapter());
				Ctx.Deps.StoryController.RegisterChapter(new FirstTrainChapter(leftTrack, leftSemaphore, rightTrack));
				Ctx.Deps.StoryController.RegisterChapter(new BeforeDispatchTrainsChapter());
				Ctx.Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(10)));
				Ctx.Deps.StoryController.RegisterChapter(new DispatchTrainsChapter());

				Ctx.Deps.StoryController.RegisterChapter(new IllustrationCreditsChapter());

				Ctx.Deps.StoryController.RegisterChapter(new BeforeContractsChapter());
				Ctx.Deps.StoryController.RegisterChapter(new AcceptContractsChapter());
				Ctx.Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(15)));
				Ctx.Deps.StoryController.RegisterChapter(new AutoAcceptTrainsUpgradeChapter());

				Ctx.Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromMinutes(15)));
				Ctx.Deps.StoryController.RegisterChapter(new FirstTimetableMapChapter());
				Ctx.Deps.StoryController.RegisterChapter(new WaitChapter(TimeSpan.FromSeconds(3)));
				Ctx.Deps.StoryController.RegisterChapter(new AfterFirstTimetableMapChapter());
				Ctx.Deps.StoryController.RegisterChapter(new Story.Tutorial.EventBasedChapters.TrainCrashedNoteChapter());
				Ctx.Deps.StoryController.RegisterChapter(new Story.Tutorial.EventBasedChapters.RedContractsHintChapter());
				Ctx.Deps.StoryController.RegisterChapter(new RegisterEventBasedChaptersChapter());

				// special opened switch
				Switch switch1 = ((Ctx.Deps.StationRepository.GetStationByName("Docks").Tracks[1].EndPoints[1] as Semaphore)?.Front as Track)?.EndPoints[1] as Switch;
				// The `as` casts and `?.` make the Semaphore, Track and Switch steps optional: if
				// any step has another type or is null, no switch is changed.
				switch1?.ChangeConnectionForward();
			}

			private void AddAcceptedContracts()
			{
				// Base departure time, derived from the current game time by CeilToNextMinute;
				// every train below is offset from it.
				TimeSpan departureOffsets = TimeController.CeilToNextMinute(Ctx.Deps.GameControllers.TimeController.CurrentTime, TimeSpan.FromMinutes(1));
				int departureInterval = 20; // Train departurures shift in minutes between each contract
				int trains = 3;
				// Each pass makes one Dejvice–Bubny–Dejvice train and one Dejvice-to-Docks train
				// 12 minutes later. For i=0 this gives names Com1020/Com2020, ids 102/202,
				// departures at base and base+12 min. For i=2 it gives Com1040/Com2040, ids
				// 104/204, at base+40 and base+52 min.
				for (int i = 0; i < trains; i++) {
					TimeSpan departureOffset = TimeSpan.FromMinutes(i * departureInterval);
					int train_no = i + 1;
					Train.Train train10 = TrainLibray.DejviceBubnyDejvice($"Com10{train_no+1}0", departureOffsets + departureOffset);
					Train.Train train20 = TrainLibray.DejviceToDocks($"Com20{train_no+1}0", departureOffsets + TimeSpan.FromMinutes(12) + departureOffset);
					// Created in OFFERED status and accepted on the next line. The contract's
					// station is the train's first scheduled visit, so ScheduledVisits must not be
					// empty.
					Contract.Contract contract = Ctx.Deps.ContractController.CreateContractFromPrototype(
						train10,
						TrainType.COMMUTER,
						train10.ScheduledVisits.First().Station,
						ReuseMode.ARRIVE_EXIT,
						$"{100 + train_no + 1}",
						true,
						TimeSpan.FromHours(1),
						3,
						null,
						4000,
						400,
						100,
						33,
						1,
						0,
						ContractStatus.OFFERED
					);
					Ctx.Deps.ContractController.AcceptContract(contract);

					Contract.Contract contract2 = Ctx.Deps.ContractController.CreateContractFromPrototype(
						train20,
						TrainType.COMMUTER,
						train20.ScheduledVisits.First().Station,
						ReuseMode.ARRIVE_EXIT,
						$"{200 + train_no + 1}",
						true,
						TimeSpan.FromHours(1),
						3,
						null,
						2000,
						100,
						100,
						33,
						1,
						0,
						ContractStatus.OFFERED
					);
					Ctx.Deps.ContractController.AcceptContract(contract2);
				}
			}

			private void SetResearchConstraint()
			{
				// When the upgrade is already finished, no constraint is set here and any existing
				// one is left in place.
				if (!HasFinishedBasicTracksUpgrade) {
					ResearchController.ResearchItem basicTracksItem = Ctx.Deps.ResearchController.GetResearchItem(ResearchController.Research.TrackSpeed, Connection.Speeds[1], true);
					// The lambda captures basicTracksItem. Every other item passes; the basic
					// track speed item (Connection.Speeds[1]) passes only once it is researched.
					Ctx.Deps.ResearchController.UnlockingConstraint = (researchItem) => !Equals(basicTracksItem, researchItem) || researchItem.Researched;
				}
			}

			public override LevelState Save()
			{
				// Step and DispatchTrainsTaskDone are written as 0; Load reads only the three
				// flags.
				return new SavedCampaign(0, 0, HasPlayerHelpedMilos, HasPlayerGivenMilosPersonalRecords, HasFinishedBasicTracksUpgrade);
			}

			public override void Load(LevelState state)
			{
				// Without narrated story, nothing is restored: the flags keep their defaults and
				// no research constraint is installed.
				if (!Ctx.Deps.LevelController.StartSettings.NarratedStoryEnabled) {
					return;
				}

				PlayerSettings.SetStoryStarted(true);
				TrainLibray.Setup(Ctx.Deps.StationRepository.GetStationMap());
				SavedCampaign saved = state as SavedCampaign;
				if (saved.HasPlayerHelpedMilos.HasValue)
				{
					HasPlayerHelpedMilos = saved.HasPlayerHelpedMilos.Value;
				}
				HasPlayerGivenMilosPersonalRecords = saved.HasPlayerGivenMilosPersonalRecords;
				HasFinishedBasicTracksUpgrade = saved.HasFinishedBasicTracksUpgrade;
				// The constraint delegate is not saved, so it is rebuilt from the restored flag.
				SetResearchConstraint();
			}
		}

		[Serializable]
		public class SavedCampaign : LevelState
		{
			public readonly int Step;
			public readonly int? DispatchTrainsTaskDone;
			public readonly bool? HasPlayerHelpedMilos;
			public readonly bool HasPlayerGivenMilosPersonalRecords;
			public readonly bool HasFinishedBasicTracksUpgrade;
			private SavedCampaign() { }
			public SavedCampaign(int step, int dispatchTrainsTaskDone, bool? hasPlayerHelpedMilos, bool hasPlayerGivenMilosPersonalRecords, bool hasFinishedBasicTracksUpgrade)
			{
				Step = step;
				DispatchTrainsTaskDone = dispatchTrainsTaskDone;
				HasPlayerHelpedMilos = hasPlayerHelpedMilos;
				HasPlayerGivenMilosPersonalRecords = hasPlayerGivenMilosPersonalRecords;
				HasFinishedBasicTracksUpgrade = hasFinishedBasicTracksUpgrade;
			}
		}
	}
}
