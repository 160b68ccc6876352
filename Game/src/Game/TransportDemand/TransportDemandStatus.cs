namespace Game.TransportDemand
{
    /// <summary>
    /// Values run 0 to 3 in declaration order, NonDisclosed to Fulfilled; reordering changes any
    /// stored or compared value.
    /// </summary>
    public enum TransportDemandStatus
    {
        /// <summary>The destination station is disabled - the player did not look at the map },</summary>
        NonDisclosed,
        /// <summary>The destination station is enabled - the player has seen the target .</summary>
        Unsatisfied,
        /// <summary>The player has planned a itinerary from origin to destination of this demand..</summary>
        FulfillingItineraryPlanned,
        /// <summary>The player has delivered.</summary>
        Fulfilled,
    }
}
