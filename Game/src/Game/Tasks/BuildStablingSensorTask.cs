/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the stabling sensor
 * item, builds it at a fixed grid point and closes the menu. When this task starts, it sets the
 * time speed constraint to 0 and calls TimeZero. The goal is fulfilled either by any
 * TrackAccessoryBuilt event or by a BoardStablingSensor being at the point when build mode turns
 * off. The constructor registers three listeners, and OnDestroy removes each of them.
 */
using Game.Board.Sensor;
using Game.Building.DispatcherOffice;
using Game.Building.StablingSensor;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
	public class BuildStablingSensorTask : Task
	{
		private readonly Vector2 gridPoint;

		private BuildStablingSensorTask(Vector2 gridPoint, string uuid = null) : base(uuid)
		{
			this.gridPoint = gridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_stabling_sensor");
			this.SetDescription(descriptionStr);
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
			Ctx.Deps.EventManager.TaskStarted += this.OnTaskStarted;
			// This listener goes through StartListening rather than a C# event, and it is undone
			// with StopListening in OnDestroy.
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackAccessoryBuilt,
				this.OnTrackAccessoryBuilt);
		}

		public override bool SkipAble => false;

		public static BuildStablingSensorTask Create(Vector2 gridPoint)
		{
			BuildStablingSensorTask task = new BuildStablingSensorTask(gridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<StablingSensorItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<StablingSensorItem>(
					gridPoint,
					null,
					"subtask_build_stabling_sensor",
					false,
					false,
					false
				)
			);

			task.AddSubTask(new CloseBuildMenuSubTask(null, true, true, true, false));

			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
			return task;
		}

		/// <summary>
		/// The arguments are not inspected, so any track accessory built anywhere on the board
		/// fulfils the goal. OnBuildModeOff can then call OnPrincipalGoalFulfilled again for the
		/// same build.
		/// </summary>
		private void OnTrackAccessoryBuilt(params object[] args)
		{
			this.OnPrincipalGoalFulfilled();
		}

		private void OnTaskStarted(Task task)
		{
			// TaskStarted fires for every task, so the time change happens only when this instance
			// is the one starting.
			if (task != this)
			{
				return;
			}

			// The constraint of 0 stays in place, since this file never clears it.
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		private void OnBuildModeOff()
		{
			// An object at exactly this grid point is required here. The accessory handler, by
			// contrast, has no location check.
			if (Ctx.Deps.GameBoard.GetObject<BoardStablingSensor>(this.gridPoint))
			{
				this.OnPrincipalGoalFulfilled();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.BuildModeOff -= this.OnBuildModeOff;
			Ctx.Deps.EventManager.TaskStarted -= this.OnTaskStarted;
			// The key and handler must match the ones registered in the constructor, or the
			// listener stays attached.
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackAccessoryBuilt,
				this.OnTrackAccessoryBuilt);
		}

		/// <summary>
		/// Returns no state object to save.
		/// </summary>
		public override SavedTaskState GetSavedState() => null;
	}
}
