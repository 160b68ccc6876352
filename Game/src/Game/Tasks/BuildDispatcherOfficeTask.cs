/*
 * Defines a tutorial task that opens the build menu, selects the dispatcher office item, builds it
 * at a fixed grid point and closes the menu. The constructor subscribes to BuildModeOff, and each
 * time that event fires the task checks the board for a BoardDispatcherOffice at the point.
 * OnDestroy removes that subscription. No saved state is produced.
 */
using Game.Board.Sensor;
using Game.Building.DispatcherOffice;
using Game.Building.Sensor;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildDispatcherOfficeTask : Task
	{
		private readonly Vector2 gridPoint;

		private BuildDispatcherOfficeTask(Vector2 gridPoint, string uuid = null) : base(uuid)
		{
			this.gridPoint = gridPoint;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_dispatcher_office");
			this.SetDescription(descriptionStr);
			// The handler stays attached until OnDestroy, so every BuildModeOff event re-runs the
			// check, including events that come after the goal was already met.
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
		}

		public static BuildDispatcherOfficeTask Create(Vector2 gridPoint)
		{
			BuildDispatcherOfficeTask task = new BuildDispatcherOfficeTask(gridPoint);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<DispatcherOfficeItem>(),
					null,
					false,
					false,
					false
				)
			);

			task.AddSubTask(new BuildItemSubTask<DispatcherOfficeItem>(
					gridPoint,
					null,
					"subtask_build_dispatcher_office",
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
			// The result is tested as a condition, so an office at exactly this grid point is
			// required. An office placed elsewhere does not fulfil the goal.
			if (Ctx.Deps.GameBoard.GetObject<BoardDispatcherOffice>(this.gridPoint))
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
