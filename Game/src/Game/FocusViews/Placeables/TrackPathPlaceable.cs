/*
 * Describes a highlighted track route for a pooled track path view. The route is a list of nodes,
 * joined into a line of board points and drawn with a colour, width and sort order, and it can be
 * animated.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews.Placeables {
	public class TrackPathPlaceable : AddressablePlaceable, ITrackPathPlaceable, IAutoPositionPlaceable {
		public const int DefaultSortOrder = 70;
		public const float DefaultWidth = 10;
		public override bool ShouldBePooled => true;
		public float Width { get; private set; }
		public int SortOrder { get; }
		private readonly List<Node> path;
		private Color? color;

		public Vector3[] CollidingLine => ScaledGridPoints;
		/// <summary>
		/// The line points are used as given, so the placeable itself sits at the origin.
		/// </summary>
		public Vector3 PlacingPosition => Vector3.zero;

		public bool Animate { get; set; }

		/// <summary>
		/// Recomputed on each access: the path's bending connections are joined into one polyline
		/// and every point is scaled to board space. GridPoints returns the same line unscaled.
		/// </summary>
		public Vector3[] ScaledGridPoints => Railroad.BendingLine.JoinBendingConnections(path?.OfType<IBendingConnection>().ToArray())
			.Select(point => GameBoard.ScalePoint(point)).ToArray();

		public Vector2[] GridPoints => Railroad.BendingLine.JoinBendingConnections(path?.OfType<IBendingConnection>().ToArray()).ToArray();

		public virtual Color Color {
			get => color ?? Ctx.Deps.Colors.HighlightedColor;
			// Setting a colour redraws the view at once; the getter falls back to the highlighted
			// colour when no colour is stored.
			set {
				color = value;
				Refresh();
			}
		}

		/// <summary>
		/// This is the only constructor that can turn Animate on; the others leave it false.
		/// </summary>
		public TrackPathPlaceable(List<Node> path, Color color, int sortOrder = DefaultSortOrder, float width = DefaultWidth, bool animate = false) : this(
			"Assets/Prefabs/Placeables/Onboard UI/Track Path.prefab", path, color, sortOrder, width) {
				this.color = color;
				Animate = animate;
		}

		public TrackPathPlaceable(List<Node> path, int sortOrder = DefaultSortOrder, float width = DefaultWidth) : this(
			"Assets/Prefabs/Placeables/Onboard UI/Track Path.prefab", path, Ctx.Deps.Colors.HighlightedColor, sortOrder, width) {
		}

		protected TrackPathPlaceable(string address, List<Node> path, Color color, int sortOrder = DefaultSortOrder, float width = DefaultWidth) : base(address) {
			this.path = path;
			SortOrder = sortOrder;
			this.color = color;
			Width = width;
		}
	}
}
