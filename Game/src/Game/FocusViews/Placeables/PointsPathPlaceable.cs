/*
 * Describes a track-style line for a view: board-space points plus sort order, width, colour and
 * an animate flag. The same points also serve as the collision line. Instances are pooled.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables;
using UnityEngine;

namespace Game.FocusViews.Placeables
{
    public class PointsPathPlaceable : Game.Placeables.Items.AddressablePlaceable, ICollisionLinePlaceable, ITrackPathPlaceable
    {
        public override bool ShouldBePooled => true;

        public int SortOrder { get; }

        public float Width { get; }

        public bool Animate { get; }

        /// <summary>
        /// The collision line is the same array instance as ScaledGridPoints, not a copy.
        /// </summary>
        public Vector3[] CollidingLine => ScaledGridPoints;

        public Vector3[] ScaledGridPoints { get; }

        public Color Color =>
            color ?? Context.Ctx.Deps.Colors.HighlightedColor;

        private readonly Color? color;


        protected const int DefaultSortOrder = 70;

        /// <summary>
        /// Grid-space points are scaled eagerly into an array, so each point is scaled only once.
        /// </summary>
        public PointsPathPlaceable(List<Vector2> path, Color color, int sortOrder = DefaultSortOrder, float width = 18,
            bool animate = false, string prefabAddress = null)
            : this(path
                .Select(point =>
                    GameBoard.ScalePoint(point)).ToArray(), color, sortOrder, width, animate, prefabAddress)
        {
        }

        /// <summary>
        /// The array reference is stored as given, so the caller and this placeable share it. A
        /// null prefab address selects the Track Path HDR prefab.
        /// </summary>
        public PointsPathPlaceable(Vector3[] path, Color color, int sortOrder = DefaultSortOrder, float width = 18,
            bool animate = false, string prefabAddress = null)
            : base(prefabAddress ?? "Assets/Prefabs/Placeables/Focus Views/Track Path HDR.prefab")
        {
            ScaledGridPoints = path;
            SortOrder = sortOrder;
            Width = width;
            this.color = color;
            Animate = animate;
        }
    }
}
