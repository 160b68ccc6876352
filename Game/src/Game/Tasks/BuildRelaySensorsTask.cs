/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the relay sensor item,
 * adds one build step per given grid point and closes the menu. On each BuildModeOff it checks
 * that every listed point holds a BoardRelaySensor, and only then is the goal fulfilled. The same
 * list drives both the subtasks and the completion check.
 */
using System.Collections.Generic;
using Game.Board.Sensor;
using Game.Building.DispatcherOffice;
using Game.Building.RelaySensor;
using Game.Building.Sensor;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildRelaySensorsTask : Task
	{
		private readonly List<Vector2> gridPoints;

		private BuildRelaySensorsTask(List<Vector2> gridPoints, string uuid = null) : base(uuid)
		{
			// The caller's list is stored without a copy, so any later change the caller makes to
			// it also changes the completion check.
			this.gridPoints = gridPoints;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_relay_sensor");
			this.SetDescription(descriptionStr);
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
		}

		public override bool SkipAble => false;

		public static BuildRelaySensorsTask Create(List<Vector2> gridPoints)
		{
			BuildRelaySensorsTask task = new BuildRelaySensorsTask(gridPoints);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<RelaySensorItem>(),
					null,
					false,
					false,
					false
				)
			);

			// Adds one build subtask per point, in list order. For example, three points give
			// three build steps between selecting the item and closing the menu.
			foreach (Vector2 gridPoint in gridPoints)
			{
				task.AddSubTask(new BuildItemSubTask<RelaySensorItem>(
						gridPoint,
						null,
						"subtask_build_relay_sensor",
						false,
						false,
						true
					)
				);
			}

			task.AddSubTask(new CloseBuildMenuSubTask(null, true, true, true, false));

			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
			return task;
		}

		private void OnBuildModeOff()
		{
			// The first point without a relay sensor ends the check. If the list is empty the loop
			// never runs, so the first BuildModeOff fulfils the goal.
			foreach (Vector2 gridPoint in this.gridPoints)
			{
				if (Ctx.Deps.GameBoard.GetObject<BoardRelaySensor>(gridPoint) == null)
				{
					return;
				}
			}

			this.OnPrincipalGoalFulfilled();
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
