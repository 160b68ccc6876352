/*
 * Builds a tutorial task, which cannot be skipped, that has the player place an automatic signal
 * at a given grid point. Create queues subtasks to open the build menu, select the auto signal
 * item, build it at signalGridPoint and close the menu. The same point is stored so that each time
 * build mode turns off, the board can be checked there.
 */
using Game.Building.Signal;
using Game.Context;
using Game.Railroad;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks
{
    public class BuildAutoSignalTask : Task
    {
        /// <summary>
        /// Grid point shared by the build subtask and the completion check.
        /// </summary>
        private readonly Vector2 signalGridPoint;
        public override bool SkipAble => false;

        public static BuildAutoSignalTask Create(Vector2 signalGridPoint)
        {
            var task = new BuildAutoSignalTask(signalGridPoint);

            task.AddSubTask(new OpenBuildMenuSubTask(
                null, true, true, true, true));

            task.AddSubTask(new SelectBuildingItemSubTask(
                Ctx.Deps.BuildingItemRepository.GetItem<AutoSignalItem>()));

            task.AddSubTask(new BuildItemSubTask<AutoSignalItem>(
                signalGridPoint, lsKey: "subtask_build_auto_signal"));

            task.AddSubTask(new CloseBuildMenuSubTask(
                null, true, true, true));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private BuildAutoSignalTask(Vector2 signalGridPoint,
            [CanBeNull] string uuid = null) : base(uuid)
        {
            this.signalGridPoint = signalGridPoint;

            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_build_auto_signal");
            SetDescription(description);

            Ctx.Deps.EventManager.BuildModeOff += OnBuildModeOff;
        }

        private void OnBuildModeOff()
        {
            var boardSemaphore = Ctx.Deps.GameBoard.GetObject<Board.BoardSemaphore>(signalGridPoint);

            // Only a semaphore of type Auto at that point counts; an empty spot or another signal
            // type leaves the task open until build mode turns off again.
            if (boardSemaphore != null && boardSemaphore.Semaphore.Type == Semaphore.SemaphoreType.Auto)
            {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.BuildModeOff -= OnBuildModeOff;
        }

        public override SavedTaskState GetSavedState()
        {
            return null;
        }
    }
}
