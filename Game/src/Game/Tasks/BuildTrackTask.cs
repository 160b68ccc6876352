/*
 * Defines a tutorial task, marked Additional, in which the player opens the build menu, selects
 * the track item with speed index 0, clicks a start cell and an end cell, and closes the menu. Any
 * TrackBuilt event fulfils the goal. The constructor, shared by Create and Load, releases all
 * allocated manual semaphores and blocks manual routing. Activation sets a time speed constraint
 * of 1, and OnDestroy clears all three constraints and plays a narration. Only the uuid and base
 * state are saved.
 */
using System;
using System.Linq;
using Game.Board.Build;
using Game.Building.Track;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks.SubTasks;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
	public class BuildTrackTask : Task
	{
		[Serializable]
		public class BuildTrackTaskState : SavedTaskState
		{
			private BuildTrackTaskState()
			{
			}

			public BuildTrackTaskState(BuildTrackTask item) : base(item)
			{
			}

			public override Task Load()
			{
				// Only the uuid is saved, so the reloaded task is rebuilt from it and LoadBase
				// then restores the base state.
				BuildTrackTask loaded = new BuildTrackTask(this.uuid);
				this.LoadBase(loaded);
				return loaded;
			}
		}
		
		private BuildTrackTask(string uuid = null) : base(uuid)
		{
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackBuilt, this.OnTrackBuilt);
			// This runs on every construction, reload included, so semaphores allocated before the
			// task began are released each time.
			Ctx.Deps.GameControllers.ManualRoutingController.DeallocateAllocatedManualSemaphores(Ctx.Deps.NodeRepository.GetSemaphores());
			// The predicate returns false for every input, so manual routing stays blocked until
			// OnDestroy sets the constraint back to null.
			Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = _ => false;
		}

		public override bool Additional => true;
		public static BuildTrackTask Create(GridCell buildStartCell, GridCell buildEndCell)
		{
			BuildTrackTask task = new BuildTrackTask();

			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_track");
			task.SetDescription(descriptionStr);

			task.AddSubTask(new OpenBuildMenuSubTask("build_open", true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItems<TrackItem>().First(trackItem => trackItem.TrackSpeedIdx == 0),
					"select_track",
					true,
					true,
					false)
			);
			// The start click comes before the end click, which matches the order of the clicked
			// cells.
			task.AddSubTask(new BuildClickSubTask(
					buildStartCell,
					"subtask_build_start",
					"build_track")
			);
			task.AddSubTask(new BuildClickSubTask(
					buildEndCell,
					"subtask_build_end",
					"finish_track")
			);
			task.AddSubTask(new CloseBuildMenuSubTask("build_close", true, true, true, false));
			

			return task;
		}

		protected override void AfterActivationOrLoadAsActive()
		{
			base.AfterActivationOrLoadAsActive();
			// This is set on each activation or load as active, because the constructor does not
			// set it.
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 1;
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackBuilt, this.OnTrackBuilt);
			// Sets the building, routing and time constraints back to null so play continues
			// without them. Then it plays the narration stretch1.
			Ctx.Deps.ConstructionController.BuildingConstraint = null;
			Ctx.Deps.GameControllers.ManualRoutingController.RoutingConstraint = null;
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
			Ctx.Deps.NarrationController.Play(new NarrationDefinition("stretch1", false));
		}

		/// <summary>
		/// The arguments are ignored, so any track built fulfils the goal, not only a track between
		/// the two clicked cells.
		/// </summary>
		private void OnTrackBuilt(params Object[] args)
		{
			this.OnPrincipalGoalFulfilled();
		}

		public override SavedTaskState GetSavedState() => new BuildTrackTaskState(this);
	}
}
