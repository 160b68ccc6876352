using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;

namespace Game.Shunting.GoToSignal
{
    /// <summary>
    /// Command for routing a train from the signal it stands at to a chosen signal reachable from it.
    /// </summary>
    public class GoToSignalShuntingCommand : IShuntingCommand
    {
        public GoToSignalShuntingCommand(Semaphore nextSignal)
        {
            SignalToGoTo = nextSignal;
        }

        public Semaphore SignalToGoTo { get; }

        public bool TriggerNext => false;

        public bool ContinuationExpected => true;

        public Path Simulate(Semaphore executedOn, Train.Train train = null)
        {
            if (SignalToGoTo == null)
            {
                return null;
            }

            // Started from a platform (no signal), the train only has to run to the signal ending
            // its own connection.
            if (executedOn == null)
            {
                return new Path(null, SignalToGoTo.ActingFrom, new List<Node> { SignalToGoTo.ActingFrom }, SignalToGoTo);
            }

            return FindPath(executedOn, true);
        }

        private Path FindPath(Semaphore executedOn, bool allowNonFreeNodes)
        {
            return Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, false, allowNonFreeNodes, false)
                .FirstOrDefault(path => path.NextSemaphore == SignalToGoTo);
        }

        public bool Trigger(ref Train.Train train, Semaphore signal)
        {
            if (SignalToGoTo == null)
            {
                return false;
            }

            if (signal == null)
            {
                // Without a signal the train already stands on the connection of the target signal
                // and only has to face it.
                if (train.HeadsTowards != SignalToGoTo)
                {
                    train.ReverseAsap();
                }

                return true;
            }

            // A free path is preferred; a path over occupied nodes is the fallback.
            Path path = FindPath(signal, false) ?? FindPath(signal, true);
            if (path == null)
            {
                return false;
            }

            return Ctx.Deps.RoutingController.CreatePath(signal, path.Destination, false) != null;
        }

        public bool ExecutionFinished(Train.Train train)
        {
            // Done once the train has come to rest in front of the target signal.
            return train.StoppingAt == SignalToGoTo && Math.Abs(train.CurrentSpeed) < 0.01;
        }

        public IShuntingCommand Clone()
        {
            return new GoToSignalShuntingCommand(SignalToGoTo);
        }

        public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
        {
            return new GoToSignalShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
        }

        private bool Equals(GoToSignalShuntingCommand other)
        {
            return Equals(SignalToGoTo, other.SignalToGoTo);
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

            return obj.GetType() == GetType() && Equals((GoToSignalShuntingCommand)obj);
        }

        public override int GetHashCode()
        {
            return SignalToGoTo?.GetHashCode() ?? 0;
        }

        public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
        {
            return new SavedGoToSignalShuntingCommand(this);
        }

        [Serializable]
        public class SavedGoToSignalShuntingCommand : IShuntingCommand.SavedShuntingCommand
        {
            private readonly SavedNodeNameReference signalToGoTo;

            private SavedGoToSignalShuntingCommand()
            {
            }

            public SavedGoToSignalShuntingCommand(GoToSignalShuntingCommand goToSignalShuntingCommand)
            {
                signalToGoTo = new SavedNodeNameReference(goToSignalShuntingCommand.SignalToGoTo);
            }

            public override IShuntingCommand Load()
            {
                // A reference that no longer resolves loads as a null command.
                Semaphore semaphore = signalToGoTo.GetNode() as Semaphore;
                return semaphore == null ? null : new GoToSignalShuntingCommand(semaphore);
            }
        }
    }
}
