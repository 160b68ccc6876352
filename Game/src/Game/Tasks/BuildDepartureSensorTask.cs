/*
 * Defines a tutorial task that opens the build menu, selects the departure sensor item and builds
 * it at one fixed grid point. Completion is checked each time build mode turns off, by looking up
 * a BoardAutoSignalSensor at that grid point. The task cannot be skipped and produces no saved
 * state.
 */
using Game.Board.Sensor;
using Game.Building.Sensor;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildDepartureSensorTask : Task
	{
		private readonly Vector2 sensorGridPoint;

		private BuildDepartureSensorTask(Vector2 sensorGridPoint, string uuid = null) : base(uuid)
		{
			this.sensorGridPoint = sensorGridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_departure_sensor");
			this.SetDescription(descriptionStr);
			// This is paired with the removal in OnDestroy, so a destroyed task stops reacting to
			// build mode changes.
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
		}

		public override bool SkipAble => false;

		public static BuildDepartureSensorTask Create(Vector2 sensorGridPoint)
		{
			BuildDepartureSensorTask task = new BuildDepartureSensorTask(sensorGridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<DepartureSensorItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<DepartureSensorItem>(
					sensorGridPoint,
					null,
					"subtask_build_departure_sensor",
					false,
					false,
					true
				)
			);

			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

			return task;
		}

		private void OnBuildModeOff()
		{
			// The GetObject result is used directly as the condition, so any object of that type
			// at the point fulfils the goal. If the point is empty, the task stays open until the
			// next BuildModeOff.
			if (Ctx.Deps.GameBoard.GetObject<BoardAutoSignalSensor>(this.sensorGridPoint))
			{
				this.OnPrincipalGoalFulfilled();
			}
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.BuildModeOff -= this.OnBuildModeOff;
		}

		/// <summary>
		/// No state object is produced, unlike the conductor office and track tasks, which return
		/// one.
		/// </summary>
		public override SavedTaskState GetSavedState() => null;
	}
}
