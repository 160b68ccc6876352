/*
 * Network command that advances a train's shunting state on each peer in two steps. First it
 * executes a detach-loco command when that command heads an idle queue, the train is stopped, and
 * the detach target lies ahead of or behind the train. Then it takes the detached loco if one was
 * produced, or else the train itself. If that train is idle, stationary, facing a semaphore and
 * stopped because of it, the stopped-at-signal event is raised again.
 */
using System.Linq;
using Game.Context;
using Game.Shunting.DetachLoco;
using Game.Railroad;
using Game.Train;
using Mirror;
using Utils.Extensions;

namespace Multiplayer.Commands.Game.Shunting
{
    [CommandName("processShuntingQueue")]
    public class ProcessShuntingQueueCommand : AbstractCommand
    {
        public Train Train;

        /// <summary>
        /// Set by HandleDetachLoco through the ref argument and read by HandleTrainStoppedAtSignal,
        /// so Run must call them in that order.
        /// </summary>
        private Train detachedLoco;

        public override void NetworkSerialize(NetworkWriter writer)
        {
            writer.WriteTrain(Train);
        }

        public override void NetworkDeserialize(NetworkReader reader)
        {
            Train = reader.ReadTrain();
        }

        public override bool Validate()
        {
            return Train != null;
        }

        public override void Run()
        {
            HandleDetachLoco();
            HandleTrainStoppedAtSignal();
        }

        private void HandleDetachLoco()
        {
            if (Train.ShuntingQueue.CurrentlyExecuted != null)
            {
                return;
            }

            if (!Train.ShuntingQueue.Queue.Any())
            {
                return;
            }

            if (Train.ShuntingQueue.Queue.Peek() is not DetachLocoShuntingCommand detachCommand)
            {
                return;
            }

            // The detach target may be ahead of or behind the train, so either direction matches.
            if (Train.HeadsTowards != detachCommand.DetachTowards &&
                Train.BacksFrom != detachCommand.DetachTowards)
            {
                return;
            }

            if (Train.CurrentSpeed > 0.0)
            {
                return;
            }

            // The command is dequeued and marked as currently executed before Trigger runs. The
            // mark is then cleared on whichever train Trigger hands back.
            Train.ShuntingQueue.Queue.Dequeue();
            Train.ShuntingQueue.SetCurrentlyExecuted(detachCommand, null);
            var detachedTrain = Train;
            // Trigger may replace detachedTrain through ref, while Train keeps its old value.
            detachCommand.Trigger(ref detachedTrain, null);
            detachedTrain.ShuntingQueue.ClearCurrentlyExecuted();
            detachedLoco = detachedTrain;
        }

        private void HandleTrainStoppedAtSignal()
        {
            var train = detachedLoco ?? Train;
            if (train.ShuntingQueue.CurrentlyExecuted != null)
            {
                return;
            }

            if (train.HeadsTowards is not Semaphore semaphore)
            {
                return;
            }

            // Here, speeds below 0.01 count as stopped, whereas detaching requires a speed of zero
            // or less.
            if (train.CurrentSpeed >= 0.01f)
            {
                return;
            }

            if (!train.StopReasons.Contains(StopReason.Semaphore))
            {
                return;
            }

            Ctx.Deps.EventManager.TriggerTrainStoppedAtSignal(train, semaphore, false);
        }

        public override string ToString()
        {
            return $"{nameof(ProcessShuntingQueueCommand)} train={Train}";
        }
    }
}
