/*
 * Model for a pooled, canvas-based label showing one station platform's number. It sits at the
 * platform's grid point scaled by GameBoard and exposes the text, whether the platform's track is
 * active, and whether any candidate station visit uses this platform.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Schedule;
using UnityEngine;

namespace Game.Placeables.Items
{
    public class PlatformIndicatorPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        public override bool ShouldBePooled => true;

        public Vector3 PlacingPosition => CurrentPosition;

        public override bool UsingCanvas => true;

        public override Vector3 CurrentPosition => GameBoard.ScalePoint2D(platform.GridPoint);

        public string PlatformText => platform.StationNumber.ToString();

        /// <summary>
        /// The station's Tracks collection is indexed by the platform's StationNumber.
        /// </summary>
        public bool IsPlatformActive => platform.Station.Tracks[platform.StationNumber].Active;

        /// <summary>
        /// A null candidate list counts as unused; visits are matched by comparing their platform's
        /// Platform to this platform with ==.
        /// </summary>
        public bool IsPlatformUsed => candidateFor != null &&
                                      candidateFor.Any(stationVisit => platform == stationVisit.Platform?.Platform);

        private readonly Platform platform;
        private readonly List<StationVisit> candidateFor;

        public PlatformIndicatorPlaceable(Platform platform, List<StationVisit> candidateFor) :
            base("Assets/Prefabs/Placeables/Platform Indicator.prefab")
        {
            this.platform = platform;
            this.candidateFor = candidateFor;
        }
    }
}
