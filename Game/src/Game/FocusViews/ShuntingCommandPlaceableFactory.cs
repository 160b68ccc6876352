/*
 * Turns the commands of a shunting queue into placeables: the command being executed, each queued
 * command as the queue simulates it from a starting signal, and the candidate commands that could
 * be appended next. QueuedPlaceables steps through queue.Simulate and keeps the latest step in
 * currentStep. The error, signal-ahead, train and *Occured properties read that step, so they
 * describe whatever step enumeration last reached. CandidatePlaceables relies on that state and
 * throws until QueuedPlaceables has run to its end once. Every placeable built here hooks its
 * pointer events to the highlight handlers until Clean detaches them, and every queue edit resets
 * the highlight and raises a highlight-cleared event.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.AttachLoco;
using Game.Shunting.DetachLoco;
using Game.Shunting.GoToPlatform;
using Game.Shunting.GoToShuntingGroup;
using Game.Shunting.GoToSignal;
using Game.Shunting.Reuse;
using Game.Shunting.Reverse;
using Game.Train;

namespace Game.FocusViews
{
    public class ShuntingCommandPlaceableFactory
    {
        private readonly ShuntingQueue queue;

        private Queue<IShuntingCommand>.Enumerator enumerator;
        private bool iterationStarted;
        private int ordinalNumber;

        /// <summary>
        /// Overwritten on each simulation step, including a final step with ordinal 0 that yields
        /// no placeable, so readers see the last step reached rather than the last placeable
        /// returned.
        /// </summary>
        private ShuntingQueue.SimulationStep currentStep;

        public bool ErrorOccurred => currentStep.errorOccured;

        /// <summary>
        /// Set only once QueuedPlaceables finishes its loop: true when the simulation ends before a
        /// signal that has no shunting circuit.
        /// </summary>
        public bool NoShuntingCircuitAhead { get; private set; }
        public IShuntingCommand CurrentCommand { get; private set; }
        public Semaphore SignalAhead => currentStep.nextSignal;

        public bool NoPathToSignalOccured => currentStep.noPathToSignalOccured;

        public bool NoShuntingCircuitOccured => currentStep.noShuntingCircuitOccured;

        public bool Empty => queue.Queue.Count == 0;
        public Train.Train CurrentTrain => currentStep.currentTrain;
        private bool iterated;

        /// <summary>
        /// -1 means nothing is highlighted. Ordinal 0 is the executing command, and queued commands
        /// carry the simulation's nonzero ordinals.
        /// </summary>
        public int HighlightedCommandIndex { get; private set; } = -1;

        public ShuntingCommandPlaceableFactory(ShuntingQueue queue)
        {
            this.queue = queue;
        }

        /// <summary>
        /// Returns null when nothing is executing. Otherwise it returns the executing command as
        /// ordinal 0, forced to the Executing phase and valid, so it is highlighted when
        /// HighlightedCommandIndex is 0.
        /// </summary>
        public IShuntingCommandPlaceable CurrentlyExecutedPlaceable(Train.Train train = null)
        {
            if (queue.CurrentlyExecuted == null)
            {
                return null;
            }

            IShuntingCommandPlaceable placeable =
                GetPlaceable(queue.CurrentlyExecuted, queue.CurrentlyExecutedOn, 0, train);
            placeable.Phase = IShuntingCommandPlaceable.EPhase.Executing;
            placeable.Valid = true;

            return placeable;
        }

        /// <summary>
        /// This is a lazy iterator, so nothing runs, not even the reset below, until the caller
        /// starts enumerating. The flags stay current only if the caller reads them between items.
        /// </summary>
        public IEnumerable<IShuntingCommandPlaceable> QueuedPlaceables(Semaphore startingPoint, Train.Train train = null)
        {
            NoShuntingCircuitAhead = false;

            foreach (var shuntingCommandOutput in queue.Simulate(startingPoint, train))
            {
                currentStep = shuntingCommandOutput;

                CurrentCommand = shuntingCommandOutput.shuntingCommand;
                // A step numbered 0 stops the listing, but currentStep and CurrentCommand have
                // already been updated to it, and the signal check below uses that step.
                if (shuntingCommandOutput.ordinalNumber == 0)
                {
                    break;
                }

                IShuntingCommandPlaceable queuedCommand =
                    GetPlaceable(currentStep.shuntingCommand, currentStep.executedOn,
                        currentStep.ordinalNumber, currentStep.currentTrain);
                // Validity is judged per step: the placeable is invalid when this step of the
                // simulation reports an error.
                queuedCommand.Valid = !ErrorOccurred;
                yield return queuedCommand;
            }

            // This runs only when the loop ends by break or by exhaustion. A caller that stops
            // enumerating early leaves both this flag and iterated untouched.
            Semaphore signalAheadOfShuntingCircuit = currentStep.nextSignal;

            if (signalAheadOfShuntingCircuit != null && signalAheadOfShuntingCircuit.ShuntingCircuit == null)
            {
                NoShuntingCircuitAhead = true;
            }

            iterated = true;
        }

        /// <summary>
        /// Each call subscribes the two highlight handlers to a fresh placeable, so every placeable
        /// it returns must later go through Clean to drop them.
        /// </summary>
        private IShuntingCommandPlaceable GetPlaceable(IShuntingCommand command, Semaphore startingPoint,
            int ordinalNumber, Train.Train train = null)
        {
            IShuntingCommandPlaceable placeable = command.Placeable(startingPoint, train);
            placeable.InLinearQueueView = false;
            placeable.OrdinalNumber = ordinalNumber;
            placeable.Highlighted = HighlightedCommandIndex == ordinalNumber;
            placeable.Valid = true;

            placeable.OnPointerEnter += HighlightCommand;
            placeable.OnPointerExit += ClearCommandHighlight;

            return placeable;
        }

        public void Clean(IShuntingCommandPlaceable placeable)
        {
            placeable.OnPointerEnter -= HighlightCommand;
            placeable.OnPointerExit -= ClearCommandHighlight;
        }

        /// <summary>
        /// Queue&lt;T&gt; has no remove-from-tail, so the queue is copied, its last item dropped,
        /// and the rest re-enqueued in order; for example [A, B, C] becomes [A, B]. If the queue is
        /// already empty, the executing command is cleared instead.
        /// </summary>
        public void RemoveLastQueuedCommand()
        {
            if (queue.Queue.Count > 0)
            {
                List<IShuntingCommand> queuedCommands = new List<IShuntingCommand>(queue.Queue);
                queuedCommands.RemoveAt(queuedCommands.Count - 1);
                queue.Queue.Clear();
                foreach (var element in queuedCommands)
                {
                    queue.Queue.Enqueue(element);
                }
            }
            else
            {
                queue.ClearCurrentlyExecuted();
            }

            HighlightedCommandIndex = -1;
            Ctx.Deps.EventManager.TriggerShuntingCommandHighlightCleared();
        }

        public void ClearCommandQueue()
        {
            queue.Clear();


            HighlightedCommandIndex = -1;
            Ctx.Deps.EventManager.TriggerShuntingCommandHighlightCleared();
        }

        /// <summary>
        /// Stores the ordinal so that placeables built later by GetPlaceable come out highlighted,
        /// and broadcasts the index through the event manager.
        /// </summary>
        public void HighlightCommand(int commandOrdinal, ShuntingCommandPlaceable placeable)
        {
            HighlightedCommandIndex = commandOrdinal;
            Ctx.Deps.EventManager.TriggerShuntingCommandHighlighted(commandOrdinal);
        }

        public void ClearCommandHighlight(ShuntingCommandPlaceable placeable)
        {
            HighlightedCommandIndex = -1;
            Ctx.Deps.EventManager.TriggerShuntingCommandHighlightCleared();
        }

        /// <summary>
        /// Appends to the live queue with no checks. The result shows up in placeables only on the
        /// next QueuedPlaceables run.
        /// </summary>
        public void Enqueue(IShuntingCommand shuntingCommand)
        {
            queue.Queue.Enqueue(shuntingCommand);
        }

        /// <summary>
        /// Has three outcomes: with an empty queue and a platform connection, go-to-signal and
        /// detach-loco candidates from that connection; with no signal ahead, nothing; otherwise
        /// seven candidate groups built from the simulated signal ahead, several also taking the
        /// queue and the simulated train. Each CandidatesFrom call runs here, and only the
        /// flattening is deferred.
        /// </summary>
        public IEnumerable<IShuntingCommandPlaceable> CandidatePlaceables(IPlatformConnection platformConnection = null)
        {
            if (!iterated)
            {
                throw new InvalidConstraintException("Iterate through GetPlaceable first");
            }

            // Empty reads the live queue, not the simulation, so this branch applies only when no
            // command is queued.
            if (Empty && platformConnection != null)
            {
                return new[]
                {
                    GoToSignalShuntingCommandPlaceable.CandidatesFrom(platformConnection),
                    DetachLocoShuntingCommandPlaceable.CandidatesFrom(platformConnection)
                }.SelectMany(commands => commands);
            }

            if (SignalAhead == null)
            {
                return Enumerable.Empty<IShuntingCommandPlaceable>();
            }

            IEnumerable<IEnumerable<IShuntingCommandPlaceable>> shtCommandGroups = new[]
            {
                GoToSignalShuntingCommandPlaceable.CandidatesFrom(SignalAhead),
                ReverseShuntingCommandPlaceable.CandidatesFrom(SignalAhead),
                ReuseShuntingCommandPlaceable.CandidatesFrom(SignalAhead, queue, CurrentTrain),
                DetachLocoShuntingCommandPlaceable.CandidatesFrom(SignalAhead, queue, CurrentTrain),
                AttachLocoShuntingCommandPlaceable.CandidatesFrom(SignalAhead, queue, CurrentTrain),
                GoToPlatformShuntingCommandPlaceable.CandidatesFrom(SignalAhead, queue, CurrentTrain),
                GoToShuntingGroupShuntingCommandPlaceable.CandidatesFrom(SignalAhead)
            };

            return shtCommandGroups.SelectMany(commands => commands);
        }

        /// <summary>
        /// Removes all commands from <see cref="shuntingCommand"/> to last
        /// </summary>
        public void ClearUntil(IShuntingCommand shuntingCommand)
        {
            if (queue.Queue.Count > 0)
            {
                List<IShuntingCommand> queuedCommands = new List<IShuntingCommand>(queue.Queue);
                // TakeWhile runs lazily over queuedCommands, a copy, so clearing the live queue first does
                // not affect it.
                queue.Queue.Clear();
                // Comparison is by reference through the interface type, and everything before the
                // first match is kept. For example, [A, B, C, D] truncated at C becomes [A, B]; if
                // the command is absent, all of them are re-enqueued.
                IEnumerable<IShuntingCommand> elementsToAdd = queuedCommands.TakeWhile(command => command != shuntingCommand);
                foreach (var elementToAdd in elementsToAdd)
                {
                    queue.Queue.Enqueue(elementToAdd);
                }
            }

            HighlightedCommandIndex = -1;
            Ctx.Deps.EventManager.TriggerShuntingCommandHighlightCleared();
        }
    }
}
