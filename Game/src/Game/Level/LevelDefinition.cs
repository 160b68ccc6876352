using System;

namespace Game.Level
{
    /// <summary>
    /// Identity is the Uuid alone: two definitions with the same Uuid and exact runtime type
    /// compare equal, whatever their other fields hold.
    /// </summary>
    public class LevelDefinition
    {
        public string Name;

        /// <summary>
        /// An ID shared with other players, so they can find the level.
        /// </summary>
        public string Uuid;

        /// <summary>
        /// When the level was tested with newest game version, set the value here.
        /// When there was breaking change in the save file format, the game will open promotion instead
        /// of loading the level. User can load the save as their saved map, but cannot publish it.
        /// </summary>
        public string GameVersion;

        public string MapAuthor;

        public Storage Storage;

        public int InitialScore;
        public bool ContractsEnabled;
        public bool ConfirmEachContract;
        public bool SaveLoadPossible;
        public bool UnrestrictedBuildingEnabled;
        public bool Endless;
        public bool HasInventory;
        public ScoringModel ScoringModel;
        public TimeSpan? TrainEnterTimeout;

        public int PerfectScore;
        public int Difficulty;
        public int Trains;
        public int Stations;
        public TimeSpan? TotalTime;
        public DateTime LastWriteDateTime;

        /// <summary>
        /// True when the saved map was already converted to saved map format ("saved by the CURRENT=saved-map version of the game"),
        /// but the level is not marked empty anymore.
        /// False when the level was never touched by current=saved-map version of the game.
        /// </summary>
        public bool StoredAsSavedMap;

        /// <summary>
        /// Only Community maps can be edited, so Steam and mod.io entries stay read-only.
        /// </summary>
        public bool Editable => Storage == Storage.Community;
        /// <summary>
        /// Economy and any other scoring model hide the score.
        /// </summary>
        public bool ShowScore => ScoringModel == ScoringModel.Score || ScoringModel == ScoringModel.RushHour;

        public LevelCategory LevelCategory
        {
            get
            {
                switch (Storage)
                {
                    case Storage.Main:
                    case Storage.Community:
                    case Storage.Steam:
                    case Storage.ModIo:
                    case Storage.Unused:
                    case Storage.Unknown:
                        // For these storages the scoring model decides the category. Economy
                        // always counts as Endless, and only models without their own case fall
                        // back on the Endless flag.
                        return ScoringModel switch
                        {
                            ScoringModel.RushHour => LevelCategory.Waves,
                            ScoringModel.Economy => LevelCategory.Endless,
                            ScoringModel.Score => LevelCategory.Timetable,
                            _ => Endless ? LevelCategory.Endless : LevelCategory.PlayNow,
                        };

                    case Storage.Tutorial:
                        return LevelCategory.Tutorial;

                    case Storage.Test:
                        return LevelCategory.Test;

                    // A Storage value added without a case here throws when the category is read.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
        }

        public LevelDefinition(
            string name,
            string uuid,
            string gameVersion = default,
            int initialScore = 0,
            bool contractsEnabled = true,
            bool confirmEachContract = false,
            bool saveLoadPossible = true,
            bool unrestrictedBuildingEnabled = true,
            bool endless = true,
            bool hasInventory = false,
            ScoringModel scoringModel = ScoringModel.Economy,
            int perfectScore = 0,
            double trainEnterTimeout = 0,
            int difficulty = 0,
            double totalMinutes = 0,
            int trains = 0,
            int stations = 0,
            bool storedAsSavedMap = false,
            string mapAuthor = null
        )
        {
            Name = name;
            Uuid = uuid;
            // An omitted version means the level is stamped with the version of the running build.
            GameVersion = gameVersion ?? UnityEngine.Application.version;
            InitialScore = initialScore;
            ContractsEnabled = contractsEnabled;
            ConfirmEachContract = confirmEachContract;
            SaveLoadPossible = saveLoadPossible;
            UnrestrictedBuildingEnabled = unrestrictedBuildingEnabled;
            Endless = endless;
            HasInventory = hasInventory;
            ScoringModel = scoringModel;
            // Both time limits are given in minutes, so 1.5 becomes 90 seconds. Zero or a negative
            // value means no limit and is stored as null.
            TrainEnterTimeout = trainEnterTimeout > 0 ? TimeSpan.FromMinutes(trainEnterTimeout) : (TimeSpan?) null;
            PerfectScore = perfectScore;
            Difficulty = difficulty;
            TotalTime = totalMinutes > 0 ? TimeSpan.FromMinutes(totalMinutes) : (TimeSpan?) null;
            Trains = trains;
            Stations = stations;
            StoredAsSavedMap = storedAsSavedMap;
            MapAuthor = mapAuthor;
        }

        public override string ToString() =>
            // This is used for analytics monitoring. Do not add user data here.
            $"{LevelCategory} / {Name} [{Uuid}]";

        protected bool Equals(LevelDefinition other)
        {
            return Uuid == other.Uuid;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;
            
            // An exact type check keeps a subclass instance from equalling a base instance with
            // the same Uuid.
            if (obj.GetType() != GetType())
                return false;
            
            return Equals((LevelDefinition) obj);
        }

        /// <summary>
        /// Uuid is a writable field, so changing it while the object sits in a dictionary or hash
        /// set breaks lookups. Every definition with a null Uuid hashes to 0 and counts as equal to
        /// the others.
        /// </summary>
        public override int GetHashCode()
        {
            var uuid = Uuid;
            return uuid?.GetHashCode() ?? 0;
        }
    }
}
