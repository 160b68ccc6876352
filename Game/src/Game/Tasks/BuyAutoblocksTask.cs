/*
 * Builds a tutorial task that walks the player through getting money, clicking the shop button
 * keyed "buy_autoblock" and pressing the buy-autoblock button. The task completes once an
 * autoblock at either of two fixed grid cells is bought or already active. Completion is detected
 * in two ways: a check when the task is activated or loaded as active, and a subscription to the
 * autoblock-bought event that lasts from construction until OnDestroy. The nested state class lets
 * a task be saved and rebuilt under the same uuid.
 */
using System;
using Game.Context;
using Game.Tasks.SubTasks;
using UnityEngine;
using Utils;
using SubTask = Game.Tasks.SubTasks.SubTask;

namespace Game.Tasks {
    public class BuyAutoblocksTask : Task {
        [Serializable]
        public class BuyAutoblocksTaskState : SavedTaskState {
            private BuyAutoblocksTaskState() { }

            public BuyAutoblocksTaskState(BuyAutoblocksTask item) : base(item) { }

            /// <summary>
            /// Rebuilds the task from its uuid; the private constructor adds no subtasks, so
            /// whatever else is restored comes from LoadBase.
            /// </summary>
            public override Task Load() {
                BuyAutoblocksTask item = new BuyAutoblocksTask(uuid);
                LoadBase(item);

                return item;
            }
        }

        public static BuyAutoblocksTask Create(int moneyToGet) {
            BuyAutoblocksTask task = new BuyAutoblocksTask();

            task.AddSubTask(new GetMoneySubTask(moneyToGet));
            task.AddSubTask(new ClickShopButtonSubTask(null, "buy_autoblock", true));
            task.AddSubTask(new ClickBuyAutoblockButtonSubTask());

            // Only the first subtask, the money goal, gets an explicit icon position.
            task.SubTaskIconPosition(0, SubTask.TaskIconPlacement.Above);

            return task;
        }

        private BuyAutoblocksTask(string uuid = null) : base(uuid) {
            CachedLocalizedString sentence =
                new CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference,
                    "task_buy_autoblocks");
            SetDescription(sentence);


            // Subscribing in the constructor covers both new and loaded tasks; OnDestroy removes
            // it so the handler does not outlive the task.
            Ctx.Deps.EventManager.AutoblockBought += OnAutoblockBought;
        }

        protected override void AfterActivationOrLoadAsActive() {
            base.AfterActivationOrLoadAsActive();

            // Covers an autoblock that was already bought before activation, because the bought
            // event will not fire again for it.
            if (Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock.Active ||
                Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock.Active) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override void OnDestroy() {
            base.OnDestroy();

            Ctx.Deps.EventManager.AutoblockBought -= OnAutoblockBought;
        }

        private void OnAutoblockBought(Railroad.AutoBlock autoBlock) {
            // Compares references against the autoblocks at the same two cells, so purchases
            // anywhere else are ignored.
            if (autoBlock == Ctx.Deps.GameGrid.GetGridCell(29, 41).GetBoardAutoBlock().AutoBlock ||
                autoBlock == Ctx.Deps.GameGrid.GetGridCell(29, 40).GetBoardAutoBlock().AutoBlock) {
                OnPrincipalGoalFulfilled();
            }
        }

        public override SavedTaskState GetSavedState() { return new BuyAutoblocksTaskState(this); }
    }
}
