/*
 * Building item for one track speed tier; each instance pairs an id and buy price with a speed
 * index. The index selects the icon, the research threshold from Connection.Speeds and the speed
 * set on the created builder. CanBuild accepts only tracks whose MaxSpeedIdx matches the index.
 * Registration binds prefabs for the track, sink, sink entry and switch node types.
 */
#nullable enable
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using Utils;

namespace Game.Building.Track
{
    /// <summary>
    /// Track with a defined speed, see
    /// <see cref="Game.Railroad.Connection.Speeds"/>.
    /// </summary>
    public class TrackItem : AddressableLoadingBuildingItem
    {
        public override string Id { get; }
        protected override string LsKey => "buttons_build_track_title";
        protected override string LsDescriptionTitleKey => "building_item_track_description_title";
        protected override string LsDescriptionTextKey => "building_item_track_description_text";
        public override BuildingCategory Category => BuildingCategory.Connections;

        public readonly string[] TrackIcons = { "\uE00B", "\uE00C", "\uE00D", "\uE00E" };
        /// <summary>
        /// Indexed by TrackSpeedIdx, so only indices 0 to 3 have an icon, and any other index
        /// throws.
        /// </summary>
        public override string FontIcon => TrackIcons[TrackSpeedIdx];
        public override string? ContextVideo => null;
        public override string? ContextImage => null;
        public override int? BuyPrice { get; }
        public override int? Upkeep => 0;
        /// <summary>
        /// Researched once the TrackSpeed research value reaches the speed that Connection.Speeds
        /// lists at this item's index.
        /// </summary>
        public override bool IsResearched => Ctx.Deps.ResearchController.ResearchedValue(ResearchController.Research.TrackSpeed) >= ResearchValue;
        public override List<ResearchController.Research> UnlockedBy => new (){ ResearchController.Research.TrackSpeed };
        public override bool IsConstructionMenuItem => true;
        public override bool IsAvailableInGame => true;
        public override bool IsInventoryItem => true;

        protected override string PrefabAddress => "Assets/Prefabs/Track Prefab.prefab";
        
        public int TrackSpeedIdx { get; }
        public int ResearchValue => Connection.Speeds[TrackSpeedIdx];

        public TrackItem(string id, int trackSpeedIdx, int buyPrice)
        {
            Id = id;
            BuyPrice = buyPrice;
            TrackSpeedIdx = trackSpeedIdx;
        }

        /// <summary>
        /// The base builder is cast to TrackBuilder, and the cast throws if the prefab yields
        /// another builder type. Setting the speed index makes the new track take this item's
        /// speed.
        /// </summary>
        public override async Task<IBuilder> CreateBuilder(Transform parent)
        {
            var trackBuilder = await base.CreateBuilder(parent);
            ((TrackBuilder)trackBuilder).TrackSpeedIdx = TrackSpeedIdx;
            return trackBuilder;
        }

        public override void OnRegistration()
        {
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Railroad.Track), "Assets/Prefabs/Track Prefab.prefab");
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Sink), "Assets/Prefabs/Sink Prefab.prefab");
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(SinkEntry), "Assets/Prefabs/Sink Entry Prefab.prefab");
            Ctx.Deps.NodeRepository.RegisterPrefab(typeof(Switch), "Assets/Prefabs/Switch Prefab.prefab");
        }

        /// <summary>
        /// Only tracks of exactly this speed tier match. This is how a track's item is told apart
        /// from the other tiers.
        /// </summary>
        public override bool CanBuild(IModelObject modelObject)
        {
            return modelObject is Railroad.Track track && track.MaxSpeedIdx == TrackSpeedIdx;
        }
    }
}
