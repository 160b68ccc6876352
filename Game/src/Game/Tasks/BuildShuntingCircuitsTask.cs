/*
 * Defines a non-skippable tutorial task that opens the build menu, selects the shunting circuit
 * item, builds one circuit per given grid point and closes the menu. When this task starts, it
 * sets the time speed constraint to 0 and calls TimeZero. On each BuildModeOff, the goal is
 * fulfilled only if every listed point holds a BoardShuntingCircuit. The constructor subscribes to
 * two events, and OnDestroy removes both.
 */
using System.Collections.Generic;
using Game.Building.ShuntingCircuit;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;

namespace Game.Tasks
{
	public class BuildShuntingCircuitsTask : Task
	{
		private readonly List<Vector2> gridPoints;

		private BuildShuntingCircuitsTask(List<Vector2> gridPoints, string uuid = null) : base(uuid)
		{
			// The list is stored by reference, so the completion check sees any later change the
			// caller makes to it.
			this.gridPoints = gridPoints;
			var descriptionStr = new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
				"task_build_shunting_circuits");
			this.SetDescription(descriptionStr);
			Ctx.Deps.EventManager.BuildModeOff += this.OnBuildModeOff;
			Ctx.Deps.EventManager.TaskStarted += this.OnTaskStarted;
		}

		public override bool SkipAble => false;

		public static BuildShuntingCircuitsTask Create(List<Vector2> gridPoints)
		{
			BuildShuntingCircuitsTask task = new BuildShuntingCircuitsTask(gridPoints);

			task.AddSubTask(new OpenBuildMenuSubTask(null, true, true, true, true, false, true));
			task.AddSubTask(new SelectBuildingItemSubTask(
					Ctx.Deps.BuildingItemRepository.GetItem<ShuntingCircuitItem>(),
					null,
					false,
					false,
					false
				)
			);

			// Adds one build subtask per point, in list order, all with the same localization key.
			foreach (Vector2 gridPoint in gridPoints)
			{
				task.AddSubTask(new BuildItemSubTask<ShuntingCircuitItem>(
						gridPoint,
						null,
						"subtask_build_shunting_circuit",
						false,
						false,
						false
					)
				);
			}

			task.AddSubTask(new CloseBuildMenuSubTask(null, true, true, true, false));

			task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
			return task;
		}

		private void OnTaskStarted(Task task)
		{
			// TaskStarted fires for every task, so this identity check limits the time change to
			// the moment this particular instance starts.
			if (task != this)
			{
				return;
			}

			// This file never lifts the constraint of 0 set here.
			Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = 0;
			Ctx.Deps.GameControllers.TimeController.TimeZero();
		}

		private void OnBuildModeOff()
		{
			foreach (Vector2 gridPoint in this.gridPoints)
			{
				// Returns at the first point without a circuit. An empty list skips the loop, so
				// the first BuildModeOff fulfils the goal.
				if (!Ctx.Deps.GameBoard.GetObject<BoardShuntingCircuit>(gridPoint))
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
			// Both subscriptions made in the constructor are removed here. A missed removal would
			// leave the event manager calling into a destroyed task.
			Ctx.Deps.EventManager.TaskStarted -= this.OnTaskStarted;
		}

		public override SavedTaskState GetSavedState() => null;
	}
}
