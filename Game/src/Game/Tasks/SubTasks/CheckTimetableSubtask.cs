/*
 * Prompts the player to open a train's bottom bar from the timetable, and finishes when the active
 * bottom bar is a TrainBottomBarPlaceable. While the general bottom bar is placed, the UI tag
 * points at the UpcomingTrain entry whose first scheduled visit starts earliest. The upcoming
 * entries are searched for in the scene when needed and kept in a field between calls. A nested
 * serializable state restores only the base fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.Schedule;
using Game.Railroad;
using UnityEngine;

namespace Game.Tasks.SubTasks
{
    public class CheckTimetableSubtask : SubTask
    {
        private readonly Station station;
        /// <summary>
        /// Null until the first lookup; reset to null whenever the lookup finds nothing, so the
        /// next read searches again.
        /// </summary>
        private IEnumerable<UpcomingTrain> upcomingTrains;

        public override bool HasNarrationStart => true;
        public override string NarrationKey => "check_timetable";

        protected override string LsKey => "check_timetable_subtask";

        public override bool SuspendedByPreceding => true;

        protected override bool DoneWhenPrincipalGoalFulfilled => true;

        public override bool DisplayTagWhenDone => false;

        public override Board.IFocusable GameBoardAreaToTag => null;

        public override UnityEngine.Vector3 ExternalIconOffset => UnityEngine.Vector3.up * 30;

        public override UnityEngine.GameObject UiElementToTag
        {
            get
            {
                // Without a general bottom bar placed, there is nothing to point at.
                if (!Ctx.Deps.PlaceableController.GetPlaceablesOfType<GeneralBottomBarPlaceable>().Any())
                {
                    return null;
                }

                // Found once and cached when not empty; entries created later are not picked up.
                upcomingTrains ??= UnityEngine.Object.FindObjectsOfType<UpcomingTrain>();
                if (!upcomingTrains.Any())
                {
                    upcomingTrains = null;
                    return null;
                }
                // First() requires each entry's train to have at least one scheduled visit. For
                // example, visits starting at 08:10 and 07:45 give a minimum of 07:45.
                TimeSpan firstUpcomingTrainTime = upcomingTrains.Min(u => u.Train.ScheduledVisits.First().From);
                // On a tie, the first entry in search order with that start time is chosen.
                return upcomingTrains.FirstOrDefault(train => train.Train.ScheduledVisits.First().From == firstUpcomingTrainTime)
                    ?.gameObject;
            }
        }

        public CheckTimetableSubtask()
        {
            SetDescription();
            SetActionToDo();
        }

        protected override SubTaskStatus EvaluateState(bool anyPreviousToDo)
        {
            if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is not TrainBottomBarPlaceable)
            {
                return SubTaskStatus.ToDo;
            }
            return SubTaskStatus.Done;
        }

        public override SavedSubTaskState GetSavedState() => new CheckTimetableSubtaskState(this);

        [Serializable]
        public class CheckTimetableSubtaskState : SavedSubTaskState
        {
            private CheckTimetableSubtaskState() { }

            public CheckTimetableSubtaskState(CheckTimetableSubtask item) : base(item) { }

            public override SubTask Load()
            {
                CheckTimetableSubtask subTask = new();
                LoadBase(subTask);
                return subTask;
            }
        }
    }
}
