/*
 * Defines a tutorial task in which the player earns money, opens the build menu, picks the
 * conductor office, builds it for a given station, closes the menu, and then finds and accepts
 * that station's contract. The goal counts as met once any placed conductor office belongs to the
 * target station. That check runs on every BoardObjectBuilt event and again whenever the task
 * becomes active or is loaded as active. The nested state class saves only the station reference
 * and the base state, and Load rebuilds the task through the private constructor, so its event
 * subscription comes back with it.
 */
using System;
using System.Linq;
using Game.Building.ConductorOffice;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using Game.Board.Sensor;
using Game.Context;

namespace Game.Tasks
{
	public class BuildConductorOfficeTask : Task
	{
		[Serializable]
		public class BuildConductorOfficeTaskState : SavedTaskState
		{
			private SavedStationReference station;

			private BuildConductorOfficeTaskState()
			{
			}

			/// <summary>
			/// Stores the station as a SavedStationReference so that Load can resolve it back into
			/// a Station.
			/// </summary>
			public BuildConductorOfficeTaskState(BuildConductorOfficeTask item) : base(item) =>
				this.station = new Game.Railroad.SavedStationReference(item.stationToUnlock);

			public override Task Load()
			{
				// Passes the saved uuid so the reloaded task keeps its identity, and LoadBase then
				// applies the saved base state to this new instance.
				BuildConductorOfficeTask loaded = new BuildConductorOfficeTask(this.station.Load(), this.uuid);
				this.LoadBase(loaded);
				return loaded;
			}
		}


		private readonly Station stationToUnlock;

		private BuildConductorOfficeTask(Station stationToUnlock, string uuid = null) : base(uuid)
		{
			this.stationToUnlock = stationToUnlock;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_conductor_office");
			this.SetDescription(descriptionStr);
			// The subscription is made in the constructor that both Create and Load use, and
			// OnDestroy removes it again.
			Ctx.Deps.EventManager.BoardObjectBuilt += this.OnBoardObjectBuilt;
		}

		public static BuildConductorOfficeTask Create(Station stationToUnlock, Vector2 conductorOfficeGridPoint, int moneyToGet)
		{
			BuildConductorOfficeTask task = new BuildConductorOfficeTask(stationToUnlock);

			task.AddSubTask(new GetMoneySubTask(
				moneyToGet,
				"get_office_money",
				true,
				false,
				true
			));

			task.AddSubTask(
				new OpenBuildMenuSubTask(
					"open_construction_menu_office",
					true,
					true,
					false,
					true,
					false,
					true
				)
			);

			task.AddSubTask(
				new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<ConductorOfficeItem>(),
					"select_conductor_office_item",
					false,
					true,
					false
				)
			);
			task.AddSubTask(
				new BuildConductorOfficeSubTask(
					stationToUnlock,
					conductorOfficeGridPoint
				)
			);

			task.AddSubTask(new CloseBuildMenuSubTask(
					"close_construction_menu_office",
					false,
					true,
					false,
					true
				)
			);

			task.AddSubTask(new FindContractSubTask(stationToUnlock));
			task.AddSubTask(new AcceptContractSubTask(stationToUnlock, "accept_contract_holesovice", true, false, true, false));

			// Sets the icon of subtask index 0, the money step, to sit above its target.
			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

			return task;
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			// Checking at once means an office built before activation, or before a load, still
			// fulfils the goal without waiting for another build event.
			this.CheckIfConductorOfficeBuilt();
		}

		private void OnBoardObjectBuilt()
		{
			this.CheckIfConductorOfficeBuilt();
		}

		private void CheckIfConductorOfficeBuilt()
		{
			// Offices are matched to the station with ==, so offices for other stations do not
			// count, and if there are no offices on the board nothing happens.
			if (Ctx.Deps.PlaceableController
				.GetPlaceablesOfType<ConductorOfficePlaceable>()
				.Any(placeable => placeable.Office.Station == this.stationToUnlock)
			)
			{
				this.OnPrincipalGoalFulfilled();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.BoardObjectBuilt -= this.OnBoardObjectBuilt;
		}

		public override SavedTaskState GetSavedState() =>
			new BuildConductorOfficeTaskState(this);
	}
}
