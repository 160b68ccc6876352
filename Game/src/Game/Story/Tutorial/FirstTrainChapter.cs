/*
 * Guides the player's first train through four tasks in order: accept it, route it to
 * nextDestination, reverse it at returnPoint, then route it to finalDestination. OnActivate picks
 * the train and queues the tasks, keeping the last one in lastTask. The handlers subscribed in
 * AfterActivationOrLoadAsActive and removed in OnDestroy change time speed and music intensity as
 * tasks complete, and play a note when the train reaches one named switch. The nested state class
 * saves the three nodes by name plus the train reference, so Load can rebuild the chapter with the
 * same targets and train.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Narrations;
using Game.Railroad;
using Game.Tasks;
using Game.Tasks.SubTasks;
using Game.Train;
using UnityEngine.Events;

namespace Game.Story.Tutorial
{
    public class FirstTrainChapter : Chapter
    {
        /// <summary>
        /// Target of the first routing task and of its arrival subtask; it is saved through its
        /// PlatformConnection node.
        /// </summary>
        private readonly IPlatformConnection nextDestination;
        private readonly Point returnPoint;
        private readonly IPlatformConnection finalDestination;

        /// <summary>
        /// Set in OnActivate from contract "101", or restored by Load; it is null before
        /// activation, and the state constructor allows for that.
        /// </summary>
        private Train.Train waitingTrain;

        public override bool ShouldActivate => true;

        public FirstTrainChapter(IPlatformConnection nextDestination, Point returnPoint, IPlatformConnection finalDestination)
        {
            this.nextDestination = nextDestination;
            this.returnPoint = returnPoint;
            this.finalDestination = finalDestination;
        }

        /// <summary>
        /// Subscribes the handlers that OnDestroy removes, so the two methods must stay paired. The
        /// constraint is set to null, replacing any earlier value such as the 0 set in
        /// IntroductionChapter.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();

            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            Ctx.Deps.MusicController.SetIntensityOverride(0.5f);

            Ctx.Deps.EventManager.TaskFulfilled += TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped += NarrationIntroStopped;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);

            Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Ctx.Deps.EventManager.TaskFulfilled -= TaskFulfilled;
            Ctx.Deps.EventManager.NarrationStopped -= NarrationIntroStopped;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.TrainPassedPoint, OnTrainReachedSwitch);
        }

        /// <summary>
        /// The handler stays subscribed while the chapter is inactive, so the active guard drops
        /// those events. A ManualRoutingTask matches both routing tasks, so each one resets
        /// intensity to 1.
        /// </summary>
        private void TaskFulfilled(Tasks.Task task)
        {
            if (!active)
                return;

            switch (task)
            {
                case AcceptTrainTask _:
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.MusicController.SetIntensityOverride(3f);
                    break;
                case ManualRoutingTask _:
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    Ctx.Deps.MusicController.SetIntensityOverride(1f);
                    break;
                case ReverseTrainTask _:
                    Ctx.Deps.MusicController.SetIntensityOverride(3f);
                    break;
            }
        }

        /// <summary>
        /// Only the voiceover id "waiting_departure_task_end" reacts here, raising intensity to 5.
        /// There is no active check.
        /// </summary>
        private void NarrationIntroStopped(Narration narration)
        {
            if (narration.Voiceover == "waiting_departure_task_end")
                Ctx.Deps.MusicController.SetIntensityOverride(5f);
        }

        /// <summary>
        /// Event arguments are expected as [0] train and [1] switch. The as casts turn wrong types
        /// into null, and the handler then returns without action.
        /// </summary>
        private void OnTrainReachedSwitch(object[] args)
        {
            var train = args[0] as Train.Train;
            var reachedSwitch = args[1] as Switch;
            var switch33 = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32");

            if (train == null || reachedSwitch == null) return;

            // The note plays only when the train has recorded at most one visit, so later passes
            // over the same switch stay silent.
            if (reachedSwitch.Equals(switch33) && train.ActualVisits.Count <= 1)
                Ctx.Deps.NarrationController.Play(new NarrationDefinition("route_occupied_note", false)
                    .Immediately());
        }

        public override void OnActivate()
        {
            base.OnActivate();

            Ctx.Deps.ActiveDetailPanel.Overview();

            // First throws if no contract is numbered "101" or if it has no legs. The current
            // train is preferred, with the next train used when none is running.
            var contract = Ctx.Deps.ContractController.Contracts.First(contract => contract.ContractNumber == "101")
                .Legs.First();
            waitingTrain = contract.CurrentTrain ?? contract.NextTrain;

            // Every semaphore is released before routing starts, so the manual routing tasks begin
            // from no allocations.
            foreach (var semaphore in Ctx.Deps.NodeRepository.GetSemaphores())
                Ctx.Deps.GameControllers.ManualRoutingController.DeallocateSemaphore(semaphore);

            Ctx.Deps.GameControllers.TasksController.AddTask(new AcceptTrainTask(waitingTrain)
                .AddSubTask(new WaitForArrivalSubTask(waitingTrain,
                    waitingTrain.FirstScheduled.Platform, "waiting_task1")).SubTaskIconPosition(2,
                    SubTask.TaskIconPlacement.Below));

            // ScheduledVisits must hold at least two entries, because index 0 is used here and
            // index 1 in the final routing task.
            Ctx.Deps.GameControllers.TasksController.AddTask(
                ManualRoutingTask.Create(waitingTrain, nextDestination, "route1")
                    .AddSubTask(new WaitForDepartureSubTask(waitingTrain, waitingTrain.ScheduledVisits[0], "waiting_departure_task"))
                    .AddSubTask(new WaitForArrivalSubTask(waitingTrain, nextDestination, "waiting_task2"))
                    .SubTaskIconPosition(1, SubTask.TaskIconPlacement.Below)
                    .SubTaskIconPosition(31, 32, SubTask.TaskIconPlacement.Below)
            );

            Ctx.Deps.GameControllers.TasksController.AddTask(
                ReverseTrainTask.Create(waitingTrain, returnPoint, true)
            );

            // The final routing task is kept in lastTask, the field the base class holds for the
            // chapter's last task.
            lastTask = Ctx.Deps.GameControllers.TasksController.AddTask(
                ManualRoutingTask.Create(waitingTrain, finalDestination, "route2")
                    .AddSubTask(new WaitForDepartureSubTask(waitingTrain, waitingTrain.ScheduledVisits[1], "waiting_departure_task"))
                    .AddSubTask(new WaitForArrivalSubTask(waitingTrain, finalDestination, "waiting_task3"))
                    .SubTaskIconPosition(45, 34, SubTask.TaskIconPlacement.Below)
            );
        }

        /// <summary>
        /// When skipped, the first train from WaitingTrains is taken out of WaitingToSpawn. Nothing
        /// happens when there is no waiting train.
        /// </summary>
        public override void OnSkip()
        {
            base.OnSkip();
            var train = Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.FirstOrDefault();
            if (train != null)
                Ctx.Deps.GameControllers.TrainSpawnController.WaitingToSpawn.Remove(train);
        }

        public override void OnFinish()
        {
            base.OnFinish();
            Ctx.Deps.MusicController.SetIntensityOverride(3f);
        }

        public override SavedChapterState GetSavedState()
        {
            return new FirstTrainChapterState(this);
        }

        [Serializable]
        public class FirstTrainChapterState : SavedChapterState
        {
            private readonly SavedNodeReference nextDestination;
            private readonly SavedNodeReference returnPoint;
            private readonly SavedNodeReference finalDestination;
            private readonly Train.Train.SavedTrainReference trainReference;

            private FirstTrainChapterState()
            {
            }

            public FirstTrainChapterState(FirstTrainChapter item) : base(item)
            {
                // The two platform connections are saved by their node's name. Load casts the
                // resolved node back to IPlatformConnection, so that node must implement it.
                nextDestination = new SavedNodeNameReference(item.nextDestination.PlatformConnection);
                returnPoint = new SavedNodeNameReference(item.returnPoint);
                finalDestination = new SavedNodeNameReference(item.finalDestination.PlatformConnection);

                // trainReference stays null when the chapter was saved before activation, and Load
                // then restores waitingTrain as null through the ?. operator.
                if (item.waitingTrain != null)
                    trainReference = new Train.Train.SavedTrainReference(item.waitingTrain);
            }

            public override Chapter Load()
            {
                var chapter =
                    new FirstTrainChapter((IPlatformConnection)nextDestination.GetNode(), (Point)returnPoint.GetNode(),
                        (IPlatformConnection)finalDestination.GetNode()) {
                        waitingTrain = trainReference?.Load()
                    };
                // LoadBase runs after the object initializer, so the restored train is already in
                // place when the base state is applied.
                LoadBase(chapter);
                return chapter;
            }
        }
    }
}
