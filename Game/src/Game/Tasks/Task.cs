using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Tasks.SubTasks;
using MessagePack;
using Utils;

namespace Game.Tasks
{
    /// <summary>
    /// A tutorial task: an ordered list of subtasks evaluated each physics step while the task is
    /// displayed. It ends when its principal goal is reported, when every subtask is satisfied, or
    /// when the principal goal fails (Failed); TasksController then raises TaskFulfilled.
    /// </summary>
    public abstract class Task
    {
        private readonly List<SubTask> subTasks = new List<SubTask>();
        private bool principalGoalFulfilled;

        protected Task(string uuid = null)
        {
            Uuid = uuid ?? Guid.NewGuid().ToString();
        }

        public string Uuid { get; private set; }
        public string Description { get; private set; }
        public bool Active { get; private set; }
        public bool Fulfilled { get; private set; }
        public bool Failed { get; private set; }

        public virtual bool Additional => false;
        public virtual bool SkipAble => true;

        public IEnumerable<SubTask> SubTasks => subTasks;

        public abstract SavedTaskState GetSavedState();

        protected void SetDescription(CachedLocalizedString description, params object[] args)
        {
            description.FillLocalizedStringOnce(s => Description = StringUtils.ReplaceHighlight(s), args);
        }

        public Task AddSubTask(SubTask subTask)
        {
            subTasks.Add(subTask);
            return this;
        }

        public void InsertSubTask(int index, SubTask subTask)
        {
            subTasks.Insert(index, subTask);
        }

        public Task SubTaskIconPosition(int index, SubTask.TaskIconPlacement placement)
        {
            subTasks[index].IconIconPlacement = placement;
            return this;
        }

        // Sets the placement of every existing subtask from index first to index last.
        public Task SubTaskIconPosition(int first, int last, SubTask.TaskIconPlacement placement)
        {
            for (int i = first; i <= last && i < subTasks.Count; i++)
            {
                subTasks[i].IconIconPlacement = placement;
            }

            return this;
        }

        protected IEnumerable<T> GetSubtasks<T>() where T : SubTask
        {
            return subTasks.OfType<T>();
        }

        // In case of load there is only a call to AfterActivationOrLoadAsActive.
        public virtual void OnActivate()
        {
            Active = true;
            AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.TriggerTaskStarted(this);
        }

        protected virtual void AfterActivationOrLoadAsActive()
        {
        }

        /// <summary>
        /// Evaluates the subtasks in order; every step after the first unsatisfied one is told a
        /// preceding step is still to do.
        /// </summary>
        public virtual void OnFixedUpdate()
        {
            bool anyPreviousToDo = false;
            foreach (var subTask in subTasks.ToList())
            {
                subTask.GetOrEvaluateState(anyPreviousToDo);
                if (!subTask.IsOk())
                {
                    anyPreviousToDo = true;
                }
            }
        }

        /// <summary>
        /// True once the task has ended, fulfilled or failed; Fulfilled is then set so the task is
        /// not reported again while it waits for removal.
        /// </summary>
        public bool CheckFulfillCondition()
        {
            if (Failed || principalGoalFulfilled || (subTasks.Count > 0 && subTasks.All(subTask => subTask.IsOk())))
            {
                Fulfilled = true;
            }

            return Fulfilled;
        }

        public void OnPrincipalGoalFulfilled()
        {
            principalGoalFulfilled = true;
            foreach (var subTask in subTasks)
            {
                subTask.OnPrincipalGoalFulfilled();
            }
        }

        public void OnPrincipalGoalFailed()
        {
            Failed = true;
            foreach (var subTask in subTasks)
            {
                subTask.OnPrincipalGoalFailed();
            }
        }

        public virtual void OnDestroy()
        {
            foreach (var subTask in subTasks)
            {
                subTask.OnDestroy();
            }
        }

        /// <summary>
        /// The union tags are the serialized type discriminators; changing or reusing a number
        /// breaks existing saves, so new state types need an unused tag.
        /// </summary>
        [Serializable]
        [Union(0, typeof(AcceptContractTask.AcceptContractTaskState))]
        [Union(1, typeof(AcceptTrainTask.AcceptTrainTaskState))]
        [Union(2, typeof(AcceptTrainWocTask.AcceptTrainWocTaskState))]
        [Union(3, typeof(AutoAcceptTrainsUpgradeExplainTask.AutoAcceptTrainsUpgradeExplainTaskState))]
        [Union(4, typeof(BuildConductorOfficeTask.BuildConductorOfficeTaskState))]
        [Union(5, typeof(BuildTrackTask.BuildTrackTaskState))]
        [Union(6, typeof(BuyAutoblocksTask.BuyAutoblocksTaskState))]
        [Union(7, typeof(CheckTimetableTask.CheckTimetableTaskState))]
        [Union(8, typeof(ConnectStationsTask.ConnectStationsTaskState))]
        [Union(9, typeof(DispatchTrainsOnTimeTask.DispatchTrainsOnTimeTaskState))]
        [Union(10, typeof(InterfaceIntroductionTask.InterfaceIntroductionTaskState))]
        [Union(11, typeof(LearnAutoSignalTask.LearnAutoSignalTaskState))]
        [Union(12, typeof(LearnRoutingTask.LearnRoutingTaskState))]
        [Union(13, typeof(ManualRoutingTask.ManualRoutingTaskState))]
        [Union(14, typeof(PlayWakefieldMapTask.PlayWakefieldMapTaskState))]
        [Union(15, typeof(PracticeRouteIndependentlyTask.PracticeRouteIndependentlyTaskState))]
        [Union(16, typeof(PrepareForNewContractTask.PrepareForNewContractTaskState))]
        [Union(17, typeof(ReachTierTask.ReachTierTaskState))]
        [Union(18, typeof(ReverseTrainTask.ReverseTrainTaskState))]
        [Union(19, typeof(RunTrailTrainTask.RunTrailTrainTaskState))]
        [Union(20, typeof(SignalGoGreenTask.SignalsIntroductionTaskState))]
        [Union(21, typeof(SignalGoRedTask.SignalGoRedTaskState))]
        [Union(22, typeof(SignalIntroductionTask.SignalIntroductionTaskState))]
        [Union(23, typeof(SwitchIntroductionTask.SwitchIntroductionTaskState))]
        [Union(24, typeof(UnlockAutoAcceptTrainsUpgradeTask.UnlockAutoAcceptTrainsUpgradeTaskState))]
        [Union(25, typeof(UnlockAutoblocksTask.UnlockAutoblocksTaskState))]
        [Union(26, typeof(UnlockAutomaticRoutingUpgradeTask.UnlockAutomaticRoutingUpgradeTaskState))]
        [Union(27, typeof(UnlockBasicTracksUpgradeTask.UnlockBasicTracksUpgradeTaskState))]
        [Union(28, typeof(UnlockMoreOfferedContractsTask.UnlockMoreOfferedContractsTaskState))]
        [Union(29, typeof(UnlockNewStationTask.UnlockNewStationTaskState))]
        [Union(30, typeof(UseAutoSignalWocTask.UseAutoSignalWocTaskState))]
        public abstract class SavedTaskState
        {
            protected readonly string uuid;
            protected readonly string description;
            protected readonly bool active;
            protected readonly bool fulfilled;
            protected readonly bool failed;
            protected readonly bool principalGoalFulfilled;
            // Steps that keep no saved state are left out and are not restored.
            protected readonly List<SubTask.SavedSubTaskState> subTasks = new List<SubTask.SavedSubTaskState>();

            protected SavedTaskState()
            {
            }

            protected SavedTaskState(Task item)
            {
                uuid = item.Uuid;
                description = item.Description;
                active = item.Active;
                fulfilled = item.Fulfilled;
                failed = item.Failed;
                principalGoalFulfilled = item.principalGoalFulfilled;
                foreach (var subTask in item.subTasks)
                {
                    var state = subTask.GetSavedState();
                    if (state != null)
                    {
                        subTasks.Add(state);
                    }
                }
            }

            public abstract Task Load();

            // Subclasses call this from Load after building their task (with the saved uuid), so
            // the subtasks and flags come back and an active task re-runs its activation hook.
            protected void LoadBase(Task item)
            {
                if (string.IsNullOrEmpty(item.Description))
                {
                    item.Description = description;
                }

                item.subTasks.Clear();
                foreach (var state in subTasks)
                {
                    var subTask = state.Load();
                    if (subTask != null)
                    {
                        item.subTasks.Add(subTask);
                    }
                }

                item.Fulfilled = fulfilled;
                item.Failed = failed;
                item.principalGoalFulfilled = principalGoalFulfilled;
                item.Active = active;
                if (item.Active)
                {
                    item.AfterActivationOrLoadAsActive();
                }
            }
        }

        /// <summary>
        /// Points at a task by uuid; resolved against the tasks controller, so the tasks must be
        /// loaded before the references to them.
        /// </summary>
        [Serializable]
        public class SavedTaskReference
        {
            private readonly string uuid;

            private SavedTaskReference()
            {
            }

            public SavedTaskReference(Task task)
            {
                uuid = task.Uuid;
            }

            public Task GetTask()
            {
                return Ctx.Deps.GameControllers.TasksController.GetTaskByUuid(uuid);
            }
        }
    }
}
