/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the routing sensor
 * item, builds it at a fixed grid point and closes the menu. Completion is checked on each
 * BuildModeOff by looking for a BoardAutoSignalSensor at that point. The constructor subscribes to
 * the event, OnDestroy unsubscribes, and no saved state is produced.
 */
using Game.Board.Sensor;
using Game.Building.Sensor;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildRoutingSensorTask : Task
	{
		private readonly Vector2 sensorGridPoint;

		private BuildRoutingSensorTask(Vector2 sensorGridPoint, string uuid = null) : base(uuid)
		{
			this.sensorGridPoint = sensorGridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_routing_sensor");
			this.SetDescription(descriptionStr);
			// This subscription lasts until OnDestroy, so the check repeats on every BuildModeOff
			// for as long as the task exists.
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
		}

		public override bool SkipAble => false;

		public static BuildRoutingSensorTask Create(Vector2 sensorGridPoint)
		{
			BuildRoutingSensorTask task = new BuildRoutingSensorTask(sensorGridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<RoutingSensorItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<RoutingSensorItem>(
					sensorGridPoint,
					null,
					"subtask_build_routing_sensor",
					false,
					false,
					true
				)
			);

			task.AddSubTask(new CloseBuildMenuSubTask(null, true, true, true, false));

			// Sets the icon of subtask index 0, the open-menu step, to sit above its target.
			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

			return task;
		}

		private void OnBuildModeOff()
		{
			// The lookup type here is BoardAutoSignalSensor, so any such object at the grid point
			// fulfils the goal. If nothing is there, the task waits for the next BuildModeOff.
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
		/// Returns no state object to save.
		/// </summary>
		public override SavedTaskState GetSavedState() => null;
	}
}
