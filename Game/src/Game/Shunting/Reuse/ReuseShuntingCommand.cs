using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;

namespace Game.Shunting.Reuse
{
    /// <summary>
    /// Command for handing a standing train over to its next contract leg. It waits at its signal
    /// until the next leg starts, less the advance time, and then reuses the train for that leg.
    /// </summary>
    public class ReuseShuntingCommand : IDeferrableShuntingCommand
    {
        public ReuseShuntingCommand(TimeSpan advance)
        {
            Advance = advance;
        }

        /// <summary>
        /// How long before the start of the next leg the train is handed over.
        /// </summary>
        public TimeSpan Advance { get; set; }

        public TimeSpan TimeInAdvance => Advance;

        private bool reused;

        public bool TriggerNext => true;

        public bool ContinuationExpected => true;

        /// <summary>
        /// Changes the advance by whole minutes; it never drops below zero.
        /// </summary>
        public void ChangeTimeInAdvance(int diff)
        {
            TimeSpan changed = Advance + TimeSpan.FromMinutes(diff);
            Advance = changed < TimeSpan.Zero ? TimeSpan.Zero : changed;
            PlayerSettings.SetLastUsedShuntingAdvanceTime(Advance);
        }

        public Path Simulate(Semaphore executedOn, Train.Train train = null)
        {
            if (executedOn?.ActingFrom == null)
            {
                return null;
            }

            // The train does not move; the next command starts from the same signal.
            return new Path(executedOn, executedOn.ActingFrom, new List<Node> { executedOn.ActingFrom }, executedOn);
        }

        /// <summary>
        /// The time at which the hand-over happens, or null without a next leg.
        /// </summary>
        public TimeSpan? ReuseTime(Train.Train train)
        {
            var firstScheduled = train?.NextLegTrain?.FirstScheduled;
            if (firstScheduled == null)
            {
                return null;
            }

            return firstScheduled.From - Advance;
        }

        public bool Trigger(ref Train.Train train, Semaphore signal)
        {
            Train.Train nextLegTrain = train?.NextLegTrain;
            if (nextLegTrain == null || !train.OnBoard || nextLegTrain.OnBoard || train.Head is CoachYard)
            {
                return false;
            }

            TimeSpan? reuseTime = ReuseTime(train);
            if (reuseTime == null || Ctx.Deps.GameControllers.TimeController.CurrentTime < reuseTime.Value)
            {
                return false;
            }

            Ctx.Deps.GameControllers.TrainSpawnController.ReuseTrain(train, nextLegTrain);
            reused = true;
            // The caller continues with the train of the next leg.
            train = nextLegTrain;
            return true;
        }

        public bool ExecutionFinished(Train.Train train)
        {
            return reused;
        }

        public IShuntingCommand Clone()
        {
            return new ReuseShuntingCommand(Advance);
        }

        public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
        {
            return new ReuseShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
        }

        private bool Equals(ReuseShuntingCommand other)
        {
            return Advance == other.Advance;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return obj.GetType() == GetType() && Equals((ReuseShuntingCommand)obj);
        }

        public override int GetHashCode()
        {
            return Advance.GetHashCode();
        }

        public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
        {
            return new SavedReuseShuntingCommand(this);
        }

        [Serializable]
        public class SavedReuseShuntingCommand : IShuntingCommand.SavedShuntingCommand
        {
            private readonly TimeSpan advance;

            private readonly bool reused;

            private SavedReuseShuntingCommand()
            {
            }

            public SavedReuseShuntingCommand(ReuseShuntingCommand reuseShuntingCommand)
            {
                advance = reuseShuntingCommand.Advance;
                reused = reuseShuntingCommand.reused;
            }

            public override IShuntingCommand Load()
            {
                return new ReuseShuntingCommand(advance) { reused = reused };
            }
        }
    }
}
