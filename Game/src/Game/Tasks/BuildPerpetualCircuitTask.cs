/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the perpetual circuit
 * item, builds it at a fixed grid point and closes the menu. The constructor subscribes to
 * BuildModeOff, each firing looks for a BoardPerpetualCircuit at the point, and OnDestroy
 * unsubscribes. No saved state is produced.
 */
using Game.Board.Sensor;
using Game.Building.DispatcherOffice;
using Game.Building.PerpetualCircuit;
using Game.Building.Sensor;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildPerpetualCircuitTask : Task
	{
		private readonly Vector2 gridPoint;

		private BuildPerpetualCircuitTask(Vector2 gridPoint, string uuid = null) : base(uuid)
		{
			this.gridPoint = gridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_perpetual_circuit");
			this.SetDescription(descriptionStr);
			// This is removed in OnDestroy, and without that removal a destroyed task would keep
			// receiving build mode events.
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
		}

		public override bool SkipAble => false;

		public static BuildPerpetualCircuitTask Create(Vector2 gridPoint)
		{
			BuildPerpetualCircuitTask task = new BuildPerpetualCircuitTask(gridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<PerpetualCircuitItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<PerpetualCircuitItem>(
					gridPoint,
					null,
					"subtask_build_perpetual_circuit",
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
			// If no circuit is at the grid point, the method returns early and the goal waits for
			// the next BuildModeOff. Only a circuit found at exactly this point fulfils it.
			if (Ctx.Deps.GameBoard.GetObject<BoardPerpetualCircuit>(this.gridPoint) == null)
			{
				return;
			}

			this.OnPrincipalGoalFulfilled();
		}

		public override void OnDestroy()
		{
			base.OnDestroy();
			Ctx.Deps.EventManager.BuildModeOff -= this.OnBuildModeOff;
		}

		/// <summary>
		/// Returns no state object, so the grid point is not recorded anywhere for saving.
		/// </summary>
		public override SavedTaskState GetSavedState() => null;
	}
}
