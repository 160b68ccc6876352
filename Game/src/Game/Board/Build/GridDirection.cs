/*
 * Models one of the eight compass steps on the grid, plus Zero, as a two-element array of row and
 * column offsets. The named static instances share fixed arrays. A clockwise list starting at
 * north turns index arithmetic into rotations, opposites and build fans. Azimuths in 45-degree
 * steps convert to and from directions. Equality compares offsets rather than references, so newly
 * built instances match the named ones.
 */
using System;
using System.Collections.Generic;
using MessagePack;
using UnityEngine;

namespace Game.Board.Build
{
    [Serializable]
    public class GridDirection
    {
        /// <summary>
        /// Each array is { row, column }: E is one column right and no row change.
        /// </summary>
        private static readonly int[] DirE = new int[] { 0, 1 };
        private static readonly int[] DirW = new int[] { 0, -1 };
        /// <summary>
        /// North increases the row, which becomes positive y in AsVector.
        /// </summary>
        private static readonly int[] DirN = new int[] { 1, 0 };
        private static readonly int[] DirNe = new int[] { 1, 1 };
        private static readonly int[] DirNw = new int[] { 1, -1 };
        private static readonly int[] DirS = new int[] { -1, 0 };
        private static readonly int[] DirSe = new int[] { -1, 1 };
        private static readonly int[] DirSw = new int[] { -1, -1 };
        private static readonly int[] DirZero = new int[] { 0, 0 };

        private readonly int[] dir;
        
        /// <summary>
        /// Clockwise order from north; index arithmetic in the rotation methods depends on this
        /// exact order and its count of 8.
        /// </summary>
        private static readonly List<int[]> Directions = new List<int[]>
        {
            DirN, DirNe, DirE, DirSe, DirS, DirSw, DirW, DirNw
        };

        public static readonly GridDirection E = new GridDirection(DirE);
        public static readonly GridDirection W = new GridDirection(DirW);
        public static readonly GridDirection N = new GridDirection(DirN);
        public static readonly GridDirection Ne = new GridDirection(DirNe);
        public static readonly GridDirection Nw = new GridDirection(DirNw);
        public static readonly GridDirection S = new GridDirection(DirS);
        public static readonly GridDirection Se = new GridDirection(DirSe);
        public static readonly GridDirection Sw = new GridDirection(DirSw);
        public static readonly GridDirection Zero = new GridDirection(DirZero);

        public static readonly List<GridDirection> AllDirections = new List<GridDirection>
        { N, Ne, E, Se, S, Sw, W, Nw};
        
        public int Row => dir[0];
        public int Column => dir[1];
        public Vector2 AsVector => new Vector2(Column, Row);
        /// <summary>
        /// Maps east-side and south directions to their counterparts: E to W, Ne to Nw, Se to Sw
        /// and S to N. N, W, Nw, Sw and Zero return themselves.
        /// </summary>
        public GridDirection UnMirrored => IsEast ? W : IsNorthEast ? Nw : IsSouthEast ? Sw : IsSouth ? N : this;
        public bool IsEast => AreEqual(dir, DirE);
        public bool IsNorthEast => AreEqual(dir, DirNe);
        public bool IsSouthEast => AreEqual(dir, DirSe);
        public bool IsWest => AreEqual(dir, DirW);
        public bool IsNorthWest => AreEqual(dir, DirNw);
        public bool IsSouthWest => AreEqual(dir, DirSw);
        public bool IsSouth => AreEqual(dir, DirS);
        public bool IsNorth => AreEqual(dir, DirN);
        public bool IsZero => AreEqual(dir, DirZero);

        
        public GridDirection(int[] dir)
        {
            // Keeps the given array reference without copying, so later changes to that array
            // change this direction.
            this.dir = dir;
        }

        public bool IsTowardsEast()
        {
            return IsEast || IsNorthEast || IsSouthEast;
        }
        
        public bool IsTowardsWest()
        {
            return IsWest || IsNorthWest || IsSouthWest;
        }

        private static bool AreEqual(int[] dir1, int[] dir2)
        {
            return dir1[0] == dir2[0] && dir1[1] == dir2[1];
        }

        public List<GridDirection> PossibleBuildDirections()
        {
            // Zero has no neighbours in the ring, so it yields an empty list.
            if (AreEqual(dir, DirZero))
            {
                return new List<GridDirection>();
            }
            
            // Neighbours wrap around the ring. E at index 2 gives [Se, E, Ne] order ccw, self, cw:
            // index 1 is Ne and index 3 is Se, so the list is [Ne, E, Se]. N at index 0 wraps its
            // counterclockwise neighbour to index 7, giving [Nw, N, Ne].
            var oldIndex = GetDirectionsIndex();
            var cwNeighbour = oldIndex + 1;
            var ccwNeighbour = oldIndex - 1;
            if (cwNeighbour >= Directions.Count)
            {
                cwNeighbour = 0;
            }
            if (ccwNeighbour < 0)
            {
                ccwNeighbour = Directions.Count - 1;
            }

            return new List<GridDirection>
            {
                new GridDirection(Directions[ccwNeighbour]),
                this,
                new GridDirection(Directions[cwNeighbour]),
            };
        }

        private int GetDirectionsIndex()
        {
            // Linear search by offset values; a direction not in the list, such as Zero, ends with
            // index 8, the list's count.
            var index = 0;
            foreach (var savedDir in Directions)
            {
                if (AreEqual(savedDir, dir))
                {
                    break;
                }
                index++;
            }

            return index;
        }

        /// <summary>
        /// Returns opposite direction to current one in four direction cell
        /// </summary>
        public GridDirection Opposite()
        {
            var index = GetDirectionsIndex();

            // Four steps round the eight-entry ring is half a turn; for example Ne at index 1
            // gives index 5, Sw.
            return new GridDirection(Directions[(index + 4) % 8]);
        }
        
        public GridDirection NextClockwise()
        {
            var index = GetDirectionsIndex();
            return new GridDirection(Directions[(index + 1) % 8]);
        }
        
        public GridDirection NextCounterClockwise()
        {
            var index = GetDirectionsIndex();
            // Adding 8 before subtracting keeps the value non-negative, so N at index 0 gives
            // index 7, Nw.
            return new GridDirection(Directions[((index + 8) - 1) % 8]);
        }

        /// <summary>
        /// Yields the same three directions as PossibleBuildDirections, lazily and in
        /// counterclockwise, straight, clockwise order.
        /// </summary>
        public IEnumerable<GridDirection> NonSharpTurns()
        {
            yield return NextCounterClockwise();
            yield return this;
            yield return NextClockwise();
        }

        private bool Equals(GridDirection other)
        {
            return AreEqual(dir, other.dir);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((GridDirection)obj);
        }

        public override int GetHashCode()
        {
            // Equal offsets give equal hashes, matching Equals; for example Ne hashes to 1*7 +
            // 1*17 = 24.
            if (dir == null)
            {
                return 0;
            }
            
            return Row * 7 + Column * 17;
        }

        public bool IsDiagonal()
        {
            // True only when both offsets are non-zero, so for Ne, Nw, Se and Sw.
            return Column != 0 && Row != 0;
        }
        
        public float? GetAzimuth()
        {
            // Degrees clockwise from north in 45-degree steps; Zero has no heading and returns
            // null.
            if (IsZero)
            {
                return null;
            } 
            if (IsNorth)
            {
                return 0;
            }
            if (IsNorthEast)
            {
                return 45;
            }
            if (IsEast)
            {
                return 90;
            }
            if (IsSouthEast)
            {
                return 135;
            }
            if (IsSouth)
            {
                return 180;
            }
            if (IsSouthWest)
            {
                return 225;
            }
            if (IsWest)
            {
                return 270;
            }
            if (IsNorthWest)
            {
                return 315;
            }
            throw new ArgumentOutOfRangeException($"{this} not fully supported");
        }

        public static GridDirection AzimuthToDirection(float? azimuth)
        {
            if (!azimuth.HasValue)
            {
                return Zero;
            }

            // Only exact multiples of 45 from 0 to 315 match; for example 360 or 44.9 throws.
            var dir = azimuth.GetValueOrDefault() switch
            {
                0f => N,
                45f => Ne,
                90f => E,
                135f => Se,
                180f => S,
                225f => Sw,
                270f => W,
                315f => Nw,
                _ => throw new ArgumentOutOfRangeException($"Given azimuth {azimuth} cant be returned as GridDirection"),
            };

            return dir;
        }

        public override string ToString()
        {
            // Offsets above 1 print as raw values without reaching GetAzimuth.
            if (dir[0] > 1 || dir[1] > 1)
            {
                return $"GridDirection[{dir[0]}, {dir[1]}";
            }
            return GetAzimuth() switch
            {
                0f => "N",
                45f => "NE",
                90f => "E",
                135f => "SE",
                180f => "S",
                225f => "SW",
                270f => "W",
                315f => "NW",
                null => "Zero",
                _ => $"GridDirection[{dir[0]}, {dir[1]}"
            };
        }
    }
}
