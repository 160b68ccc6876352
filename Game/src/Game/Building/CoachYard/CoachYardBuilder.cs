/*
 * Places a coach yard entry either on empty ground or on the end of one track, and ties it to the
 * nearest station the search finds. EvaluatePointTopology rejects points holding an auto block,
 * searches for a station and draws a connector toward it. It then refuses a missing station, a
 * border station or one that already has a coach yard, and keeps the station found for the build.
 * BuildInEmptySpace reuses a grabbed yard or creates one, links yard and station both ways and
 * raises the built event. BuildOnTrackEnd removes the track end first and connects the track to
 * the new entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using Game.Context;
using Game.Railroad;
using static Game.Score.Wallet;
using Game.Topology;
using UnityEngine;
using Utils;

namespace Game.Building.CoachYard
{
    using Track = Game.Railroad.Track;

    public class CoachYardBuilder : PointBuilder<global::Game.Railroad.CoachYardEntry, BoardCoachYardEntry, global::Game.Building.CoachYard.CoachYardItem>
    {
        protected override int MinTracks => 0;
        protected override int MaxTracks => 1;
        protected override int MinTrackEnds => 0;
        protected override int MaxTrackEnds => 1;

        /// <summary>
        /// Accepts no tracks, or a track with an end point at this grid point; == true turns a null
        /// result into false.
        /// </summary>
        protected override Predicate<IList<Track>> NecessaryTrackLayoutCondition => tracks =>
        {
            return tracks.Count == 0 || tracks.SingleOrDefault()?.EndPoints
                .Any(point => point.GridPoint == GridPoint) == true;
        };

        protected override Predicate<Node> AlternativeSufficientCondition => null;

        private GridCell gridCell;

        private Station station;
        private readonly NearestStationsSearch nearestStationsSearch = new NearestStationsSearch(7);

        public CachedLocalizedString LsTooFarFromStation;
        public CachedLocalizedString LsNotValidForBorderStation;
        public CachedLocalizedString LsStationAlreadyHasBuilding;

        protected override void EvaluatePointTopology(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = false;
            gridCell = Deps.GameGrid.GetGridCell(GridPoint);

            // An auto block at the point blocks placement before any station lookup.
            if (GetBoardNode<BoardAutoBlock>() != null)
            {
                buildingMessage = LsPointImpossible;
                return;
            }

            // Stored for BuildInEmptySpace, which reads station without checking for null, so a
            // build relies on this evaluation having succeeded.
            station = nearestStationsSearch.SearchFrom(gridCell.GetPoint());
            var modelObject = GetOwnBoardObject();
            
            // The connector is updated before validation, so it points at the found station even
            // when placement is then refused; with no station grid point its end is null.
            modelObject.UpdateConnector(
                Board.GameBoard.ScalePoint(GridPoint, 1f / 2),
                station?.GridPoint != null
                    ? Board.GameBoard.ScalePoint(station.GridPoint.Value, 1f / 2)
                    : (Vector3?) null);

            if (station == null)
            {
                buildingMessage = LsTooFarFromStation;
                return;
            }

            if (station.BorderStation)
            {
                buildingMessage = LsNotValidForBorderStation;
                return;
            }

            if (station.CoachYard != null)
            {
                buildingMessage = LsStationAlreadyHasBuilding;
                return;
            }
            
            // On success the message shown is the station's name.
            buildingMessage = station.LocalizedName;
            canBuild = true;
        }

        public override void Deselect()
        {
            base.Deselect();
            // Clears the connector so no line to a station stays visible after deselection.
            GetOwnBoardObject().UpdateConnector(Vector3.zero, null);
        }

        protected override void EvaluateAllocationState(out bool canBuild, out CachedLocalizedString buildingMessage)
        {
            canBuild = true;
            buildingMessage = null;
        }

        protected override global::Game.Railroad.Node GetExpandedNode()
        {
            return GetBoardNode<BoardTrack>()?.Track.EndPointAt(GridPoint);
        }

        public override int? AmountToPay => null;

        /// <summary>
        /// Costs no money but takes one coach yard item from the inventory.
        /// </summary>
        public override Tuple<IBuildingItem, int> ItemsToBuy => new Tuple<IBuildingItem, int>(GetBuildingItem(), 1);
        public override Tuple<IBuildingItem, int> ItemsToRefund => null;

        protected override global::Game.Railroad.CoachYardEntry BuildInEmptySpace()
        {
            Debug.LogFormat("Placing coach yard: {0}; station: {1}", gridCell.GetPoint(), station.Name);
            var coachYardEntry = PlaceGrabbed() ?? GameBoard.CreateCoachYard(gridCell.GetPoint());
            coachYardEntry.CoachYard.Station = station;
            // The station side of this link is what the bulldozer clears and what the builder
            // checks, so the two must stay in step.
            station.CoachYard = coachYardEntry.CoachYard;
            Deps.ConstructionController.SetBuiltFromInventory(coachYardEntry.CoachYard);
            Ctx.Deps.EventManager.TriggerCoachYardBuilt(coachYardEntry.CoachYard);
            return coachYardEntry;
        }

        protected override global::Game.Railroad.CoachYardEntry BuildOnTrackEnd(TrackEnd trackEnd)
        {
            var track = trackEnd.Track;
            // The track end is removed from the model and the board before the entry exists; the
            // track is then connected to the new entry instead.
            global::Game.Railroad.Node.RemoveTrackEnd(track, GridPoint);
            GameGrid.GameBoard.RemoveTrackEnd(trackEnd);
            var depot = BuildInEmptySpace();
            global::Game.Railroad.Node.Connect(depot, track);
            return depot;
        }

        protected override global::Game.Railroad.CoachYardEntry PlaceGrabbed()
        {
            // Returns null when nothing is grabbed, which makes BuildInEmptySpace create a new
            // yard.
            var coachYardEntry = base.PlaceGrabbed();
            if (coachYardEntry == null)
            {
                return null;
            }

            var coachYard = coachYardEntry.CoachYard;
            coachYard.MoveTo(GridPoint);
            var placeable = Ctx.Deps.NodeRepository.GetPlaceable(coachYard);
            Ctx.Deps.PlaceableController.PlaceCoroutine(placeable);
            // A moved yard gets a new track end at its own TrackEndGridPoint, connected to it.
            GameBoard.CreateAndConnectTrackEnd(coachYard.TrackEndGridPoint, coachYard);
            return coachYardEntry;
        }
    }
}
