/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the shunting sensor
 * item, builds it at a fixed grid point and closes the menu. When this task starts, it sets the
 * time speed constraint to 0 and calls TimeZero. The goal is fulfilled in two ways: by any
 * TrackAccessoryBuilt event, or by a BoardShuntingSensor being found at the point when build mode
 * turns off. The constructor registers three listeners, and OnDestroy removes all of them.
 */
using Game.Board.Sensor;
using Game.Building.DispatcherOffice;
using Game.Building.ShuntingSensor;
using Game.Context;
using Game.Narrations;
using Game.Tasks.SubTasks;
using UnityEngine;
using UnityEngine.Events;
using Utils;

namespace Game.Tasks
{
	public class BuildShuntingSensorTask : Task
	{
		private readonly Vector2 gridPoint;

		private BuildShuntingSensorTask(Vector2 gridPoint, string uuid = null) : base(uuid)
		{
			this.gridPoint = gridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_shunting_sensor");
			this.SetDescription(descriptionStr);
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
			Ctx.Deps.EventManager.TaskStarted += this.OnTaskStarted;
			// This one uses the event manager's StartListening API rather than a C# event, so it
			// must be released with the matching StopListening call.
			Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrackAccessoryBuilt,
				this.OnTrackAccessoryBuilt);
		}

		public override bool SkipAble => false;

		public static BuildShuntingSensorTask Create(Vector2 gridPoint)
		{
			BuildShuntingSensorTask task = new BuildShuntingSensorTask(gridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<ShuntingSensorItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<ShuntingSensorItem>(
					gridPoint,
					null,
					"subtask_build_shunting_sensor",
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
		/// The arguments are ignored, so an accessory built anywhere fulfils the goal, not only one
		/// at this grid point. Together with OnBuildModeOff, this can call OnPrincipalGoalFulfilled
		/// more than once for the same build.
		/// </summary>
		private void OnTrackAccessoryBuilt(params object[] args)
		{
			this.OnPrincipalGoalFulfilled();
		}

		private void OnTaskStarted(Task task)
		{
			// TaskStarted is raised for every task, so only the start of this instance changes
			// time.
			if (task != this)
			{
				return;
			}

			// The constraint of 0 set here is not reset anywhere in this file.
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		private void OnBuildModeOff()
		{
			// This check only runs when build mode turns off and looks at exactly this grid point.
			// The accessory listener, by contrast, fires as soon as an accessory is built.
			if (Ctx.Deps.GameBoard.GetObject<BoardShuntingSensor>(this.gridPoint))
			{
				this.OnPrincipalGoalFulfilled();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.BuildModeOff -= this.OnBuildModeOff;
			Ctx.Deps.EventManager.TaskStarted -= this.OnTaskStarted;
			// StopListening must be given the same event key and handler that were passed to
			// StartListening in the constructor.
			Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrackAccessoryBuilt,
				this.OnTrackAccessoryBuilt);
		}

		/// <summary>
		/// Returns no state object to save.
		/// </summary>
		public override SavedTaskState GetSavedState() => null;
	}
}
