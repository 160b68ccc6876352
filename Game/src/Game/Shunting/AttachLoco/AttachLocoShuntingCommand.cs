/*
 * Sends a locomotive to couple onto a target train, or, when the command is built from a
 * connection, along a route ending on that connection. Simulate finds a path from the signal.
 * Trigger first takes the target from the train's DetachmentOf if none is set. It then gives up
 * unless a path exists, the signal's auto-route queue is empty and the interlocking lists the
 * destination as reachable, and only then asks the routing controller to set the route. The
 * command finishes once the train it is given equals the target, and the nested saved class
 * rebuilds it from a train or node reference.
 */
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;

namespace Game.Shunting.AttachLoco
{
    public class AttachLocoShuntingCommand : IDeferrableShuntingCommand
    {
        public bool TriggerNext => false;

        public bool ContinuationExpected => true;

        public Train.Train AttachTo { get; private set; }

        public Connection AttachOn { get; }

        public AttachLocoShuntingCommand(Train.Train attachTo)
        {
            AttachTo = attachTo;
        }

        public AttachLocoShuntingCommand(Connection attachOn)
        {
            AttachOn = attachOn;
        }

        public Path Simulate(Semaphore executedOn, Train.Train train = null)
        {
            if (executedOn == null)
            {
                return null;
            }

            // An explicit target wins; otherwise the executing train's detachment is used, so a
            // command built from a connection still aims at a train whenever one is found.
            var attachTo = AttachTo ?? train?.DetachmentOf;

            // Both path sets returned by the interlocking for the two flag combinations are
            // searched, and the first path that runs into the train at its head or its tail is
            // taken; with no train, the path to AttachOn is used instead.
            return attachTo != null 
                ? Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, true).ToList().Concat(Ctx.Deps.Interlocking.GetPossiblePaths(executedOn, false, true).ToList())
                    .FirstOrDefault(path => path.ContainsInSequence(attachTo.HeadsTowards, attachTo.Head) || path.ContainsInSequence(attachTo.BacksFrom, attachTo.Tail))
                : Ctx.Deps.Interlocking.GetPathFrom(executedOn, AttachOn, true);
        }

        public bool Trigger(ref Train.Train train, Semaphore signal)
        {
            if (AttachTo == null)
            {
                AttachTo = train?.DetachmentOf;
            }

            var path = Simulate(signal, train);

            if (path == null)
            {
                return false;
            }

            // Pending auto-routes on the signal hold this command back; returning false lets it be
            // tried again later.
            if (signal.AutoRouteQueue.Count > 0)
            {
                return false;
            }

            if (!Ctx.Deps.Interlocking.GetPossibleDestinations(path.Origin, true).Contains(path.Destination))
            {
                return false;
            }

            // The route is built again by the routing controller rather than using the simulated
            // path; null means it could not be set.
            path = Ctx.Deps.RoutingController.CreatePath(path.Origin, path.Destination, true);

            if (path == null)
            {
                return false;
            }

            return true;
        }

        public bool ExecutionFinished(Train.Train train)
        {
            return train == AttachTo;
        }

        public IShuntingCommand Clone()
        {
            return AttachTo == null ? new AttachLocoShuntingCommand(AttachOn) : new AttachLocoShuntingCommand(AttachTo);
        }

        public IShuntingCommandPlaceable Placeable(Semaphore executedOn, Train.Train train)
        {
            return new AttachLocoShuntingCommandPlaceable(this, executedOn, IShuntingCommandPlaceable.EPhase.Enqueued);
        }

        private bool Equals(AttachLocoShuntingCommand other)
        {
            // Equality and the hash code use only AttachTo, so two commands without a target
            // compare equal whatever their AttachOn is.
            return Equals(AttachTo, other.AttachTo);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((AttachLocoShuntingCommand)obj);
        }

        public override int GetHashCode()
        {
            return AttachTo == null ? 0 : AttachTo.GetHashCode();
        }

        public IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand()
        {
            return new SavedAttachLocoShuntingCommand(this);
        }

        [Serializable]
        public class SavedAttachLocoShuntingCommand : IShuntingCommand.SavedShuntingCommand
        {
            private readonly Train.Train.SavedTrainReference attachTo;

            private readonly SavedNodeReference attachOn;

            private SavedAttachLocoShuntingCommand()
            {

            }

            public SavedAttachLocoShuntingCommand(AttachLocoShuntingCommand attachLocoShuntingCommand)
            {
                attachTo = new Train.Train.SavedTrainReference(attachLocoShuntingCommand.AttachTo);
                attachOn = new SavedNodeNameReference(attachLocoShuntingCommand.AttachOn);
            }

            public override IShuntingCommand Load()
            {
                // The train reference is tried first; the connection is used only when it yields
                // no train, and a node that is not a Connection gives null.
                var attachTo = this.attachTo.Load();
                if (attachTo != null)
                {
                    return new AttachLocoShuntingCommand(attachTo);
                }

                var attachOn = this.attachOn.GetNode() as Connection;
                return attachOn != null ? new AttachLocoShuntingCommand(attachOn) : null;
            }
        }
    }
}
