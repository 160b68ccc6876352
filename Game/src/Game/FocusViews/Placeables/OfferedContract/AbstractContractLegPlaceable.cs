/*
 * Draws one leg of a contract on the board, one path section per pair of consecutive schedule
 * visits, and collects each piece it creates in NestedPlaceables. For each section it first tries
 * a route search over the tracks at the contract's maximum speed. If that finds nothing, it falls
 * back to a connector search between the two visits' platforms and draws the result dotted. The
 * placeable group given at construction receives every path, speed label, optional yield and the
 * repeated highlight decoration. SearchPath(group) can later move all of that into another group
 * and rebuild it from scratch.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Topology;
using UnityEngine;

namespace Game.FocusViews.Placeables.OfferedContract
{
    /// <summary>
    /// Also exposes itself as an auto-positioned placeable with a zero placing position, so the
    /// pieces it adds to the group carry the real positions.
    /// </summary>
    public class AbstractContractLegPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        /// <summary>
        /// Group that receives every piece this leg creates; it is replaced by SearchPath(group)
        /// and cleared in CleanReferences.
        /// </summary>
        private PlaceableGroup? placeableGroup;
        private const int SortOrder = 270;
        /// <summary>
        /// Only the first build is animated; SearchPath sets this to false when it finishes, so
        /// rebuilds appear at once.
        /// </summary>
        private bool animate;
        private List<Vector2>? path;
        private RepeatedPathDecorationPlaceable? repeatedPathDecorationPlaceable;
        public ContractLeg ContractLeg { get; }
        /// <summary>
        /// When true, the leg is drawn at full colour with speed labels and the highlight
        /// decoration; otherwise it is dimmed and drawn under other legs.
        /// </summary>
        private readonly bool showAsCurrentDisplayedLeg;
        public Vector3 PlacingPosition => Vector3.zero;
        /// <summary>
        /// Everything created by SearchPath and AddPath is tracked here so ClearPlaceables can
        /// remove and destroy it before a rebuild.
        /// </summary>
        public List<IPlaceable> NestedPlaceables { get; } = new List<IPlaceable>();
        
        /// <summary>
        /// The path search runs inside the constructor, so the group must already be usable when
        /// this leg is created.
        /// </summary>
        protected AbstractContractLegPlaceable(ContractLeg contractLeg, bool showAsCurrentDisplayedLeg, PlaceableGroup placeableGroup, bool animate) : base("Assets/Prefabs/Placeables/Focus Views/Offered Contract/Contract Leg.prefab")
        {
            ContractLeg = contractLeg;
            this.showAsCurrentDisplayedLeg = showAsCurrentDisplayedLeg;
            this.placeableGroup = placeableGroup;
            this.animate = animate;
            SearchPath();
        }

        /// <summary>
        /// Rebuilds the leg into a new group: clears the old pieces, searches again, then asks the
        /// focus view controller to place the group. Removal in ClearPlaceables targets the newly
        /// assigned group because it is set first.
        /// </summary>
        public void SearchPath(PlaceableGroup group)
        {
            placeableGroup = group;
            ClearPlaceables();
            SearchPath();
            Ctx.Deps.FocusViewController.PlaceGroup(placeableGroup);
        }
        
        /// <summary>
        /// Walks the schedule in pairs, draws each section and, for the displayed leg, adds speed
        /// labels plus one decoration spanning all found points.
        /// </summary>
        private void SearchPath()
        {
            var pathPoints = new List<Vector2>();
            var nonStopSections = new List<int>();
            float nonStopDistance = 0;
            // Groups runs of sections that pass non-stop stations. Example: schedule A, B
            // (non-stop), C gives section 0 (A to B), which stays open because B is non-stop.
            // Section 1 (B to C) closes the run because C stops or is last, so one label for
            // sections [0, 1] is placed at C with their summed distance.
            void HandleCumulativeAverageSpeed(int pathOrdinal, float sectionLength)
            {
                var to = ContractLeg.Schedule[pathOrdinal + 1];
                if (ContractLeg.Contract.StopsAtEveryStation) return;
                nonStopSections.Add(pathOrdinal);
                nonStopDistance += sectionLength;
                // A run ends at a stopping station or at the final section (index Count - 2),
                // whichever comes first.
                if (!to.NonStop || pathOrdinal == ContractLeg.Schedule.Count - 2)
                {
                    // Single-section runs are skipped here because AddPath already labels every
                    // section on its own.
                    if (nonStopSections.Count > 1)
                    {
                        var pos = GameBoard.ScalePoint(to.Station.GridPoint!.Value, 0);
                        var averageSpeedPlaceable = new AverageSpeedPlaceable(
                            ContractLeg,
                            nonStopDistance,
                            nonStopSections.ToList(),
                            pos,
                            pathOrdinal + 1
                            );
                        // Offset 12.5 * 12 = 150 units up from the station so the combined label
                        // does not cover the station.
                        placeableGroup.Add(averageSpeedPlaceable, pos + Vector3.up * 12.5f * 12);
                        NestedPlaceables.Add(averageSpeedPlaceable);
                    }

                    nonStopSections.Clear();
                    nonStopDistance = 0;
                }
            }
            
            // Count - 1 sections for Count visits; a schedule with fewer than two visits draws
            // nothing.
            for (int i = 0; i < ContractLeg.Schedule.Count - 1; i++)
            {
                var searchResult = new RouteOnTracksSearch(new List<StationVisit>
                {
                    ContractLeg.Schedule[i],
                    ContractLeg.Schedule[i + 1],
                }).Search(ContractLeg.Contract.MaxSpeed);
                List<Vector2>? searchingPath;
                float distance;
                // Track route segments are joined into one point list, and their lengths are
                // summed for the section distance.
                if (searchResult != null)
                {
                    searchingPath = searchResult
                        .Select(segment => segment.Path)
                        .Aggregate(BendingLine.JoinGridPoints);
                    distance = searchResult.Sum(s => s.Length);
                }
                else
                {
                    // Fallback when no route on tracks exists: connect the two chosen platforms
                    // directly, and use the connector's own length.
                    var connectorSearch = new ContractConnectorSearch(
                        SelectedPlatform(ContractLeg.Schedule[i]),
                        SelectedPlatform(ContractLeg.Schedule[i + 1])
                    );

                    searchingPath = connectorSearch.Search();
                    distance = connectorSearch.Length;
                }
                
                // Sections with no path are skipped entirely: no drawing, no points for the
                // decoration, and they do not join a non-stop run.
                if (searchingPath == null || searchingPath.Count == 0) continue;
                
                AddPath(ContractLeg, searchingPath, i, ContractLeg.Schedule[i + 1].Station, distance, searchResult == null);
                pathPoints.AddRange(searchingPath);

                // Three yield entries per section space out the animated drawing; ClearPlaceables
                // removes these yields again.
                if (animate)
                {
                    placeableGroup.AddYield();
                    placeableGroup.AddYield();
                    placeableGroup.AddYield();
                }

                if (showAsCurrentDisplayedLeg) HandleCumulativeAverageSpeed(i, distance);
            }

            // The decoration follows the concatenated points of all drawn sections and is kept
            // separately so ClearPlaceables can remove it by reference.
            if (showAsCurrentDisplayedLeg && pathPoints.Count > 0)
            {
                repeatedPathDecorationPlaceable = new RepeatedPathDecorationPlaceable(pathPoints, Ctx.Deps.Colors.HighlightedColor, 2);
                NestedPlaceables.Add(repeatedPathDecorationPlaceable);
                placeableGroup.Add(repeatedPathDecorationPlaceable);
            }

            animate = false;
        }

        /// <summary>
        /// Prefers the visit's explicit platform, then the station's first active track, then its
        /// first track of any kind.
        /// </summary>
        private IPlatformConnection SelectedPlatform(StationVisit stationVisit)
        {
            return stationVisit.Platform
                   ?? stationVisit.Station.Tracks.Values.FirstOrDefault(track => track.Active)
                   ?? stationVisit.Station.Tracks.Values.FirstOrDefault();
        }

        /// <summary>
        /// Adds one section's path and, for the displayed leg, its own average-speed label;
        /// fallback selects the dotted style.
        /// </summary>
        private void AddPath(ContractLeg contractLeg, List<Vector2> path, int pathOrdinal, Station station,
            float preciseDistance, bool fallback)
        {
            var pathColor = Colors.GetStationColor(station);
            
            // Legs not currently displayed are dimmed to 65% of the station colour.
            if (!showAsCurrentDisplayedLeg)
            {
                pathColor *= 0.65f;
            }

            // Non-displayed legs sink below the displayed one: e.g. leg index 2, section 1 gives
            // 270 + 1 - 2 - 5 = 264, while the displayed leg's section 1 gets 271.
            var negativeSortOrder = -contractLeg.Contract.Legs.IndexOf(contractLeg) - 5;
            var sortOrder = showAsCurrentDisplayedLeg ? SortOrder + pathOrdinal : SortOrder + pathOrdinal + negativeSortOrder;
            
            PointsPathPlaceable pathPlaceable = fallback
                ? new DottedPathPlaceable(path, pathColor, sortOrder, 18, animate)
                : new PointsPathPlaceable(path, pathColor, sortOrder, 18, animate);
            
            placeableGroup.Add(pathPlaceable);
            NestedPlaceables.Add(pathPlaceable);

            if (path.Count == 0) return;
            
            var bendingLine = new BendingLine
            {
                BendingGridPoints = path
            };

            // The label anchors 60% of the way along the section's length, starting from its first
            // point.
            var middlePosition = bendingLine.GetWorldPositionEnRoute(path.First(), bendingLine.Length * 0.6f);
            if (showAsCurrentDisplayedLeg)
            {
                var averageSpeedPlaceable = new AverageSpeedPlaceable(contractLeg, preciseDistance,
                    new List<int> {pathOrdinal}, middlePosition, pathOrdinal + 1);
                placeableGroup.Add(averageSpeedPlaceable, middlePosition);
                NestedPlaceables.Add(averageSpeedPlaceable);
            }
        }
        
        /// <summary>
        /// Drops the group and decoration references after the base cleanup so this leg no longer
        /// holds them.
        /// </summary>
        protected override void CleanReferences()
        {
            base.CleanReferences();
            repeatedPathDecorationPlaceable = null;
            placeableGroup = null;
        }

        /// <summary>
        /// Removes and destroys every nested piece, including the decoration, and strips the
        /// animation yields, leaving the group ready for a fresh search.
        /// </summary>
        private void ClearPlaceables()
        {
            if (repeatedPathDecorationPlaceable != null)
            {
                NestedPlaceables.Remove(repeatedPathDecorationPlaceable);
                placeableGroup.Remove(repeatedPathDecorationPlaceable);
                repeatedPathDecorationPlaceable.Destroy();
                repeatedPathDecorationPlaceable = null;
            }
        
            foreach (var nested in NestedPlaceables)
            {
                placeableGroup.Remove(nested);
                nested.Destroy();
            }
            placeableGroup.RemoveAll<YieldInstruction>();
            NestedPlaceables.Clear();
        }
    }
}
