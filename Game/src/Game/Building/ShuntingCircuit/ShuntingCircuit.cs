/*
 * Runs a train's queued shunting commands when the train stops at the semaphore this circuit is
 * attached to. The constructor subscribes to the train-stopped event, and irreversible bulldozing
 * unsubscribes. A deferrable command that cannot fire yet leaves its train in waitingForTicks.
 * OnNextTick, called from the placeable's sparse fixed update, retries that train for as long as
 * it still waits here. Commands run only while the semaphore is automatic.
 */
using FMODUnity;
using Game.Context;
using Game.Board;
using Game.Railroad;
using static Game.Score.Wallet;
using Game.Shunting;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.Building.ShuntingCircuit
{
    public class ShuntingCircuit : IGrabbableModelObject, IRequiringUpkeep
    {
        /// <summary>
        /// Serializable snapshot that stores the semaphore by node name and a reference to the
        /// pending train. Load rebuilds the circuit from it, which also subscribes the new circuit
        /// to the train-stopped event.
        /// </summary>
        [System.Serializable]
        public class SavedShuntingCircuit : ISavedModelObjectData
        {
            private SavedNodeReference semaphore;
            private Train.Train.SavedTrainReference waitingForTicks;
            
            private SavedShuntingCircuit() {}
            
            public SavedShuntingCircuit(ShuntingCircuit shuntingCircuit)
            {
                semaphore = new SavedNodeNameReference(shuntingCircuit.Semaphore);
                waitingForTicks = new Train.Train.SavedTrainReference(shuntingCircuit.waitingForTicks);
            }

            public ShuntingCircuit Load()
            {
                return new ShuntingCircuit(semaphore.GetNode() as Semaphore)
                {
                    waitingForTicks = waitingForTicks.Load(),
                };
            }

            IModelObject ISavedModelObjectData.Create() => Load();
        }
        
        public Vector2? GrabbedFrom => GridPoint;
        public bool BuiltFromInventory { get; set; }
        public Vector2 GridPoint => Semaphore.GridPoint;
        public IBoardObject BoardObject => BoardShuntingCircuit;
        public string Name => $"{nameof(ShuntingCircuit)}:{GridPoint.x}:{GridPoint.y}";
        public string FriendlyName => Name;
        public ISavedModelObjectData GetSavedModelObjectData() => new SavedShuntingCircuit(this);
        // The name follows from the semaphore's grid point, which the saved data already restores.
        public void SetNameAfterLoad(string name) { }
        public BoardShuntingCircuit BoardShuntingCircuit { get; set; }
        
        public Semaphore Semaphore { get; private set; }
        
        /// <summary>
        /// Train whose deferrable command could not fire yet at this semaphore. It is cleared once
        /// a command fires or the train is no longer waiting here.
        /// </summary>
        private Train.Train waitingForTicks;
        /// <summary>
        /// Read from the building item registered for this circuit; it falls back to 0 when that
        /// item's upkeep is null.
        /// </summary>
        public int Upkeep => Ctx.Deps.BuildingItemRepository.GetItem(this).Upkeep.GetValueOrDefault();

        /// <summary>
        /// A null or non-automatic semaphore makes TriggerCommands do nothing and makes the board
        /// object show the invalid icon.
        /// </summary>
        public bool IsConfigurationValid => Semaphore != null && Semaphore.Type == Semaphore.SemaphoreType.Auto;

        public ShuntingCircuit(Semaphore semaphore)
        {
            Semaphore = semaphore;
            Ctx.Deps.EventManager.TrainStoppedAtSignal += OnTrainStoppedAtSignal;
        }

        private void OnTrainStoppedAtSignal(Train.Train train, Semaphore stoppedAt, bool isFreightTrain)
        {
            // Every circuit receives every stop event, so stops at other semaphores are ignored.
            if (Semaphore != stoppedAt)
            {
                return;
            }

            // A different train stopping here replaces the pending one, so the earlier train is no
            // longer retried on ticks.
            if (train != waitingForTicks)
            {
                waitingForTicks = null;
            }
            
            TriggerCommands(train, stoppedAt);
        }

        public void OnNextTick()
        {
            // A pending train counts as waiting only while it is still on the board and is
            // stopping at this very semaphore.
            bool IsWaiting()
            {
                if (waitingForTicks == null)
                {
                    return false;
                }

                if (!waitingForTicks.OnBoard)
                {
                    return false;
                }

                if (waitingForTicks.StoppingAt != Semaphore)
                {
                    return false;
                }
                
                return true;
            }

            if (IsWaiting())
            {
                TriggerCommands(waitingForTicks, Semaphore);
            }

            // The check is repeated after triggering. A train that has left the board or now stops
            // elsewhere is forgotten, while one whose command still cannot fire stays pending for
            // the next tick.
            if (!IsWaiting())
            {
                waitingForTicks = null;
            }
        }
        
        /// <summary>
        /// Advances the train's shunting queue as far as it can at this stop. A deferrable current
        /// command is retried, and an unfinished ordinary one blocks. Otherwise the next command is
        /// dequeued, made current and triggered. A finished, chaining command then hands over to
        /// the circuit where the train now stops.
        /// </summary>
        private void TriggerCommands(Train.Train train, Semaphore stoppedAt)
        {
            if (!IsConfigurationValid)
            {
                return;
            }

            // if the train is waiting for execution
            if (train.ShuntingQueue.CurrentlyExecuted is IDeferrableShuntingCommand deferrableCommand)
            {
                // The train is marked pending before the trigger, so a failed trigger leaves it
                // for OnNextTick to retry. Trigger takes the train by ref and can replace the
                // local reference.
                waitingForTicks = train;
                bool successfullyTriggered = deferrableCommand.Trigger(ref train, stoppedAt);

                if (!successfullyTriggered)
                {
                    return;
                }
                
                waitingForTicks = null;
                Ctx.Deps.EventManager.TriggerShuntingCommandExecuted(train);
                
                // With TriggerNext set, control falls through and dequeues the next command
                // without checking whether this one has finished.
                if (!deferrableCommand.TriggerNext)
                {
                    return;
                }
            }
            
            // if the train has not been fully executed yet
            else if (train.ShuntingQueue.CurrentlyExecuted != null && !train.ShuntingQueue.CurrentlyExecuted.ExecutionFinished(train))
            {
                return;
            }

            
            // essentially, now the train has been fully executed (or it just became waiting for something)
            // if it's not waiting for something, try to execute the next command
            
            // train queue is empty
            if (train.ShuntingQueue.Queue.Count == 0)
            {
                return;
            }
            
            train.ShuntingQueue.SetCurrentlyExecuted(train.ShuntingQueue.Queue.Dequeue(), Semaphore);

            // A dequeued deferrable command goes back through the top of this method. There it is
            // triggered, left pending on failure and chained on success, the same way as a resumed
            // command. For example, with a queue of deferrable A then B: A becomes current, the
            // recursion triggers it, and on success with TriggerNext, B is dequeued.
            if (train.ShuntingQueue.CurrentlyExecuted is IDeferrableShuntingCommand)
            {
                TriggerCommands(train, stoppedAt);
                return;
            }

            bool successful = train.ShuntingQueue.CurrentlyExecuted.Trigger(ref train, stoppedAt);

            if (!successful)
            {
                return;
            }

            Ctx.Deps.EventManager.TriggerShuntingCommandExecuted(train);

            // if command does not trigger the next one, cut the chain 
            if (!train.ShuntingQueue.CurrentlyExecuted.TriggerNext)
            {
                return;
            }

            // so if the command has been fully executed, we can try to execute the next command
            if (train.ShuntingQueue.CurrentlyExecuted.ExecutionFinished(train))
            {
                // trigger the shunting circuit on the signal the train is stopping at,
                // so the commands do not fire in a wrongly mixed order
                ShuntingCircuit nextCircuit = train.StoppingAt == null ? null : train.StoppingAt == Semaphore ? this : train.StoppingAt.ShuntingCircuit;
                // If the train stops at this same semaphore, the chain recurses here. If it has no
                // stop, or the next semaphore has no circuit, the chain ends.
                nextCircuit?.TriggerCommands(train, train.StoppingAt);
            }
        }
        
        public void OnUpkeepCollected()
        {
            // Shows the collected upkeep as a negative floating warning number over the circuit;
            // for example, an upkeep of 1000 shows as "-1000".
            ScrollText.ShowText((-Upkeep).ToString(), BoardObject.GameObject.transform.position, ScrollText.Type.Warning, true);
        }

        public void MoveTo(Vector2 gridPoint)
        {
            // Rebinds the circuit to the semaphore on the board at the new point. GridPoint, Name
            // and the placing position all derive from that semaphore.
            Semaphore = Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(gridPoint).Semaphore;
        }

        public void OnBulldozedIrreversibly()
        {
            BoardShuntingCircuit.Destroy();
            // Removing the handler stops the event from holding this circuit and firing commands
            // after its board object is gone.
            Ctx.Deps.EventManager.TrainStoppedAtSignal -= OnTrainStoppedAtSignal;
        }
    }
}
