/*
 * Marks one destination a relay sensor can relay to while it is being configured. It draws the
 * route path, the destination connection and, when hovered or chosen, a highlight path over them.
 * The focus view creates one per destination and passes a callback that refreshes them all after a
 * selection. A destination without a path is drawn in the error color and can only be removed.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.RelaySensor
{
	public class ConfigurableRoutePlaceable : AddressablePlaceable, IAutoPositionPlaceable, IFocusViewCollisionStaticPlaceable
	{
		/// <summary>
		/// Called after a selection with this destination's connection and the new toggle state.
		/// </summary>
		public delegate void SelectionHandler(Connection connection, bool isOn);

		/// <summary>
		/// Grid point where the view is anchored; PlacingPosition scales it to board space.
		/// </summary>
		private readonly Vector2 destinationPoint;
		private readonly RelaySensor relaySensor;
		private readonly Path path;
		private readonly SelectionHandler onSelected;
		private bool hovered;
		/// <summary>
		/// Non-null exactly while the highlight is drawn, so the Highlighted getter reads its state
		/// from this field.
		/// </summary>
		private TrackPathPlaceable highlightedPath;
		private TrackPathPlaceable pathPlaceable;
		private TrackPathPlaceable connectionPlaceable;

		public override bool UsingCanvas => true;

		public Vector3 PlacingPosition => GameBoard.ScalePoint(destinationPoint);

		public bool Reachable { get; }

		/// <summary>
		/// True when the sensor currently relays to this placeable's connection.
		/// </summary>
		public bool Chosen => relaySensor.RelayTo == Connection;

		private bool Highlighted
		{
			get => highlightedPath is not null;
			set
			{
				// Returns early so repeated sets neither stack a second highlight path nor destroy
				// a missing one.
				if (Highlighted == value)
					return;

				if (value)
				{
					highlightedPath = new TrackPathPlaceable(path.Route, Ctx.Deps.Colors.HighlightedColor, 72, 12f, false);
					Ctx.Deps.PlaceableController.PlaceCoroutine(highlightedPath, Vector3.zero);
				}
				else
				{
					highlightedPath?.Destroy();
					highlightedPath = null;
				}
			}
		}

		public Connection Connection { get; }

		public ConfigurableRoutePlaceable(RelaySensor relaySensor, Connection destination, Path path, SelectionHandler onSelected) : base("Assets/Prefabs/Building/RelaySensor/Configurable Route View.prefab")
		{
			Connection = destination;
			this.path = path;
			this.onSelected = onSelected;
			this.relaySensor = relaySensor;

			if (destination is ISpotConnection spotConnection)
				destinationPoint = spotConnection.SpotGridPoint + Vector2.up * 0.5f; //Spot points don't match so well, this is a workaround
			else
				destinationPoint = path == null ? destination.EndPointGridPoints[0] : destination.EndPoints.First(point => !path.Route.Contains(point)).GridPoint;

			// A null path means no route from an Auto semaphore reaches this destination, as when
			// it is only the sensor's stored RelayTo.
			Reachable = path is not null;

			// hovered is still false here, so only a reachable, already chosen destination starts
			// highlighted.
			Highlighted = Reachable && (hovered || Chosen);

			if (Reachable)
			{
				pathPlaceable = new TrackPathPlaceable(path.Route, Ctx.Deps.Colors.SurfaceContentColor, 70, 10f, false);
				Ctx.Deps.PlaceableController.PlaceCoroutine(pathPlaceable, Vector3.zero);
			}

			// Always drawn, even when unreachable, in the default color or the content error
			// color.
			connectionPlaceable = new TrackPathPlaceable(new List<Node> { destination }, Reachable ? Ctx.Deps.Colors.DefaultColor : Ctx.Deps.Colors.ContentErrorColor, 71, 10f, false);
			Ctx.Deps.PlaceableController.PlaceCoroutine(connectionPlaceable, Vector3.zero);
		}

		public void Refresh()
		{
			Highlighted = Reachable && (hovered || Chosen);
			
			base.Refresh();
		}

		public void SelectClicked(bool isOn)
		{
			// Toggling off clears RelayTo entirely rather than restoring an earlier destination;
			// the RelayTo setter runs CheckConfiguration.
			relaySensor.RelayTo = isOn ? Connection : null;

			// An unreachable destination that is no longer chosen has nothing left to show, so it
			// removes itself instead of refreshing.
			if (!Chosen && !Reachable)
			{
				Destroy();
			}
			else
			{
				Refresh();
				// Lets the owner refresh the sibling placeables, whose Chosen state changed too.
				onSelected.Invoke(Connection, isOn);
			}
		}

		public void HighlightPath()
		{
			hovered = true;
			Refresh();
		}

		public void ClearHighlight()
		{
			hovered = false;
			Refresh();
		}

		public override void Destroy()
		{
			// The extra path placeables are destroyed along with the view; each may be null.
			base.Destroy();
			highlightedPath?.Destroy();
			connectionPlaceable?.Destroy();
			pathPlaceable?.Destroy();
		}
	}
}
