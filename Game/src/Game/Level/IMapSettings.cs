/*
 * Declares the settings a map starts with: starting clock, random seed, cheats such as infinite
 * money or unlocked upgrades, and difficulty options such as degradation, jitter and incidents.
 * Most members are read-only, while the difficulty options and a few toggles also have setters.
 */
using System;
using MessagePack;

namespace Game.Level
{
    /// <summary>
    /// MessagePack union tags record which of the three implementations a serialized IMapSettings
    /// holds; the integer keys are written into the data, so each must stay distinct and unchanged.
    /// </summary>
    [Union(0, typeof(MapStartSettings))]
    [Union(1, typeof(DefaultSettings))]
    [Union(2, typeof(DefaultEndlessSettings))]
    public interface IMapSettings
    {
        TimeSpan InitialTime { get; }
        bool SkipTime { get; }

        TimeSpan ContractRepeatTime { get; }
        string PreviousSave { get; }
        bool FromEditor { get; }
        TrainRepository.SavedTrainFull TrialTrain { get; }
        string RandomGeneratorSeed { get; }
        bool ContestParticipation { get; }
        string ContinuationFlag { get; }
        bool InfiniteMoney { get; }
        bool AllUpgradesUnlocked { get; }
        bool AllTiersUnlocked { get; }
        bool SignalsConstructionAllowed { get; }
        bool NarratedStoryEnabled { get; }
        bool HappyPassengersEnabled { get; set; }

        // Expect Delays: set when a game enables it (EnableExpectDelaysCommand) and changed live
        // through ApplyExpectDelaysSettingsCommand.
        bool ExpectDelaysEnabled { get; set; }
        Maintenance.DisruptionFrequency DisruptionFrequency { get; set; }
        DegradationSpeed DegradationSpeed { get; set; }
        StartingDegradation StartingDegradation { get; set; }
        ArrivalJitterAmount ArrivalJitterAmount { get; set; }
        Maintenance.RandomIncidentTypes EnabledIncidents { get; set; }
        bool ConstructionTimeEnabled { get; set; }
        int FreeServiceLocoAllowance { get; set; }
    }
}
