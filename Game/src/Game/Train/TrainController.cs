/*
 * Two enums for trains: the operation mode, Regular or Shunting, and the reason a train has
 * stopped.
 */
namespace Game.Train
{
    public enum OperationMode
    {
        Regular,
        Shunting
    }

    /// <summary>
    /// Thirteen reasons, ranging from track layout and signals to schedules, breakdowns and user
    /// action.
    /// </summary>
    public enum StopReason
    {
        TrackEnd,
        AutoBlock,
        Semaphore,
        Station,
        Reversing,
        User,
        Train,
        IncompleteSchedule,
        NoStop,
        UnfinishedTrial,
        DestinationCoachYard,
        BrokenDown,
        Incident
    }
}
