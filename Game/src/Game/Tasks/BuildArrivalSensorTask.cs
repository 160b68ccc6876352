/*
 * Builds a tutorial task, which cannot be skipped, that has the player place an arrival sensor at
 * grid point (6, 4). Create queues subtasks to open the build menu, select the arrival sensor
 * item, build it at that point and close the menu. Each time build mode turns off, the board is
 * checked at (6, 4).
 */
using Game.Building.Sensor;
using Game.Context;
using Game.FocusViews;
using Game.Tasks.SubTasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Game.Tasks
{
    public class BuildArrivalSensorTask : Task
    {
        public override bool SkipAble => false;

        public static BuildArrivalSensorTask Create()
        {
            var task = new BuildArrivalSensorTask();

            task.AddSubTask(new OpenBuildMenuSubTask(
                null, true, true, true, true));

            task.AddSubTask(new SelectBuildingItemSubTask(
                Ctx.Deps.BuildingItemRepository.GetItem<ArrivalSensorItem>()));

            task.AddSubTask(new BuildItemSubTask<ArrivalSensorItem>(
                new Vector2(6, 4), lsKey: "subtask_build_arrival_sensor"));

            task.AddSubTask(new CloseBuildMenuSubTask(
                null, true, true, true));

            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);
            return task;
        }

        private BuildArrivalSensorTask([CanBeNull] string uuid = null) : base(uuid)
        {
            var description = new Utils.CachedLocalizedString(
                Ctx.Deps.LocalizationController.TutorialTableReference,
                "task_build_arrival_sensor");
            SetDescription(description);

            Ctx.Deps.EventManager.BuildModeOff += OnBuildModeOff;
        }

        private void OnBuildModeOff()
        {
            // This point must stay equal to the one given to BuildItemSubTask in Create, or the
            // check never finds the sensor the player was told to build.
            if (Ctx.Deps.GameBoard.GetObject<Board.Sensor.BoardArrivalSensor>(new Vector2(6, 4)))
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
