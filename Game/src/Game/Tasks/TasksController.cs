/*
 * Keeps an ordered list of tasks and, on each physics step, drives only the displayed ones: the
 * first task in the list plus every task marked Additional. A displayed task that is not yet
 * active is activated and given a left-side info panel. An unfulfilled one is stepped and checked;
 * once it is fulfilled, an event fires and its removal is scheduled one second later, when its
 * panels are closed and the task is destroyed. Removing the head lets the next task in the list be
 * displayed. The nested save class snapshots each task's state and later appends the rebuilt tasks
 * in the same order.
 */
using Game.Controller;
using Game.Tasks.SubTasks;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Game.Tasks
{
    public class TasksController : AbstractController, ITasksController
    {
        private readonly List<Task> tasks = new List<Task>();

        public TasksController() { }

        /// <summary>
        /// Only the head of the list is shown among ordinary tasks, so the order of AddTask calls
        /// decides which task runs next. For example, with [A, B(Additional), C] the displayed set
        /// is A and B, and C waits until A is removed.
        /// </summary>
        public IEnumerable<Task> DisplayedTasks => tasks.Take(1).Concat(tasks.Where(t => t.Additional));

        public bool WaitingNotifications { get; set; }

        protected override void FixedUpdate()
        {
            base.FixedUpdate();

            foreach (var task in DisplayedTasks)
            {
                if (!task.Active)
                {
                    task.OnActivate();
                    Deps.UI.InfoPanelsController.ShowInfoPanel(new Hud.InGame.InfoPanel.Variants.TasksInfoPanelModel(Hud.InGame.InfoPanel.InfoPanelModel.PanelLocation.Left, task));
                }

                if (!task.Fulfilled)
                {
                    task.OnFixedUpdate();
                    if (task.CheckFulfillCondition())
                    {
                        ProcessFinishedTask(task);
                    }
                }
            }
        }

        private void ProcessFinishedTask(Task task)
        {
            Deps.EventManager.TriggerTaskFulfilled(task);
            // Removal is deferred to a coroutine that yields before it touches the list, so the
            // FixedUpdate loop, which is still enumerating DisplayedTasks, does not see the list
            // change during its iteration.
            StartCoroutine(RemoveFinishedTask(task));
        }

        private IEnumerator RemoveFinishedTask(Task task)
        {
            yield return new UnityEngine.WaitForSeconds(1.0f);
            tasks.Remove(task);
            Deps.UI.InfoPanelsController.GetInfoPanelModels<Hud.InGame.InfoPanel.Variants.TasksInfoPanelModel>().Where(model => model.ShownTask == task).ToList().ForEach(model => model.RemovePanel());
            task.OnDestroy();
            yield return null;
        }

        public Task AddTask(Task task)
        {
            tasks.Add(task);
            return task;
        }

        public bool HasTaskOfType(Type taskType)
        {
            return tasks.Any(t => t.GetType() == taskType);
        }

        public void Clear()
        {
            foreach (var task in tasks)
                task.OnDestroy();

            tasks.Clear();
        }

        public Task GetTaskByUuid(string uuid)
        {
            return tasks.FirstOrDefault(task => task.Uuid == uuid);
        }

        [Serializable]
        public class SavedTaskController
        {
            private SavedTaskController() { }

            // Tasks that keep no saved state (GetSavedState returns null) are left out.
            public SavedTaskController(TasksController tasksController)
            {
                foreach (var task in tasksController.tasks)
                {
                    var state = task.GetSavedState();
                    if (state != null)
                    {
                        tasks.Add(state);
                    }
                }
            }

            private readonly List<Task.SavedTaskState> tasks = new List<Task.SavedTaskState>();

            public void Load(TasksController tasksController)
            {
                // Rebuilt tasks are appended to whatever the controller already holds, in saved
                // order, so the first saved task becomes the displayed head again only if the list
                // was empty.
                foreach (var state in tasks)
                {
                    var task = state.Load();
                    tasksController.tasks.Add(task);
                }
            }
        }
    }
}
