using System;
using System.Collections.Generic;
using System.Linq;
using Game.Railroad;

namespace Game.Shunting.Reverse
{
    /// <summary>
    /// Command for turning a train around at the signal it stands at; the train then heads towards
    /// the signal guarding the other end of its track.
    /// </summary>
    public class ReverseShuntingCommand : IShuntingCommand
    {
        /// <summary>
        /// Set by the train once it has reversed while standing (Train.TryReverseNow).
        /// </summary>
        public bool MotionlesslyReversed { get; set; }

        public bool TriggerNext => true;

        public bool ContinuationExpected => true;

        public Path Simulate(Semaphore executedOn, Train.Train train = null)
        {
            if (executedOn?.ActingFrom == null)
            {
                return null;
            }

            Connection track = executedOn.ActingFrom;
            // After turning around, the next signal is the one at the other end of the track that
            // acts from the same track.
            Semaphore opposite = track.EndPoints.OfType<Semaphore>()
                .FirstOrDefault(semaphore => semaphore != executedOn && semaphore.ActingFrom == track);
            if (opposite == null)
            {
                return null;
            }

            return new Path(executedOn, track, new List<Node> { track }, opposite);
        }

        public bool Trigger(ref Train.Train train, Semaphore signal)
        {
            if (!train.CanReverse())
            {
                return false;
            }

            MotionlesslyReversed = false;
            train.ReverseAsap();
            return true;
        }

        public bool ExecutionFinished(Train.Train train)
        {
            return MotionlesslyReversed;
        }

        public IShuntingCommand Clone()
        {
            return new ReverseShuntingCommand();
        }

        public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
        {
            return new ReverseShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            // The command has no configuration, so any two instances are equal.
            return ReferenceEquals(this, obj) || obj.GetType() == GetType();
        }

        public override int GetHashCode()
        {
            return GetType().GetHashCode();
        }

        public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
        {
            return new SavedReverseShuntingCommand(this);
        }

        [Serializable]
        public class SavedReverseShuntingCommand : IShuntingCommand.SavedShuntingCommand
        {
            private readonly bool motionlesslyReversed;

            private SavedReverseShuntingCommand()
            {
            }

            public SavedReverseShuntingCommand(ReverseShuntingCommand reverseShuntingCommand)
            {
                motionlesslyReversed = reverseShuntingCommand.MotionlesslyReversed;
            }

            public override IShuntingCommand Load()
            {
                return new ReverseShuntingCommand { MotionlesslyReversed = motionlesslyReversed };
            }
        }
    }
}
