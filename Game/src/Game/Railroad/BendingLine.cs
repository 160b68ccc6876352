/*
 * Models a track route as an ordered polyline of grid-space bend points and answers geometric
 * questions about it: lengths, where a point sits, headings, points a given distance along,
 * nearest points, splits and sub-lines. Assigning BendingGridPoints recomputes the cached Length
 * and GridLength, so the list must be replaced rather than edited in place for those to stay
 * right. Most queries find a point by walking consecutive bends and checking whether it lies along
 * a segment with an exactly matching direction, so they expect points already on the line. Static
 * helpers join several connections' point lists end to end into one corner-only path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Board.Build;
using UnityEngine;
using Utils;

namespace Game.Railroad
{

    public class BendingLine
    {
        private List<Vector2> bendingGridPoints;

        public List<Vector2> BendingGridPoints
        {
            get => bendingGridPoints;
            set
            {
                bendingGridPoints = value;
                // Length is measured on points scaled to world space by GameBoard.ScalePoint; a
                // line with fewer than two points has length 0.
                Length = BendingGridPoints.Count > 1
                    ? BendingGridPoints
                        .Select(gridPoint => GameBoard.ScalePoint(gridPoint))
                        .Length()
                    : 0f;

                if (BendingGridPoints.Count > 1)
                {
                    // GridLength adds up the GridLength of each segment's difference vector,
                    // giving a grid-unit measure that GetGridPointEnRoute walks with.
                    GridLength = BendingGridPoints.Zip(BendingGridPoints.Skip(1), (v1, v2) => v1 - v2).Sum(v => v.GridLength());
                }
                else
                {
                    GridLength = 0;
                }
            }
        }

        /// <summary>
        /// First and Last throw on an empty list, so every caller of this needs at least one bend
        /// point.
        /// </summary>
        public Vector2[] EndPointGridPoints => new[] { BendingGridPoints.First(), BendingGridPoints.Last() };

        public List<Vector2> AllGridPoints
        {
            get
            {
                // Each segment yields its start plus the intermediate grid steps, with its end
                // left out so shared bends are not repeated; the final bend is added once at the
                // end.
                return BendingGridPoints.Zip(BendingGridPoints.Skip(1), (start, end) => Tuple.Create(start, end))
                    .SelectMany(BetweenPoints)
                    .Concat(new[] { BendingGridPoints.Last() })
                    .ToList();
            }
        }

        public float Length { get; private set; }

        public int GridLength { get; private set; }

        /// <summary>
        /// Returns the heading, as an angle from Vector2.up, that points from gridPoint back along
        /// the line; needs at least two bend points.
        /// </summary>
        public float AzimuthAt(Vector2 gridPoint, bool startFromEnd = false)
        {
            int Idx(int idx)
            {
                if (startFromEnd) return BendingGridPoints.Count - 1 - idx;
                return idx;
            }

            // At an end the heading points inward, toward the neighbouring bend.
            if (BendingGridPoints.First() == gridPoint)
                return MathUtils.VectorToAngle(Vector2.up, BendingGridPoints[1] - gridPoint);
            if (BendingGridPoints.Last() == gridPoint)
                return MathUtils.VectorToAngle(Vector2.up, BendingGridPoints[BendingGridPoints.Count - 2] - gridPoint);

            // With startFromEnd the segments are visited from the last bend backwards, so the
            // returned heading points toward the other end.
            for (var i = 1; i < BendingGridPoints.Count; i++)
            {
                var endPoint1 = BendingGridPoints[Idx(i - 1)];
                var endPoint2 = BendingGridPoints[Idx(i)];
                var segUnitVector = gridPoint - endPoint1;
                var lenUnitVec = endPoint2 - endPoint1;
                // A point sitting on an interior bend matches the segment that ends there, because
                // its offset from that segment's start points the same way and its magnitude
                // equals the segment's.
                if (segUnitVector.normalized == lenUnitVec.normalized && segUnitVector.magnitude <= lenUnitVec.magnitude)
                {
                    return MathUtils.VectorToAngle(Vector2.up, -lenUnitVec);
                }
            }

            throw new AggregateException($"Point {gridPoint} not on target's node");
        }

        /// <summary>
        /// Outputs the part before the first split point and the part after the second, each ending
        /// or starting at its split point; whatever lies between the two is left out of both.
        /// Example: bends (0,0),(4,0),(4,4) split at (2,0) and (4,2) give [(0,0),(2,0)] and
        /// [(4,2),(4,4)].
        /// </summary>
        public void SplitBendingGridPoints(Vector2 splitPoint1, Vector2 splitPoint2, out List<Vector2> bendingGridPoints1,
            out List<Vector2> bendingGridPoints2)
        {
            // The split points may be given in either order; they are swapped so splitPoint1 lies
            // nearer the start.
            if (GetPositionOnLine(splitPoint1) > GetPositionOnLine(splitPoint2))
            {
                (splitPoint1, splitPoint2) = (splitPoint2, splitPoint1);
            }

            var idx1 = FindSegmentContaining(splitPoint1);
            if (idx1 == -1)
            {
                throw new ArgumentException($"Point [{splitPoint1}] is not on the bending points");
            }

            var idx2 = FindSegmentContaining(splitPoint2);
            if (idx2 == -1)
            {
                throw new ArgumentException($"Point [{splitPoint2}] is not on the bending points");
            }

            if (idx1 + 1 <= BendingGridPoints.Count)
            {
                bendingGridPoints1 = BendingGridPoints.GetRange(0, idx1 + 1);
                if (bendingGridPoints1.Last() != splitPoint1)
                {
                    bendingGridPoints1.Add(splitPoint1);
                }

                // Splitting at the very start leaves only one point, and that part becomes null.
                if (bendingGridPoints1.Count == 1) bendingGridPoints1 = null;
            }
            else
            {
                bendingGridPoints1 = null;
            }

            // Splitting at the last bend leaves nothing after it, so the second part is null.
            if (idx2 + 1 < BendingGridPoints.Count)
            {
                bendingGridPoints2 = BendingGridPoints.GetRange(idx2 + 1, BendingGridPoints.Count - idx2 - 1);
                if (bendingGridPoints2.First() != splitPoint2)
                {
                    bendingGridPoints2.Insert(0, splitPoint2);
                }
            }
            else
            {
                bendingGridPoints2 = null;
            }
        }

        /// <summary>
        /// Folds the connections' point lists left to right with JoinGridPoints, so each connection
        /// must share an end point with the path built so far.
        /// </summary>
        public static List<Vector2> JoinBendingConnections(IBendingConnection[] bendingConnections)
        {
            var path = new List<Vector2>();
            if (bendingConnections is not { Length: > 0 })
            {
                return path;
            }

            if (bendingConnections.Length == 1)
            {
                return bendingConnections[0].BendingGridPoints;
            }

            path.AddRange(bendingConnections[0].BendingGridPoints);
            for (var i = 1; i < bendingConnections.Length; i++)
            {
                path = JoinGridPoints(path, bendingConnections[i].BendingGridPoints);
            }

            return path;
        }


        /// <summary>
        /// Joins two polylines at an end point they share, turning either one around as needed,
        /// then drops repeated points and bends that lie straight between their neighbours.
        /// Example: [(0,0),(2,0)] and [(4,0),(2,0)] share (2,0); the second is reversed, the
        /// concatenation [(0,0),(2,0),(2,0),(4,0)] loses the duplicate, and the straight-through
        /// (2,0) is removed, giving [(0,0),(4,0)].
        /// </summary>
        public static List<Vector2> JoinGridPoints(IList<Vector2> bendingGridPoints1,
            IList<Vector2> bendingGridPoints2)
        {
            if (bendingGridPoints1.Count == 0) return bendingGridPoints2.ToList();
            if (bendingGridPoints2.Count == 0) return bendingGridPoints1.ToList();

            var intersection = new[] { bendingGridPoints1.First(), bendingGridPoints1.Last() }
                .Intersect(new[] { bendingGridPoints2.First(), bendingGridPoints2.Last() }).ToList();
            // Intersect removes duplicates, so there are at most two shared ends; when both ends
            // are shared, the joint is taken at the first line's end.
            var someCommon = intersection.Count switch
            {
                0 => null,
                1 => (Vector2?)intersection[0],
                2 => (Vector2?)bendingGridPoints1.Last(),
                _ => throw new ArgumentOutOfRangeException()
            };
            if (!someCommon.HasValue)
            {
                throw new InvalidOperationException("No joint points found.");
            }

            var end1Common = someCommon == bendingGridPoints1.Last();
            var end2Common = someCommon == bendingGridPoints2.First();

            var arrangedBendingGridPoints1 = new List<Vector2>(bendingGridPoints1);
            // The first line must end at the joint and the second must start there, so each one is
            // reversed when the joint is at its other end.
            if (!end1Common) arrangedBendingGridPoints1.Reverse();
            var arrangedBendingGridPoints2 = new List<Vector2>(bendingGridPoints2);
            if (!end2Common) arrangedBendingGridPoints2.Reverse();

            var allBendingGridPoints = new List<Vector2>();
            allBendingGridPoints.AddRange(arrangedBendingGridPoints1);
            allBendingGridPoints.AddRange(arrangedBendingGridPoints2);

            var onlyCorners = new List<Vector2>();
            // Negative infinity as the seed lets the first point through the duplicate filter.
            var lastGp = Vector2.negativeInfinity;
            foreach (var gp in allBendingGridPoints)
            {
                if (gp != lastGp)
                {
                    onlyCorners.Add(gp);
                }

                lastGp = gp;
            }

            var linkedList = new LinkedList<Vector2>(onlyCorners);
            for (var node = linkedList.First?.Next; node?.Next != null && node.Previous != null; node = node?.Next)
            {
                var prevValue = node.Previous;
                var nextValue = node.Next;
                var dir1 = (node.Value - prevValue.Value).normalized;
                var dir2 = (nextValue.Value - node.Value).normalized;
                // A bend is kept only where the direction changes; identical normalized directions
                // mean it sits on a straight run.
                if (dir1 != dir2)
                {
                    continue;
                }

                linkedList.Remove(node);
                // Stepping back to the previous node makes the loop continue with the node after
                // the removed one, now tested against its new neighbour.
                node = prevValue;
            }

            return linkedList.ToList();
        }

        /// <summary>
        /// Returns the distance from the first bend to gridPoint, or -1 when the point is not on
        /// the line. Interior distances use a fixed factor of 96 per grid unit, while the last bend
        /// returns the cached Length.
        /// </summary>
        public float GetPositionOnLine(Vector2 gridPoint)
        {
            if (BendingGridPoints.First() == gridPoint)
                return 0;
            if (BendingGridPoints.Last() == gridPoint)
                return Length;

            var accLen = 0f;
            for (var i = 1; i < BendingGridPoints.Count; i++)
            {
                var referencePoint = BendingGridPoints[i - 1];
                var segUnitVector = BendingGridPoints[i] - referencePoint;
                var pointUnitVector = gridPoint - referencePoint;
                //if it's on the same direction (angle == 0º)
                if (segUnitVector.normalized == pointUnitVector.normalized
                    && segUnitVector.magnitude >= pointUnitVector.magnitude)
                {
                    return accLen + pointUnitVector.magnitude * 96f;
                }

                accLen += segUnitVector.magnitude * 96f;
            }

            return -1;
        }

        /// <summary>
        /// Returns the index of the bend that starts the segment holding gridPoint: a point on
        /// interior bend k gives k, the first bend gives 0, the last gives Count - 1, and a point
        /// off the line gives -1.
        /// </summary>
        public int FindSegmentContaining(Vector2 gridPoint)
        {
            if (gridPoint == BendingGridPoints.First())
                return 0;
            if (gridPoint == BendingGridPoints.Last())
                return BendingGridPoints.Count - 1;

            var idx = -1;
            var prevFrom = BendingGridPoints.First();
            foreach (var to in BendingGridPoints.Skip(1))
            {
                idx += 1;

                if (gridPoint == prevFrom)
                {
                    return idx;
                }

                var segUnitVector = to - prevFrom;
                var pointUnitVector = gridPoint - prevFrom;
                //if it's on the same direction (angle == 0º)
                prevFrom = to;
                // Strictly less than the segment length, so a point on the segment's far bend is
                // matched on the next pass, as that segment's start.
                if (segUnitVector.normalized != pointUnitVector.normalized
                    || pointUnitVector.magnitude >= segUnitVector.magnitude) continue;
                return idx;
            }

            return -1;
        }

        /// <summary>
        /// Walks world-space segment lengths from whichever end startFrom is; any startFrom other
        /// than the last bend is treated as starting from the first. Throws when worldDistance is
        /// longer than the line.
        /// </summary>
        public Vector3 GetWorldPositionEnRoute(Vector2 startFrom, float worldDistance)
        {
            var workingPoints = BendingGridPoints;

            int Idx(int i)
            {
                if (startFrom == BendingGridPoints.Last()) return workingPoints.Count - 1 - i;
                return i;
            }

            for (var i = 1; i < workingPoints.Count; i++)
            {
                var from = workingPoints[Idx(i - 1)];
                var to = workingPoints[Idx(i)];
                var lenUnitVec = GameBoard.ScalePoint(to - from, 0);
                var magnitudeOfUnitV = lenUnitVec.magnitude;
                // Once the remaining distance fits within this segment, it interpolates between
                // the scaled segment ends.
                if (magnitudeOfUnitV >= worldDistance)
                {
                    return Vector2.MoveTowards(GameBoard.ScalePoint(from, 0), GameBoard.ScalePoint(to, 0), worldDistance);
                }

                worldDistance -= magnitudeOfUnitV;
            }

            throw new ArgumentException("Unexpected");
        }

        /// <summary>
        /// Grid-unit counterpart of GetWorldPositionEnRoute: it copies and reverses the bends when
        /// starting from the last one, then steps along segments by delta divided by its
        /// GridLength.
        /// </summary>
        public Vector2 GetGridPointEnRoute(Vector2 startingFrom, float gridDistance)
        {
            var workingPoints = new List<Vector2>(BendingGridPoints);
            if (startingFrom == BendingGridPoints.Last())
            {
                workingPoints.Reverse();
            }

            if (gridDistance == 0)
            {
                return workingPoints.First();
            }

            // The full GridLength returns the far end directly, because the strict comparison in
            // the loop below would otherwise run past the last segment and throw.
            if (gridDistance.Equals(GridLength))
            {
                return workingPoints.Last();
            }

            var from = workingPoints.First();
            foreach (var to in workingPoints.Skip(1))
            {
                var lenUnitVec = to - from;
                var magnitudeOfUnitV = lenUnitVec.GridLength();
                var unitVec = lenUnitVec / magnitudeOfUnitV;

                // A distance that lands exactly on a bend is resolved on the next segment, at zero
                // offset from its start.
                if (magnitudeOfUnitV > gridDistance)
                {
                    return from + gridDistance * unitVec;
                }

                gridDistance -= magnitudeOfUnitV;
                from = to;
            }

            throw new ArgumentException("Unexpected");
        }

        /// <summary>
        /// A point already on the line comes back unchanged.
        /// </summary>
        public Vector2 ClosestPoint(Vector2 gridPoint, bool alignToGrid)
        {
            if (FindSegmentContaining(gridPoint) != -1)
            {
                return gridPoint;
            }

            Vector2? closestPoint = null;
            var minimumDist = 0d;
            // Grid-aligned mode picks the nearest of AllGridPoints by straight-line distance; on
            // ties the earlier point is kept.
            if (alignToGrid)
            {
                foreach (var point in AllGridPoints)
                {
                    var magnitude = (gridPoint - point).magnitude;
                    if (closestPoint.HasValue && !(magnitude < minimumDist)) continue;
                    minimumDist = magnitude;
                    closestPoint = point;
                }

                return closestPoint.Value;
            }

            minimumDist = float.MaxValue;
            // Otherwise it projects onto each segment with t clamped to [0, 1] to get the nearest
            // point on that segment; with fewer than two bends no segment exists and reading Value
            // throws.
            for (var i = 0; i < BendingGridPoints.Count - 1; i++)
            {
                var bend = BendingGridPoints[i];
                var delta = BendingGridPoints[i + 1] - bend;
                var t = Vector2.Dot(gridPoint - bend, delta) / delta.sqrMagnitude;
                var q = bend + Mathf.Clamp01(t) * delta;
                var magnitude = (gridPoint - q).magnitude;
                if (!(magnitude < minimumDist)) continue;
                minimumDist = magnitude;
                closestPoint = q;
            }

            return closestPoint.Value;
        }


        private IEnumerable<Vector2> BetweenPoints(Tuple<Vector2, Vector2> tuple)
        {
            var delta = tuple.Item2 - tuple.Item1;
            var gridLength = delta.GridLength();
            // A segment whose grid length is 0 but whose ends differ contributes only its start;
            // coinciding ends contribute nothing, as the loop does not run.
            if (gridLength == 0 && tuple.Item1 != tuple.Item2)
            {
                return new List<Vector2> { tuple.Item1 };
            }

            var result = new List<Vector2>();
            var unitVector = delta / gridLength;
            var nextPoint = tuple.Item1;

            for (var i = 0; i < gridLength; i++)
            {
                result.Add(nextPoint);
                nextPoint += unitVector;
            }

            return result;
        }

        public Vector2 OppositeGridPoint(Vector2 gridPoint)
        {
            if (EndPointGridPoints[0] == gridPoint) return EndPointGridPoints[1];
            if (EndPointGridPoints[1] == gridPoint) return EndPointGridPoints[0];
            throw new ArgumentException($"Grid point {gridPoint} not at line");
        }

        public GridDirection DirectionTowards(Vector2 endPoint)
        {
            // Any bend whose heading is not a multiple of 45 degrees makes the line count as
            // curved, and then there is no single grid direction, so null is returned.
            var hasCurve = bendingGridPoints.Any(bendingGridPoint => AzimuthAt(bendingGridPoint) % 45 != 0);
            return hasCurve ? null : GridDirection.AzimuthToDirection(AzimuthAt(endPoint));
        }

        /// <summary>
        /// Builds a new line from start to end, in either direction along this one, keeping the
        /// bends in between. Example on bends (0,0),(4,0),(4,4): from (2,0) to (4,2) gives
        /// [(2,0),(4,0),(4,2)]; the reverse request walks down and gives [(4,2),(4,0),(2,0)].
        /// </summary>
        public BendingLine SubLine(Vector2 start, Vector2 end)
        {
            var startFromIdx = FindSegmentContaining(start);
            var endIdx = FindSegmentContaining(end);
            var bendingPoints = new List<Vector2> { start };

            // Skips a point equal to the last one added, as when start or end sits exactly on a
            // bend.
            void AppendIfNotLast(Vector2 gridPoint)
            {
                if (bendingPoints.Last() != gridPoint) bendingPoints.Add(gridPoint);
            }

            for (var i = startFromIdx + 1; i < endIdx + 1; i++)
            {
                AppendIfNotLast(bendingGridPoints[i]);
            }

            // Runs only when start lies after end, listing the bends in falling index order.
            for (var i = startFromIdx; i > endIdx; i--)
            {
                AppendIfNotLast(bendingGridPoints[i]);
            }

            AppendIfNotLast(end);

            return new BendingLine { BendingGridPoints = bendingPoints };
        }
    }
}
