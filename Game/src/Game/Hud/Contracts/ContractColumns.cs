namespace Game.Hud.Contracts
{
    // These are the default columns from the special case of editor, to avoid cross-dependencies between Class
    // library and the main project
    public enum ContractColumns
    {
        /// <summary>
        /// Default is a placeholder value, not a real column.
        /// </summary>
        Default,
        Number,
        TrainType,
        Next,
        Origin,
        Mandatory,
        Destination,
        LiveTrain,
        State,
        MoneyReward,
        ExperienceReward,
        Improvement
    }

    /// <summary>
    /// Columns of the contract table in the editor.
    /// </summary>
    public enum EditorContractColumns
    {
        Default,
        Number,
        TrainType,
        Arrival,
        Origin,
        Mandatory,
        Destination,
        Departure,
        Legs,
        Repeat,
        Occurrence,
        MoneyReward,
        ExperienceReward
    }

    /// <summary>
    /// Columns of the table of offered contracts.
    /// </summary>
    public enum OfferedContractColumns
    {
        Default,
        Number,
        TrainType,
        MaxSpeed,
        Origin,
        Mandatory,
        Destination,
        Legs,
        Complete,
        Repeat,
        MoneyReward,
        ExperienceReward
    }
}
