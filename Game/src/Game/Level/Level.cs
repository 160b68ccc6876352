/*
 * Level is the abstract base for a playable map. It holds the map's definition, map data, train
 * lists, rush-hour settings and the LevelScript that supplies per-level behaviour. EmptyLevel
 * assembles a blank DefaultLevel for a given grid size. ResolveTrainRefs turns the TextRefTrain
 * entries into Train objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using static Game.LevelStorage.LevelContent;
using static Game.Schedule.TrainBuilder;
using Game.Story.Tutorial;
using Game.Train;

namespace Game.Level {
    public abstract class Level {
        public LevelDefinition LevelDefinition { get; set; }
        [Obsolete] public RailNetwork RailNetwork { get; set; }
        public RushHourConfiguration RushHourConfiguration { get; set; }
        public LevelScript LevelScript { get; set; }

        public SavedGame SavedMap { get; set; }
        public string MapString { get; set; }

        [Obsolete] public List<Train.Train> Trains { get; set; }

        [Obsolete] public List<TextRefTrain> TextRefsTrains { get; set; }

        [Obsolete] public InventoryState Inventory { get; set; }

        [Obsolete] public AvailableResearchState ResearchState { get; set; }

        public byte[] Hash { get; set; }

        /// <summary>
        /// LevelScript must be set before this call. Run stores this level in the script before
        /// calling its Start, so Start can read the level.
        /// </summary>
        public void RunLevelScript() {
            LevelScript.Run(this);
        }

        public static Level EmptyLevel(int rows, int columns) {
            // The definition gets the localized new-level name, a freshly generated GUID string
            // and Community storage. The other positional arguments are passed as fixed values.
            LevelDefinition levelDefinition = new LevelDefinition(
                Ctx.Deps.LocalizationController.NewLevelName,
                Guid.NewGuid().ToString(),
                null,
                0,
                true,
                false,
                true,
                true,
                true,
                false,
                ScoringModel.Economy,
                0,
                0,
                0,
                0,
                0,
                0,
                false,
                null
            ) {
                Storage = Storage.Community,
            };

            // Every collection and state object starts empty rather than null, so ResolveTrainRefs
            // can run on the new level without a null check.
            Level level = new DefaultLevel(levelDefinition) {
                RailNetwork = LevelStorage.Codec.EmptyRailNetwork(rows, columns),
                Trains = new List<Train.Train>(),
                TextRefsTrains = new List<TextRefTrain>(),
                Inventory = new InventoryState(),
                ResearchState = new AvailableResearchState(null),
                RushHourConfiguration = new RushHourConfiguration(),
            };

            return level;
        }

        public void ResolveTrainRefs() {
            // An empty TextRefsTrains leaves Trains unchanged. A non-empty one replaces Trains
            // wholesale: three text references, for example, produce a new three-element list and
            // drop any earlier trains.
            if (TextRefsTrains.Count > 0) {
                Trains = TextRefsTrains
                    .Select(textRefTrain => textRefTrain.ResolveRefs()).ToList();
            }

            // The list is cleared in both branches, so a repeat call keeps Trains as it is.
            // TextRefsTrains must be non-null, or reading Count throws.
            TextRefsTrains.Clear();
        }
    }
}
