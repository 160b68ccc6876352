/*
 * Represents one step of a path over grid cells: each instance holds a cell, the step it was
 * reached from and running distances, so following VisitedFrom back to null rebuilds the path.
 * Equality and hashing look only at the cell, so hash sets or dictionaries treat two visits of one
 * cell as the same entry whatever their distances. Two static sets group cell content types.
 */
using System.Collections.Generic;
using Game.Board.Build;

namespace Game.Board {
    public class VisitedCell {
        public readonly GridCell GridCell;
        public readonly VisitedCell VisitedFrom;
        public readonly float Distance;
        public readonly float PrebuiltDistance;
        /// <summary>
        /// Scales by 1000 and truncates toward zero, so a Distance of 1.2345 gives 1234.
        /// </summary>
        public int IntDistance => (int) (Distance * 1000);

        public static readonly HashSet<GridCell.ContentType> SemaphoreContentTypes = new HashSet<GridCell.ContentType> {
            GridCell.ContentType.AutoSemaphoreEast,
            GridCell.ContentType.AutoSemaphoreWest,
            GridCell.ContentType.ManualSemaphoreEast,
            GridCell.ContentType.ManualSemaphoreWest,
            GridCell.ContentType.ShuntingSemaphoreEast,
            GridCell.ContentType.ShuntingSemaphoreWest
        };

        public static readonly HashSet<GridCell.ContentType> BoundaryContentTypes = new HashSet<GridCell.ContentType> {
            GridCell.ContentType.Wall,
            GridCell.ContentType.FakeWall,
            GridCell.ContentType.AutoBlock,
            GridCell.ContentType.AutoBlockRoutingSensor,
            GridCell.ContentType.AutoBlockArrivalSensor,
            GridCell.ContentType.AutoBlockBothSensors,
            GridCell.ContentType.Sink,
            GridCell.ContentType.Platform,
            GridCell.ContentType.DepartureSensor,
            GridCell.ContentType.Sign
        };

        public VisitedCell(GridCell gridCell, VisitedCell visitedFrom, float distance, float prebuiltDistance) {
            GridCell = gridCell;
            Distance = distance;
            PrebuiltDistance = prebuiltDistance;
            VisitedFrom = visitedFrom;
        }

        private bool Equals(VisitedCell other) {
            // The static object.Equals tolerates null cells on either side and otherwise defers to
            // GridCell's own Equals.
            return Equals(GridCell, other.GridCell);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Exact type comparison means a subclass instance never equals a VisitedCell.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((VisitedCell) obj);
        }

        public override int GetHashCode() {
            // Hashes only the cell so it agrees with Equals.
            return GridCell.GetHashCode();
        }

        public override string ToString() {
            return $"{GridCell.Column},{GridCell.Row}[{Distance}]";
        }

        public bool VisitingPathContains(GridCell movedTo) {
            // Walks from this step back to the start, comparing with GridCell's == operator rather
            // than Equals; the cost grows with path length.
            for (VisitedCell runner = this; runner != null; runner = runner.VisitedFrom) {
                if (runner.GridCell == movedTo) {
                    return true;
                }
            }

            return false;
        }
    }
}
