/*
 * Holds a FIFO queue of shunting commands for a train, together with the command currently running
 * and the semaphore it started from. Simulate does a dry run of the queue from a starting
 * semaphore. The semaphore that each command reaches becomes the start of the next command, and
 * the train moves to its next leg after each reuse command. It yields one step per command, with
 * error flags that carry forward. FixFor replaces the leading go-to-signal command when a
 * reference connection has switched direction, keeping the remaining commands in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reuse;
using UnityEngine;

namespace Game.Train
{
    public class ShuntingQueue
    {
        public Queue<IShuntingCommand> Queue { get; } = new Queue<IShuntingCommand>();
        public IShuntingCommand CurrentlyExecuted { get; private set; }
        /// <summary>
        /// Simulate compares this with its starting point to decide whether the running command's
        /// own route must be stepped over first.
        /// </summary>
        public Semaphore CurrentlyExecutedOn { get; private set; }

        public bool Empty => Queue.Count == 0; 

        public void SetCurrentlyExecuted(IShuntingCommand currentlyExecuted, Semaphore currentlyExecutedOn)
        {
            CurrentlyExecuted = currentlyExecuted;
            CurrentlyExecutedOn = currentlyExecutedOn;
        }

        public void Clear()
        {
            Queue.Clear();
            ClearCurrentlyExecuted();
        }

        public void ClearCurrentlyExecuted()
        {
            CurrentlyExecuted = null;
            CurrentlyExecutedOn = null;
        }

        /// <summary>
        /// One simulated command. Once any step fails, errorOccured stays true for every later
        /// step.
        /// </summary>
        public struct SimulationStep
        {
            public readonly int ordinalNumber;
            public readonly IShuntingCommand shuntingCommand;
            public readonly Semaphore executedOn;
            public readonly Train currentTrain;
            public readonly Semaphore nextSignal;
            public readonly bool noPathToSignalOccured;
            public readonly bool noShuntingCircuitOccured;
            public readonly bool errorOccured;

            public SimulationStep(int ordinalNumber, IShuntingCommand shuntingCommand, Semaphore executedOn, Train currentTrain, Semaphore nextSignal, bool errorOccured, bool noPathToSignalOccured, bool noShuntingCircuitOccured)
            {
                this.errorOccured = errorOccured;
                this.ordinalNumber = ordinalNumber;
                this.shuntingCommand = shuntingCommand;
                this.executedOn = executedOn;
                this.currentTrain = currentTrain;
                this.nextSignal = nextSignal;
                this.noPathToSignalOccured = noPathToSignalOccured;
                this.noShuntingCircuitOccured = noShuntingCircuitOccured;
            }
        }

        public IEnumerable<SimulationStep> Simulate(Semaphore startingPoint, Train train = null)
        {
            // The start only moves when the starting point is free and has a queued auto route.
            // Simulation then begins at the semaphore ending the first queued route, or at null if
            // the interlocking finds no path.
            if (CurrentlyExecuted != null && CurrentlyExecutedOn == startingPoint)
            {
                // if the currently Executed Command is still unfinished, start simulating one command after the next one.
                if (startingPoint?.AllocationState == Node.State.Free && startingPoint.AutoRouteQueue.Count > 0)
                {
                    var connection = startingPoint.AutoRouteQueue.First();
                    startingPoint = Ctx.Deps.Interlocking.GetPathFrom(startingPoint, connection, false, true)?.NextSemaphore;
                }
            }

            int ordinalNumber = 1;
            
            Train currentTrain = (train);

            // A running reuse command means the train has already moved on, so simulation starts
            // with its next leg.
            if (CurrentlyExecuted is ReuseShuntingCommand)
            {
                currentTrain = train?.NextLegTrain;
            }

            bool errorOccurred = false;
            bool noPathToSignalOccured = false;
            // Only a non-null start with no shunting circuit is flagged. A null start is not.
            bool noShuntingCircuitOccured = startingPoint?.ShuntingCircuit == null && startingPoint != null;
            
            Semaphore nextStartingPoint = startingPoint;

            // With an empty queue, a single step with ordinal 0 describes the running command,
            // which may be null, and reports no error.
            if (Queue.Count == 0)
            {
                yield return new SimulationStep(0, CurrentlyExecuted, CurrentlyExecutedOn, train, startingPoint, false, false, noShuntingCircuitOccured);
                yield break;
            }

            foreach (var shuntingCommand in Queue)
            {
                var path = shuntingCommand.Simulate(nextStartingPoint, currentTrain);

                bool shuntingPathFailed = path == null;
                var nextSignal = path?.NextSemaphore;

                // This flag is set only when a path fails before any other error, and it never
                // resets.
                if (errorOccurred == false && shuntingPathFailed) noPathToSignalOccured = true;
                // After a failed path, the start is null, so the previous circuit flag is kept
                // instead of being recomputed.
                if (nextStartingPoint != null)
                {
                    noShuntingCircuitOccured = nextStartingPoint?.ShuntingCircuit == null;
                    errorOccurred |= noShuntingCircuitOccured;
                }

                errorOccurred |= shuntingPathFailed;

                if (shuntingCommand is ReuseShuntingCommand)
                {
                    currentTrain = currentTrain?.NextLegTrain;
                }

                // The step reports the train after any reuse advance. A null nextSignal makes
                // every later command simulate from null.
                yield return new SimulationStep(ordinalNumber++, shuntingCommand, nextStartingPoint, currentTrain, nextSignal, errorOccurred, noPathToSignalOccured, noShuntingCircuitOccured);
                nextStartingPoint = nextSignal;
            }
        }

        public void FixFor(Connection referenceConnection, Connection targetConnection)
        {
            // Fix Semaphore after ReferenceSignal switch to track
            // Return when queue is too small
            if (Queue.Count < 2)
            {
                return;
            }

            // The queue is copied because it is cleared and rebuilt below.
            var queueShuntingCommands = Queue.ToList();

            if (queueShuntingCommands[0] is not GoToSignalShuntingCommand referenceCommand)
            {
                return;
            }

            IShuntingCommand nextCommand = queueShuntingCommands[1];

            // The candidates are the target connection's semaphore endpoints from which the second
            // command can be simulated with no train.
            var connectionsToSignalsWithFollowingCommand = targetConnection
                .EndPoints
                .OfType<Semaphore>()
                .Where(semaphore => nextCommand.Simulate(semaphore, null) != null)
                .ToList();

            // With one candidate, that semaphore is used. With two, the reference command's signal
            // is mapped across the reference connection to the target connection to choose between
            // them.
            var correctSemaphore = connectionsToSignalsWithFollowingCommand.Count switch
            {
                0 => null,
                1 => connectionsToSignalsWithFollowingCommand.Single(),
                2 => referenceConnection.MatchingEndpoint(referenceCommand.SignalToGoTo, targetConnection) as Semaphore
            };

            if (correctSemaphore == null)
            {
                return;
            }

            // GoToSignal command holds wrong reference since reference connection switched direction
            Queue.Clear();
            // The new head replaces the old first command, and the remaining commands are
            // re-enqueued in their original order.
            Queue.Enqueue(new GoToSignalShuntingCommand(correctSemaphore));
            queueShuntingCommands.Skip(1).ForEach(Queue.Enqueue);
        }
    }
}
