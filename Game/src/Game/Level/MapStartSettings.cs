/*
 * Serializable settings that fix how a map starts: clock time, cheat and unlock switches, story
 * options and maintenance tuning. Most properties have private setters, so only the parameterized
 * constructor fills them; the nested MapSettingsBuilder calls it from Build after collecting
 * values through chained calls. The options from ExpectDelaysEnabled down have public setters and
 * are not constructor parameters, so they can only be changed on the object afterwards.
 * DefaultSettings and DefaultEndlessSettings add nothing to the base.
 */
using Game.LevelStorage;
using Game.Train;
using System;

namespace Game.Level {
    [Serializable]
    public class MapStartSettings : IMapSettings {
        public bool SkipTime { get; private set; }
        /// <summary>
        /// Defaults to one second before 08:00. The builder uses the same default, so both
        /// construction paths start at 7:59:59 unless a time is given.
        /// </summary>
        public TimeSpan InitialTime { get; private set; } = new TimeSpan(7, 59, 59);
        /// <summary>
        /// Expression-bodied, so it holds no stored value: every read returns a new one-hour span,
        /// and neither the constructor nor the builder can change it.
        /// </summary>
        public TimeSpan ContractRepeatTime => new TimeSpan(1, 0, 0);
        public string PreviousSave { get; private set; }
        public bool FromEditor { get; private set; }
        /// <summary>
        /// Holds the trial train as a SavedTrainFull rather than the Train itself. It stays null
        /// when no trial train was supplied.
        /// </summary>
        public TrainRepository.SavedTrainFull TrialTrain { get; private set; }
        public string RandomGeneratorSeed { get; private set; }
        public bool ContestParticipation { get; private set; }
        public string ContinuationFlag { get; private set; }
        public bool InfiniteMoney { get; private set; }
        public bool AllUpgradesUnlocked { get; private set; }
        public bool AllTiersUnlocked { get; private set; }
        public bool SignalsConstructionAllowed { get; private set; }
        /// <summary>
        /// The property defaults to true for the parameterless constructor. The builder's own field
        /// defaults to false, though, so Build() without EnableNarratedStory(true) yields false.
        /// </summary>
        public bool NarratedStoryEnabled { get; private set; } = true;
        public bool HappyPassengersEnabled { get; set; } = false;
        /// <summary>
        /// No constructor parameter or builder method sets the properties from here down. They keep
        /// the initializers shown, with FreeServiceLocoAllowance at 0, until assigned after
        /// construction.
        /// </summary>
        public bool ExpectDelaysEnabled { get; set; } = false;
        public Maintenance.DisruptionFrequency DisruptionFrequency { get; set; } = Maintenance.DisruptionFrequency.Normal;
        public DegradationSpeed DegradationSpeed { get; set; } = DegradationSpeed.Normal;
        public StartingDegradation StartingDegradation { get; set; } = StartingDegradation.Normal;
        public ArrivalJitterAmount ArrivalJitterAmount { get; set; } = ArrivalJitterAmount.Normal;
        public Maintenance.RandomIncidentTypes EnabledIncidents { get; set; } = Maintenance.RandomIncidentTypes.All;
        public bool ConstructionTimeEnabled { get; set; } = true;
        public int FreeServiceLocoAllowance { get; set; }

        /// <summary>
        /// Leaves every property at its initializer. The two empty subclasses reach this
        /// constructor implicitly.
        /// </summary>
        public MapStartSettings() {
        }

        /// <summary>
        /// Sets every private-setter property plus HappyPassengersEnabled. The maintenance options
        /// keep their defaults.
        /// </summary>
        public MapStartSettings(
            TimeSpan initialTime,
            bool skipTime,
            string previousSave,
            bool fromEditor,
            Train.Train trialTrain,
            string randomGeneratorSeed,
            bool contestParticipation,
            string continuationFlag,
            bool infiniteMoney,
            bool allUpgradesUnlocked,
            bool allTiersUnlocked,
            bool signalsConstructionAllowed,
            bool enableNarratedStory,
            bool enableHappyPassengers) {
            this.InitialTime = initialTime;
            this.SkipTime = skipTime;
            this.PreviousSave = previousSave;
            this.FromEditor = fromEditor;
            // A null trial train stays null; otherwise the Train is wrapped in a new
            // SavedTrainFull on each call.
            this.TrialTrain = trialTrain == null ? null : new TrainRepository.SavedTrainFull(trialTrain);
            this.RandomGeneratorSeed = randomGeneratorSeed;
            this.ContestParticipation = contestParticipation;
            this.ContinuationFlag = continuationFlag;
            this.InfiniteMoney = infiniteMoney;
            this.AllUpgradesUnlocked = allUpgradesUnlocked;
            this.AllTiersUnlocked = allTiersUnlocked;
            this.SignalsConstructionAllowed = signalsConstructionAllowed;
            this.NarratedStoryEnabled = enableNarratedStory;
            this.HappyPassengersEnabled = enableHappyPassengers;
        }

        /// <summary>
        /// Fluent builder: each method stores one value and returns the same builder. Calls
        /// therefore chain, and a later call for the same option overwrites an earlier one.
        /// </summary>
        public class MapSettingsBuilder {
            private TimeSpan initialTime = new TimeSpan(7, 59, 59);
            private bool skipTime;
            private bool fromEditor;
            private string previousSave;
            /// <summary>
            /// Kept as the Train itself; it becomes a SavedTrainFull only inside the constructor
            /// that Build calls.
            /// </summary>
            private Train.Train trialTrain;
            private string randomGeneratorSeed;
            private bool contestParticipation;
            private string continuationFlag;
            private bool infiniteMoney;
            private bool allUpgradesUnlocked;
            private bool allTiersUnlocked;
            private bool signalsConstructionAllowed;
            private bool narratedStoryEnabled;
            private bool happyPassengersEnabled;

            public MapStartSettings.MapSettingsBuilder InitialTime(TimeSpan timeSpan) {
                this.initialTime = timeSpan;
                return this;
            }

            /// <summary>
            /// Parameterless switches such as this one, FromEditor and ContestParticipation can
            /// only turn their flag on. The builder has no call that switches them back off.
            /// </summary>
            public MapStartSettings.MapSettingsBuilder SkipTime() {
                this.skipTime = true;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder PreviousSave(string previousSave) {
                this.previousSave = previousSave;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder FromEditor() {
                this.fromEditor = true;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder ForTrialTrain(Train.Train train) {
                this.trialTrain = train;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder RandomGeneratorSeed(string randomGeneratorSeed) {
                this.randomGeneratorSeed = randomGeneratorSeed;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder ContestParticipation() {
                this.contestParticipation = true;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder ContinuationFlag(string continuationFlag) {
                this.continuationFlag = continuationFlag;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder InfiniteMoney(bool infiniteMoneyEnabled) {
                this.infiniteMoney = infiniteMoneyEnabled;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder AllUpgradesUnlocked(bool allUpgradesUnlocked) {
                this.allUpgradesUnlocked = allUpgradesUnlocked;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder AllTiersUnlocked(bool allTiersUnlocked) {
                this.allTiersUnlocked = allTiersUnlocked;
                return this;
            }

            /// <summary>
            /// Sets signalsConstructionAllowed, which Build passes on as the
            /// SignalsConstructionAllowed property.
            /// </summary>
            public MapStartSettings.MapSettingsBuilder AllSignalsUnlocked(bool signalsConstructionAllowed) {
                this.signalsConstructionAllowed = signalsConstructionAllowed;
                return this;
            }
            
            public MapStartSettings.MapSettingsBuilder EnableNarratedStory(bool narratedStoryEnabled)
            {
                this.narratedStoryEnabled = narratedStoryEnabled;
                return this;
            }

            public MapStartSettings.MapSettingsBuilder EnableHappyPassengers(bool happyPassengersEnabled)
            {
                this.happyPassengersEnabled = happyPassengersEnabled;
                return this;
            }

            /// <summary>
            /// Each call creates a new settings object from the current field values, so one
            /// builder can produce several. For example, Build, then SkipTime(), then Build gives a
            /// first object with SkipTime false and a second with SkipTime true.
            /// </summary>
            public MapStartSettings Build() {
                return new MapStartSettings(
                    this.initialTime,
                    this.skipTime,
                    this.previousSave,
                    this.fromEditor,
                    this.trialTrain,
                    this.randomGeneratorSeed,
                    this.contestParticipation,
                    this.continuationFlag,
                    this.infiniteMoney,
                    this.allUpgradesUnlocked,
                    this.allTiersUnlocked,
                    this.signalsConstructionAllowed,
                    this.narratedStoryEnabled,
                    this.happyPassengersEnabled);
            }
        }
    }

    /// <summary>
    /// Adds no members, so its values are exactly those of MapStartSettings.
    /// </summary>
    [Serializable]
    public class DefaultSettings : MapStartSettings {
    }

    /// <summary>
    /// Adds no members; its values are those of MapStartSettings.
    /// </summary>
    [Serializable]
    [Obsolete("Just for loading old saves")]
    public class DefaultEndlessSettings : MapStartSettings {
    }
}
