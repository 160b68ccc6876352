/*
 * Focus view for configuring a relay sensor. PrepareView subscribes to selection events, places
 * the configuration panel and builds the board overlay. The overlay holds sprites for the sensor
 * and its semaphores, connectors between them, and one route placeable per destination. Any
 * change, such as a finished selection, a new signal or a pasted config, tears the overlay down
 * and rebuilds it. The configuration panel itself is not removed.
 */
using System.Collections.Generic;
using Game.Board;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.RelaySensor.FocusView
{
	public class RelaySensorConfigurationFocusView : FocusView<RelaySensor>
	{
		public override bool ZoomToPlaceables => false;

		public override Bounds CameraBoundingBox
		{
			get
			{
				// The camera frames every possible destination plus the sensor's board node; with
				// no destinations it falls back to the board object's own bounds.
				List<Connection> destinations = Model.GetPossibleDestinations();

				if (destinations.Count == 0)
					return ((IFocusable) Model.BoardObject).GetBounds();

				Bounds bounds = destinations[0].BoardConnection.GetBounds();
				
				foreach (Connection destination in destinations)
					bounds.Encapsulate(destination.BoardConnection.GetBounds());

				bounds.Encapsulate(Model.BoardNode.GetBounds());

				return bounds;
			}
		}

		/// <summary>
		/// Keyed by destination so each connection gets at most one route placeable, even when
		/// several semaphores reach it.
		/// </summary>
		private readonly Dictionary<Connection, ConfigurableRoutePlaceable> configurableRoutes = new();
		private RelaySensorConfigurationPlaceable configurationPlaceable;

		public override void PrepareView(PlaceableGroup placeableGroup)
		{
			Ctx.Deps.EventManager.SelectionStarted += SelectionStarted;
			Ctx.Deps.EventManager.SelectionFinished += SelectionFinished;
			
			configurationPlaceable = new RelaySensorConfigurationPlaceable(Model, RecreateConfigurationView);
			placeableGroup.Add(configurationPlaceable, Ctx.Deps.InputController.GetInteractionPositionInWorldPoint() + new Vector3(0, 96)); //We don't want to show anything under the cursor
			
			CreateConfigurationView();
		}

		public override void Destroy()
		{
			base.Destroy();
			
			Ctx.Deps.EventManager.SelectionStarted -= SelectionStarted;
			Ctx.Deps.EventManager.SelectionFinished -= SelectionFinished;
			// Only the map is cleared here; the placeables themselves are assumed to go with the
			// base view.
			configurableRoutes.Clear();
		}

		private void SelectionFinished(IModelObject modelObject)
		{
			if (modelObject is null)
				return;

			// Exact type check, so subclasses of Semaphore do not restore the focus alpha.
			if (modelObject.GetType() == typeof(Semaphore))
				Ctx.Deps.FocusViewController.SetMaterialsAlpha(FocusViewController.AlphaWhenFocus);
			
			RecreateConfigurationView();
		}

		private void SelectionStarted()
		{
			// Full opacity while the player is choosing an object.
			Ctx.Deps.FocusViewController.SetMaterialsAlpha(1);
		}

		private void RecreateConfigurationView()
		{
			// Route placeables are removed from the group and destroyed one by one, since they own
			// extra path placeables.
			foreach (ConfigurableRoutePlaceable placeable in configurableRoutes.Values)
			{
				PlaceableGroup.Remove(placeable);
				placeable.Destroy();
			}
			
			configurableRoutes.Clear();
			
			// Removes the sprites and connectors CreateConfigurationView added, leaving the
			// configuration panel in place.
			PlaceableGroup.RemoveAll<TrackPathPlaceable>();
			PlaceableGroup.RemoveAll<NodePointSpritePlaceable>();
			PlaceableGroup.RemoveAll<ConnectorPlaceable>();

			CreateConfigurationView();
			Ctx.Deps.FocusViewController.PlaceGroup(PlaceableGroup);
		}

		private void CreateConfigurationView()
		{
			//Sensor
			PlaceableGroup.Add(new NodePointSpritePlaceable(Model));
			//Semaphores and routes
			if (Model.Semaphores is null)
				return;

			// Null entries are skipped; each remaining semaphore gets a sprite and a connector to
			// the sensor.
			foreach (Semaphore semaphore in Model.Semaphores)
			{
				if (semaphore is null)
					continue;

				PlaceableGroup.Add(new NodePointSpritePlaceable(semaphore));
				PlaceableGroup.Add(new ConnectorPlaceable(Model, semaphore));

				// Only Auto semaphores contribute selectable destinations.
				if (semaphore.Type != Semaphore.SemaphoreType.Auto)
					continue;

				// When two semaphores reach the same destination, the first one's path is kept and
				// later ones are ignored.
				foreach (Connection destination in Ctx.Deps.Interlocking.GetPossibleDestinations(semaphore, false, true, false))
					CreateConfigurableRoute(semaphore, destination);
			}

			//RelayTo, when RelayTo is located before the first semaphore
			if (Model.RelayTo is not null)
				CreateConfigurableRoute(null, Model.RelayTo);
		}

		/// <summary>
		/// A null semaphore gives a null path, which makes the placeable unreachable with only a
		/// remove button.
		/// </summary>
		private void CreateConfigurableRoute(Semaphore semaphore, Connection destination)
		{
			if (configurableRoutes.ContainsKey(destination))
				return;

			Path path = null;

			if (semaphore is not null)
				path = Ctx.Deps.Interlocking.GetPathFrom(semaphore, destination, false, true);

			ConfigurableRoutePlaceable placeable = new(Model, destination, path, OnSelected);
			PlaceableGroup.Add(placeable);
			configurableRoutes.Add(destination, placeable);
		}

		private void OnSelected(Connection _, bool __)
		{
			// Refreshes every route placeable, so the previously chosen one also loses its chosen
			// highlight.
			foreach (ConfigurableRoutePlaceable otherPlaceable in configurableRoutes.Values)
				otherPlaceable.Refresh();
		}
	}
}
