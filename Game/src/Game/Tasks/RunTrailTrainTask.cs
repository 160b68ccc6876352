/*
 * A tutorial task around a trail train and its contract: the player runs the train, waits for its
 * departure with its LastScheduled value, then accepts or declines its contract. Handlers for
 * contract acceptance and rejection are attached after activation or after loading as active, and
 * detached in OnDestroy. Accepting the trail train's contract fulfills the goal, as does a
 * rejection under the conditions in OnContractRejected. The saved state holds only a train
 * reference.
 */
using System;
using Game.Context;
using Game.Contract;
using Game.Narrations;
using Game.Tasks.SubTasks;
using Game.Train;

namespace Game.Tasks
{
    public class RunTrailTrainTask : Task
    {
        private readonly Train.Train trailTrain;

        public static RunTrailTrainTask Create(Train.Train trailTrain)
        {
            RunTrailTrainTask task = new RunTrailTrainTask(trailTrain);
            task.AddSubTask(new RunTrailTrainSubTask(trailTrain));
            task.AddSubTask(new WaitForDepartureSubTask(trailTrain,trailTrain.LastScheduled));
            task.AddSubTask(new AcceptOrDeclineTrailTrainContractSubTask(trailTrain.ContractLeg.Contract));
            
            return task;
        }

        private RunTrailTrainTask(Train.Train trailTrain, string uuid = null) : base(uuid)
        {
            Utils.CachedLocalizedString description =  new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.TutorialTableReference, "task_run_trail_train_text");
            SetDescription(description);

            this.trailTrain = trailTrain;
        }

        /// <summary>
        /// Subscribing here rather than in the constructor means only an active task reacts to
        /// contract events.
        /// </summary>
        protected override void AfterActivationOrLoadAsActive()
        {
            base.AfterActivationOrLoadAsActive();
            Ctx.Deps.EventManager.ContractAccepted+= OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        private void OnContractRejected(Contract.Contract contract, ContractStatus oldStatus)
        {
            // Returns early only when the old status is not TRIAL and the contract differs, so any
            // rejected contract whose old status was TRIAL, or the trail train's contract from any
            // status, fulfills the goal.
            if (oldStatus != ContractStatus.TRIAL && !contract.Equals(trailTrain.ContractLeg.Contract))
            {
                return;
            }

            OnPrincipalGoalFulfilled();
        }

        private void OnContractAccepted(Contract.Contract contract)
        {
            // Only the trail train's own contract counts, compared with Equals.
            if (!contract.Equals(trailTrain.ContractLeg.Contract))
            {
                return;
            }

            OnPrincipalGoalFulfilled();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Ctx.Deps.EventManager.ContractAccepted-= OnContractAccepted;
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
        }
        
        public override SavedTaskState GetSavedState()
        {
            return new RunTrailTrainTaskState(this);
        }
        
        [Serializable]
        public class RunTrailTrainTaskState : SavedTaskState
        {
            private Train.Train.SavedTrainReference train;

            private RunTrailTrainTaskState()
            {
            }

            public RunTrailTrainTaskState(RunTrailTrainTask item) : base(item)
            {
                train = new Train.Train.SavedTrainReference(item.trailTrain);
            }

            public override Task Load()
            {
                var task = new RunTrailTrainTask(train.Load(), uuid);
                LoadBase(task);
                return task;
            }
        }
    }
}
