/*
 * Builds and maintains the focus view for configuring a routing sensor: a sensor panel plus, for
 * each destination connection, a destination marker, a route configuration panel and track
 * highlights. CreateConfigurationView fills the dictionaries and lists and adds their placeables
 * to the group in layers separated by yields. RecreateConfigurationView tears all of that down and
 * rebuilds it after any change to routes, the signal or the shown train type. Assigning stations
 * works as a mode: OnPlusConnectionClick records selectingStationForConnection and hands a
 * callback to the selection controller, OnStationSelected moves the chosen station to that
 * destination and re-enters the mode one frame later, and StopSelecting resets it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Game.Contract;
using Game.FocusViews.RoutingSensor;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.RoutingSensor.FocusView
{
	public class RoutingSensorConfigurationFocusView : FocusViews.FocusView<RoutingSensor>
	{
		/// <summary>
		/// Keyed by destination connection; CreateDestination adds to this and to destinations
		/// together, so both hold the same keys.
		/// </summary>
		private readonly Dictionary<Connection, FocusViews.RoutingSensor.RouteConfigurationPlaceable>
			configurations = new();

		private readonly Dictionary<Connection, RouteDestinationPlaceable>
			destinations = new();

		/// <summary>
		/// Filled by CreateDestination but added to the group only after the first yield in
		/// CreateConfigurationView; both lists are cleared at the start of each build.
		/// </summary>
		private readonly List<FocusViews.Placeables.TrackPathPlaceable> destinationTracks = new();
		private readonly List<FocusViews.Placeables.TrackPathPlaceable> destinationPaths = new();
		/// <summary>
		/// Non-null only while the player is picking stations for this destination;
		/// SelectionFinished, SelectionStarted, OnDestinationExit and OnPlusConnectionClick branch
		/// on it.
		/// </summary>
		private Connection selectingStationForConnection;
		private RoutingSensorConfigurationPlaceable routingSensorConfigurationPlaceable;
		/// <summary>
		/// Train type shown in the panel, null meaning the base configuration; it is passed to new
		/// route panels and to every Model route update.
		/// </summary>
		private TrainType? trainType;


		public override bool ZoomToPlaceables
		{
			get { return false; }
		}

		public override Bounds CameraBoundingBox
		{
			get
			{
				// Union of the bounds of every possible destination connection and the sensor's
				// node; with no destinations the board object's bounds are used alone.
				var connections = Model.GetPossibleDestinations();
				if (connections.Count == 0) return Model.BoardObject.GetBounds();

				var bounds = connections[0].BoardConnection.GetBounds();
				foreach (var connection in connections)
				{
					bounds.Encapsulate(connection.BoardConnection.GetBounds());
				}

				bounds.Encapsulate(Model.BoardNode.GetBounds());
				return bounds;
			}
		}

		public override void PrepareView(FocusViews.PlaceableGroup placeableGroup)
		{
			Context.Ctx.Deps.EventManager.SelectionStarted += SelectionStarted;
			Context.Ctx.Deps.EventManager.SelectionFinished += SelectionFinished;

			// The sensor panel is placed 96 units above the current interaction point.
			routingSensorConfigurationPlaceable =
				new RoutingSensorConfigurationPlaceable(Model, RecreateConfigurationView, TrainTypeChanged);
			placeableGroup.Add(routingSensorConfigurationPlaceable,
				Context.Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + new Vector3(0, 96, 0));
			CreateConfigurationView();
		}

		public override void Destroy()
		{
			// The event handlers are removed here so the event manager stops calling into this
			// view once it is destroyed.
			base.Destroy();
			Context.Ctx.Deps.EventManager.SelectionStarted -= SelectionStarted;
			Context.Ctx.Deps.EventManager.SelectionFinished -= SelectionFinished;
			destinationTracks.Clear();
			destinationPaths.Clear();
			configurations.Clear();
			destinations.Clear();
		}

		private void SelectionFinished(IModelObject modelObject)
		{
			// An empty selection either ends station picking or, when not picking, rebuilds the
			// view and restores the focus alpha; choosing a semaphore only restores the alpha.
			if (modelObject == null)
			{
				if (selectingStationForConnection != null)
				{
					StopSelecting();
				}
				else
				{
					RecreateConfigurationView();
					Context.Ctx.Deps.FocusViewController.SetMaterialsAlpha(FocusViewController.AlphaWhenFocus);
				}
			}
			else if (modelObject.GetType() == typeof(Railroad.Semaphore))
			{
				Context.Ctx.Deps.FocusViewController.SetMaterialsAlpha(FocusViewController.AlphaWhenFocus);
			}
		}

		private void SelectionStarted()
		{
			// Route panels are always deactivated, but destination markers and material alpha are
			// only changed outside station picking, so the markers stay usable while stations are
			// being picked.
			foreach (var routeConfigurationPlaceable in configurations.Values)
			{
				routeConfigurationPlaceable.Active = false;
			}

			if (selectingStationForConnection == null)
			{
				foreach (var routeDestinationPlaceable in destinations.Values)
				{
					routeDestinationPlaceable.Active = false;
				}

				Context.Ctx.Deps.FocusViewController.SetMaterialsAlpha(1.0f);
			}
		}

		private void RecreateConfigurationView()
		{
			// Tracked placeables are removed and destroyed one by one; the untracked track paths,
			// node sprites, connectors and yields are then removed by type before the view is
			// rebuilt and placed again.
			foreach (var value in configurations.Values)
			{
				PlaceableGroup.Remove(value);
				value.Destroy();
			}

			configurations.Clear();
			foreach (var value in destinations.Values)
			{
				PlaceableGroup.Remove(value);
				value.Destroy();
			}

			destinations.Clear();
			PlaceableGroup.RemoveAll<FocusViews.Placeables.TrackPathPlaceable>();
			PlaceableGroup.RemoveAll<FocusViews.Placeables.NodePointSpritePlaceable>();
			PlaceableGroup.RemoveAll<FocusViews.Placeables.ConnectorPlaceable>();
			PlaceableGroup.RemoveAllYields();
			CreateConfigurationView();
			Context.Ctx.Deps.FocusViewController.PlaceGroup(PlaceableGroup);
		}

		private void TrainTypeChanged(TrainType? trainType)
		{
			// Only stores the value; the sensor panel triggers a rebuild right after this call,
			// and the new placeables pick it up then.
			this.trainType = trainType;
		}

		private void CreateConfigurationView()
		{
			// The sensor's own sprite is added before the null check, so it appears even when
			// there are no semaphores.
			PlaceableGroup.Add(new FocusViews.Placeables.NodePointSpritePlaceable(Model));

			if (Model.Semaphores == null) return;

			destinationTracks.Clear();
			destinationPaths.Clear();
			foreach (var semaphore in Model.Semaphores)
			{
				if (semaphore == null) continue;

				PlaceableGroup.Add(new FocusViews.Placeables.NodePointSpritePlaceable(semaphore));
				PlaceableGroup.Add(new FocusViews.Placeables.ConnectorPlaceable(Model, semaphore));
				// Only Auto semaphores ask the interlocking for reachable destinations; other
				// semaphores get just a sprite and a connector.
				if (semaphore.Type != Railroad.Semaphore.SemaphoreType.Auto) continue;

				var connections = Context.Ctx.Deps.Interlocking.GetPossibleDestinations(semaphore, false, true, false);
				foreach (var connection in connections)
				{
					CreateDestination(semaphore, connection);
				}
			}

			// Configured destinations that no Auto semaphore reaches still get a marker, built
			// with a null semaphore and so no path; for example, a route to connection C with no
			// reaching signal shows C in the error color.
			var possibleConnections = Model.ConfiguredDestinations()
				.ToList().Where(connection => !destinations.ContainsKey(connection)).ToList();

			foreach (var connection in possibleConnections)
			{
				CreateDestination(null, connection);
			}

			// Order of layers: sensor and semaphore sprites with connectors, a yield, destination
			// tracks then paths, two yields, markers then route panels.
			PlaceableGroup.AddYield();

			foreach (var value in destinationTracks)
			{
				PlaceableGroup.Add(value);
			}

			foreach (var value in destinationPaths)
			{
				PlaceableGroup.Add(value);
			}

			PlaceableGroup.AddYield();
			PlaceableGroup.AddYield();

			foreach (var value in destinations.Values)
			{
				PlaceableGroup.Add(value);
			}

			foreach (var value in configurations.Values)
			{
				PlaceableGroup.Add(value);
			}
		}

		private void CreateDestination(Railroad.Semaphore semaphore, Connection destination)
		{
			// Duplicates are skipped, so the first semaphore that reaches a connection supplies
			// its path.
			if (destinations.ContainsKey(destination)) return;

			Path path = null;
			if (semaphore != null)
			{
				path = Context.Ctx.Deps.Interlocking.GetPathFrom(semaphore, destination, false, true);
			}

			var routeDestinationPlaceable = new RouteDestinationPlaceable(destination, path, OnPlusConnectionClick,
				OnRemoveConnection, OnDestinationHover, OnDestinationExit);
			destinations.Add(destination, routeDestinationPlaceable);
			// path.Route is read only when the marker reports the destination reachable.
			if (routeDestinationPlaceable.Reachable)
				destinationPaths.Add(new FocusViews.Placeables.TrackPathPlaceable(path.Route,
					Context.Ctx.Deps.Colors.SurfaceContentColor, 70, 10f));

			var routeConfigurationPlaceable =
				new FocusViews.RoutingSensor.RouteConfigurationPlaceable(Model, destination, path,
					routeDestinationPlaceable.DestinationPoint, OnPlusConnectionClick, trainType);
			configurations.Add(destination, routeConfigurationPlaceable);

			var trackPathPlaceable = new FocusViews.Placeables.TrackPathPlaceable(new List<Node> {destination},
				routeDestinationPlaceable.Reachable
					? Context.Ctx.Deps.Colors.DefaultColor
					: Context.Ctx.Deps.Colors.ContentErrorColor, 71, 10f);
			destinationTracks.Add(trackPathPlaceable);
		}

		private void OnDestinationExit(Railroad.Connection connection)
		{
			// The destination currently taking stations keeps its highlight when the pointer
			// leaves it.
			if (connection == selectingStationForConnection) return;

			configurations[connection].Highlighted = false;
		}


		private void OnDestinationHover(Railroad.Connection connection)
		{
			configurations[connection].Highlighted = true;
		}

		private void OnRemoveConnection(Connection connection)
		{
			// If the removed destination was the all-others or finished-schedule route, that route
			// is cleared for the current train type first; incomplete routes are then pruned and
			// the view rebuilt.
			var configurationPlaceable = configurations[connection];
			if (configurationPlaceable.AllOthers) Model.UpdateOtherRoute(null, trainType);
			if (configurationPlaceable.Finished) Model.UpdateFinishedScheduleRoute(null, trainType);
			Model.RemoveRoute(connection, trainType);
			Model.RemoveIncompleteRoutes();
			RecreateConfigurationView();
		}

		public void OnPlusConnectionClick(Connection connection, bool isOn)
		{
			// Clicking plus again on the active destination turns picking off; because
			// StopSelecting has already set the field to null, SelectionFinished(null) rebuilds
			// the view.
			if (connection == selectingStationForConnection && !isOn)
			{
				StopSelecting();
				SelectionFinished(null);
				return;
			}

			// When switching from another destination, that destination's panel is reset first.
			if (selectingStationForConnection != null)
			{
				configurations[selectingStationForConnection].Highlighted = false;
				configurations[selectingStationForConnection].AddingStations = false;
			}

			foreach (var destinationPlaceable in destinations.Values)
			{
				destinationPlaceable.AddingStations = false;
			}

			// Only the clicked marker is left in adding mode, and the sensor panel is deactivated
			// while this destination's panel is activated and highlighted.
			destinations[connection].AddingStations = true;
			selectingStationForConnection = connection;
			Context.Ctx.Deps.SelectionController.SetSelectingStation(OnStationSelected);
			routingSensorConfigurationPlaceable.Active = false;
			configurations[selectingStationForConnection].Active = true;
			configurations[selectingStationForConnection].Highlighted = true;
			configurations[selectingStationForConnection].AddingStations = true;
		}

		private void StopSelecting(bool willActivateSoon = false)
		{
			// The selection callback is cleared even when no destination was being filled.
			Context.Ctx.Deps.SelectionController.SetSelectingStation(null);
			if (selectingStationForConnection == null) return;

			// willActivateSoon skips reactivating the panels because OnStationSelected re-enters
			// picking on the next frame.
			if (!willActivateSoon)
			{
				routingSensorConfigurationPlaceable.Active = true;

				foreach (var configurationPlaceable in configurations.Values)
				{
					configurationPlaceable.Active = true;
				}
			}

			destinations[selectingStationForConnection].AddingStations = false;
			configurations[selectingStationForConnection].AddingStations = false;
			configurations[selectingStationForConnection].Highlighted = false;
			selectingStationForConnection = null;
		}

		private void OnStationSelected(Station selectedStation, bool useNull)
		{
			if (selectedStation == null || !configurations.ContainsKey(selectingStationForConnection)) return;

			// A station belongs to only one route, so it is first removed from the panel of any
			// destination that already has it.
			var otherRoute = Model.GetRoute(selectedStation);
			if (otherRoute != null)
			{
				configurations[otherRoute]
					.RemoveStation(selectedStation);
			}

			var stationForConnection = selectingStationForConnection;
			configurations[stationForConnection]
				.AddStation(selectedStation);

			// The connection is captured before StopSelecting sets the field to null; one frame
			// later picking resumes for the same destination, so several stations can be added in
			// a row.
			Context.Ctx.Deps.GameController.StartCoroutine(SelectStationAgain(selectingStationForConnection));
			StopSelecting(true);
		}

		private IEnumerator SelectStationAgain(Connection stationForConnection)
		{
			yield return null;
			OnPlusConnectionClick(stationForConnection, true);
		}
	}
}
