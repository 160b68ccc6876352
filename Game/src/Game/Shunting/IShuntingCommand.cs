using MessagePack;

namespace Game.Shunting
{
    public interface IShuntingCommand
    {
        /*
         * Returns whether the next Shunting Instruction, whose signal points the last signal encountered for this execution, should be activated.
         */
        public bool TriggerNext { get; }

        /*
         * Returns whether this instruction is guaranteed to be executed until successful. Depending on this, the Shunting instruction is planned accordingly.
         */
        public bool ContinuationExpected { get; }

        /*
         * Simulates a trigger for a specific Shunting Command path, without executing it for game behavior.
         */
        Railroad.Path Simulate(Railroad.Semaphore executedOn, Train.Train train = null);

        /*
         * Executes a ShuntingCommand if the instruction's trigger condition is met, using information available through the Signal encountered. Returns true once the trigger condition wasn't satisfied.
         */
        bool Trigger(ref Train.Train train, Railroad.Semaphore signal);

        /*
         * Returns true if the triggered execution has finished.
         */
        bool ExecutionFinished(Train.Train train);

        // Returns a clone of this shunting command
        IShuntingCommand Clone();

        /// <summary>
        /// Gives the placeable form of this command for the given signal and train.
        /// </summary>
        IShuntingCommandPlaceable Placeable(Railroad.Semaphore executedOn, Train.Train train);

        /// <summary>
        /// The returned object is what gets serialized. Its concrete type must be listed in the
        /// Union attributes below.
        /// </summary>
        IShuntingCommand.SavedShuntingCommand GetSavedShuntingCommand();

        /// <summary>
        /// The integer keys are written into saved data to select the concrete type on load.
        /// Changing or reusing a key breaks loading existing saves, so a new command takes a fresh
        /// key.
        /// </summary>
        [Union(0, typeof(GoToSignal.GoToSignalShuntingCommand.SavedGoToSignalShuntingCommand))]
        [Union(1, typeof(Reverse.ReverseShuntingCommand.SavedReverseShuntingCommand))]
        [Union(2, typeof(Reuse.ReuseShuntingCommand.SavedReuseShuntingCommand))]
        [Union(3, typeof(GoToPlatform.GoToPlatformShuntingCommand.SavedGoToPlatformShuntingCommand))]
        [Union(4, typeof(GoToShuntingGroup.GoToShuntingGroupShuntingCommand.SavedGoToShuntingGroupShuntingCommand))]
        [Union(5, typeof(DetachLoco.DetachLocoShuntingCommand.SavedDetachLocoShuntingCommand))]
        [Union(6, typeof(AttachLoco.AttachLocoShuntingCommand.SavedAttachLocoShuntingCommand))]
        public abstract class SavedShuntingCommand {
            /// <summary>
            /// Rebuilds a live command from the saved data.
            /// </summary>
            public abstract IShuntingCommand Load();
        }
    }
}
