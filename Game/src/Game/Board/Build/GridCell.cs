/*
 * Represents one square of the board grid by its column and row, with the world position derived
 * from them in InitCell. Two layers of data sit side by side. Legacy fields (a track bitmask and a
 * content type) serve old map and save loading and the Is... predicates. Live queries ask the game
 * board or 2D physics for the tracks, walls, semaphores and other nodes at the cell's point.
 * Neighbours are reached through Move and the game grid, which ties those queries to GridDirection
 * offsets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Game.Context;
using UnityEngine;

namespace Game.Board.Build
{
    [SelectionBase]
    public class GridCell : IFocusable
    {
        public GridCell()
        {
            Tracks = 0;
        }

        [Obsolete("Old data structure - use only for old map / save loading")]
        public byte Tracks;

        [Obsolete("Old data structure - use only for old map / save loading")]
        private ContentType content;

        [Obsolete("Old data structure - use only for old map / save loading")]
        public ContentType Content
        {
            get
            {
                return content;
            }
            set
            {
                // Setting Null also clears Symbol and ContentId, so an emptied cell keeps no stale
                // symbol or id; any other value leaves both untouched.
                content = value;
                if (value == ContentType.Null)
                {
                    Symbol = '\0';
                    ContentId = null;
                }
            }
        }

        [Obsolete("Old data structure - use only for old map / save loading")]
        public char Symbol;

        [Obsolete("Old data structure - use only for old map / save loading")]
        public int? ContentId { get; set; }

        public int Column;
        public int Row;
        public Vector3 WorldPosition;

        private string name;

        private static readonly StringBuilder reusedStringBuilder = new StringBuilder();

        /// <summary>
        /// Must run before the cell is used, because WorldPosition is computed here only once;
        /// changing Column or Row later without calling this again leaves WorldPosition pointing at
        /// the old spot.
        /// </summary>
        public void InitCell(int column, int row)
        {
            Column = column;
            Row = row;
            // Writes the backing field directly, so the reset does not go through the property
            // setter; Symbol and ContentId are cleared explicitly on the next lines instead.
            content = ContentType.Null;
            Symbol = '\0';
            ContentId = null;
            // The readable name is only built in debug builds, so in other builds name stays null.
            if (Debug.isDebugBuild)
            {
                // One static builder serves every cell to avoid a new builder per cell; Clear
                // drops the previous cell's text, giving for example "Cell 3,5".
                name = reusedStringBuilder.Clear().Append("Cell ").Append(column).Append(",").Append(row).ToString();
            }
            WorldPosition = GameBoard.ScalePoint(GetPoint(), 0f);
        }
        
        public Bounds GetBounds()
        {
            // A 96 by 96 box centred on the cell's world position with zero depth, so it only
            // bounds the cell in the board plane.
            return new Bounds(WorldPosition, new Vector3(96, 96, 0));
        }

        /// <summary>
        /// Please dont use this for runtime loading
        /// Just for loading old saves
        /// </summary>
        [Serializable]
        [Obsolete("Just for loading old saves")]
        public class SavedGridCell
        {

        }

        public enum ContentType
        {
            Wall,
            AutoSemaphoreEast,
            AutoSemaphoreWest,
            ShuntingSemaphoreEast,
            ShuntingSemaphoreWest,
            ManualSemaphoreEast,
            ManualSemaphoreWest,
            Platform,
            AutoBlock,
            TunnelPortal,
            Sink,
            Sign,
            Null,
            RoutingSensor,
            ArrivalSensor,
            BothTrackSensors,
            DepartureSensor,
            AutoBlockRoutingSensor,
            AutoBlockArrivalSensor,
            AutoBlockBothSensors,
            CoachYard,
            FakeWall
        }
        [Obsolete("Uses old data structure - use only for old map / save loading")]
        public void AddTrack(GridDirection dir)
        {
            Tracks |= TrackDefinition.DirectionMasks[dir];
        }

        [Obsolete("Uses old data structure - use only for old map / save loading. Use HasTrackSegment elsewhere")]
        public bool HasTrack(GridDirection dir)
        {
            return (Tracks & TrackDefinition.DirectionMasks[dir]) > 0;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading. Use TrackSegmentsCount elsewhere")]
        private int TracksCount()
        {
            // Counts set bits in the low 8 bits by shifting right once per step; for example
            // Tracks 0b00010001 gives 2.
            int count = 0;
            int tracks = Tracks;
            for (int i = 0; i < 8; i++)
            {
                if ((tracks & 1) > 0)
                {
                    count++;
                }
                tracks = tracks >> 1;
            }
            return count;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsTrackAccessory()
        {
            // Read into a local once so the three comparisons use a single property read.
            var content = Content;
            return content == ContentType.RoutingSensor || content == ContentType.ArrivalSensor || content == ContentType.BothTrackSensors;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsTrackEnd()
        {
            // A track end has exactly one legacy track bit and no content on the cell.
            return TracksCount() == 1 && Content == ContentType.Null;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsSwitch()
        {
            // Three or more track bits means the cell branches.
            return TracksCount() > 2;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsTunnelPortal()
        {
            return Content == ContentType.TunnelPortal;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsCoachYard()
        {
            // Reads the backing field instead of the Content property; both hold the same value
            // because the getter just returns it.
            return content == ContentType.CoachYard;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsSemaphore()
        {
            return Content == ContentType.AutoSemaphoreEast || Content == ContentType.AutoSemaphoreWest ||
                    Content == ContentType.ShuntingSemaphoreEast || Content == ContentType.ShuntingSemaphoreWest ||
                    Content == ContentType.ManualSemaphoreEast || Content == ContentType.ManualSemaphoreWest;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsSink()
        {
            return Content == ContentType.Sink;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsVisibleWall()
        {
            return Content == ContentType.Wall;
        }

        /// <summary>
        /// Intentionally includes <see cref="ContentType"/>.Sign (which is not a true wall)
        /// </summary>
        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool ActsAsWall()
        {
            // Treats Sign and FakeWall as walls as well, unlike IsVisibleWall, which matches only
            // Wall.
            return Content == ContentType.Wall || Content == ContentType.Sign || Content == ContentType.FakeWall;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsEmptySpace()
        {
            // Empty means no content and no track bits at all.
            return Content == ContentType.Null && Tracks == 0;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsPlatform()
        {
            // DepartureSensor cells also count as platforms here.
            return Content == ContentType.Platform || Content == ContentType.DepartureSensor;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        private bool IsAutoBlock()
        {
            ContentType content = Content;
            bool result;
            // Trace: AutoBlock, AutoBlockRoutingSensor and AutoBlockArrivalSensor set result to
            // false; in the default branch AutoBlockBothSensors sets false and every other value
            // sets true. The inverted return therefore yields true for exactly those four
            // auto-block values.
            switch (content)
            {
                default:
                    result = content != ContentType.AutoBlockBothSensors;
                    break;
                case ContentType.AutoBlock:
                case ContentType.AutoBlockRoutingSensor:
                case ContentType.AutoBlockArrivalSensor:
                    result = false;
                    break;
            }
            return !result;
        }

        [Obsolete("Uses old data structure - use only for old map / save loading.")]
        public bool IsPartOfAutoBlock()
        {
            // Mixes the legacy content with a live board lookup; the null-conditional plus "==
            // true" makes a missing semaphore count as false instead of throwing.
            return IsAutoBlock() || GetBoardSemaphore()?.Semaphore.PartOfAutoBlock() == true;
        }

        public int TrackSegmentsCount()
        {
            // Each track found at this point adds 1 when this cell is one of its end points and 2
            // when the track passes through (in and out). For example, one track ending here plus
            // one passing through gives 3.
            return Ctx.Deps.GameBoard.GetObjects<BoardTrack>(GetPoint()).Sum(
                boardTrack => boardTrack.Track.EndPointGridPoints.Contains(GetPoint()) ? 1 : 2);
        }

        public bool HasTrackSegment(GridDirection direction)
        {
            return GetTrackSegment(direction) != null;
        }

        public bool HasAutoBlockSegment(GridDirection direction)
        {
            return GetAutoBlockSegment(direction) != null;
        }

        public bool HasWallSegment(GridDirection direction)
        {
            // A wall segment exists when the same BoardWall object appears at this point, at the
            // midpoint half a step towards the neighbour, and at the neighbour's point. Intersect
            // keeps only objects present in all three lookups; for Ne the midpoint is (Column +
            // 0.5, Row + 0.5).
            return Ctx.Deps.GameBoard.GetObjects<BoardWall>(GetPoint())
                    .Intersect(Ctx.Deps.GameBoard.GetObjects<BoardWall>(GetPoint() + new Vector2(direction.Column*0.5f, direction.Row * 0.5f)))
                    .Intersect(Ctx.Deps.GameBoard.GetObjects<BoardWall>(Move(direction).GetPoint()))
                    .Any();
        }

        public List<GridDirection> TrackSegmentDirections()
        {
            // Results follow the order of AllDirections, clockwise from north.
            return GridDirection.AllDirections.Where(HasTrackSegment).ToList();
        }

        public BoardTrack GetTrackSegment(GridDirection direction)
        {
            return GetSegment<BoardTrack>(direction);
        }

        public BoardAutoBlock GetAutoBlockSegment(GridDirection direction)
        {
            return GetSegment<BoardAutoBlock>(direction);
        }
        /// <summary>
        /// Shared non-allocating hit buffer for every cell; OverlapCircleNonAlloc fills at most 50
        /// entries, so any further overlaps are not seen.
        /// </summary>
        private static Collider2D[] hitColliders = new Collider2D[50];

        private T GetSegment<T>(GridDirection direction) where T : BoardNode
        {
            // The probe centre is a quarter step from the cell's point towards the direction.
            // Normalizing keeps diagonals at the same 0.25 distance as straight steps, and the
            // point is scaled into world space before the overlap test with radius 1.5.
            var numColliders = Physics2D.OverlapCircleNonAlloc(GameBoard.ScalePoint2D(GetPoint() + new Vector2(direction.Column, direction.Row).normalized  * 0.25f), 1.5f, hitColliders);
            for (var i = 0; i < numColliders; i++)
            {
                // Looks up the component on the collider's parents, so a hit on any child collider
                // of the node counts.
                var boardTrack = hitColliders[i].GetComponentInParent<T>();
                // Trigger colliders are skipped; only solid colliders of a T node are considered.
                if (Utils.ObjectUtils.NotNull(boardTrack) && !hitColliders[i].isTrigger)
                {
                    var state = boardTrack.State;
                    // Ghost and Hidden nodes are ignored so previews or hidden nodes do not count
                    // as segments. The first matching hit in the order Physics2D returned it wins.
                    if (state != VisualState.Ghost && state != VisualState.Hidden)
                    {
                        return boardTrack;
                    }
                }
            }

            return null;
        }
        
        public GridCell Move(GridDirection dir)
        {
            // The neighbour is looked up by adding the direction's offsets to column and row; what
            // comes back off the grid's edge depends on GetGridCell.
            return Ctx.Deps.GameGrid.GetGridCell(Column + dir.Column, Row + dir.Row);
        }

        public BoardTrack GetBoardTrack()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardTrack>(GetPoint());  
        }

        public IEnumerable<BoardTrack> GetBoardTracks()
        {
            return Ctx.Deps.GameBoard.GetObjects<BoardTrack>(GetPoint());
        }

        public BoardSemaphore GetBoardSemaphore()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(GetPoint());
        }

        public BoardTunnelPortal GetBoardTunnelPortal()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardTunnelPortal>(GetPoint());
        }

        public BoardCoachYardEntry GetBoardCoachYardEntry()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardCoachYardEntry>(GetPoint());
        }

        public IEnumerable<BoardTrackAccessory> GetBoardTrackAccessories()
        {
            return Ctx.Deps.GameBoard.GetObjects<BoardTrackAccessory>(GetPoint());
        }

        public BoardSwitch GetBoardSwitch()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardSwitch>(GetPoint());
        }

        public BoardAutoBlock GetBoardAutoBlock()
        {
            return Ctx.Deps.GameBoard.GetObject<BoardAutoBlock>(GetPoint());
        }

        public BoardWall GetNeighbourWall()
        {
            // Directions are tried clockwise from north, and the first matching wall is returned.
            foreach (var dir in GridDirection.AllDirections)
            {
                var neighbour = Move(dir);
                var wall = Ctx.Deps.GameBoard.GetObject<BoardWall>(neighbour.GetPoint());
                // The wall must treat the neighbour point as one of its border points, and no
                // track may run between the two cells' world positions.
                if (wall != null && wall.IsBorderPoint(neighbour.GetPoint()) &&
                    !GameBoard.CheckIfThereIsTrackBetweenTwoPoints(WorldPosition, neighbour.WorldPosition))
                {
                    return wall;
                }
            }

            return null;
        }

        /// <summary>
        /// The only <see cref="Vector2"/> usage is for performance reasons
        /// </summary>
        public Vector2 GetPoint()
        {
            // Column maps to x and Row to y, matching GridDirection.AsVector.
            return new Vector2(Column, Row);
        }

        private bool Equals(GridCell other)
        {
            return base.Equals(other) && Column == other.Column && Row == other.Row;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((GridCell)obj);
        }

		public override int GetHashCode()
		{
			// Mixes the base hash with both coordinates using the multiplier 397 at each step.
			return (((base.GetHashCode() * 397) ^ Column) * 397) ^ Row;
		}

        public override string ToString()
        {
            return $"GridCell[{Column}, {Row}]";
        }
    }
}
