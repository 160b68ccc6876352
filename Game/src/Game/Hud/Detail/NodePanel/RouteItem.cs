/*
 * Shows one entry of a semaphore's auto-route queue as a UI row, with controls to mark it
 * perpetual, remove it, or highlight its track. Init stores the semaphore, destination, queue
 * position and current-route flag, and Update refreshes the row from them each frame. FocusTrack
 * keeps the highlight it places until ClearFocus destroys it.
 */
#region

using System.Collections.Generic;
using Game.Context;
using Game.FocusViews.Placeables;
using Game.Railroad;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Node = Game.Railroad.Node;

#endregion

namespace Game.Hud.Detail.NodePanel
{
    public class RouteItem : MonoBehaviour
    {
        public TextMeshProUGUI Chevron;
        public TextMeshProUGUI ConnectionName;
        public TextMeshProUGUI NoneIcon;
        public Toggle Perpetual;
        public Button Delete;

        Semaphore semaphore;
        Connection destination;
        int ordinal;
        bool currentRoute;
        /// <summary>
        /// Starting true means a null destination switches the row to the none icon on the first
        /// Update.
        /// </summary>
        bool active = true;
        TrackPathPlaceable trackPathPlaceable;

        public void Init(Semaphore semaphore, Connection destination, int ordinal, bool currentRoute)
        {
            this.semaphore = semaphore;
            this.destination = destination;
            this.ordinal = ordinal;
            this.currentRoute = currentRoute;
        }

        public void Update()
        {
            // Visibility is changed only when the flag disagrees with whether a destination
            // exists, not every frame.
            if (active == (destination == null))
            {
                active = destination != null;

                Chevron.gameObject.SetActive(active);
                ConnectionName.gameObject.SetActive(active);
                NoneIcon.gameObject.SetActive(!active);
                Perpetual.gameObject.SetActive(active);
                Delete.gameObject.SetActive(active);
            }

            if (!active) return;

            ConnectionName.text = destination.FriendlyName;
            // Only the current route can show as perpetual, and only when the semaphore's
            // perpetual target is this destination.
            Perpetual.isOn = currentRoute && semaphore.PerpetualAutoRouteTo == destination;
            Perpetual.interactable = currentRoute && semaphore.PerpetualCircuit != null;
        }

        [UsedImplicitly]
        public void TogglePerpetual()
        {
            if (!active) return;

            // Returns early when the toggle already matches whether any perpetual target is set.
            if (Perpetual.isOn == (semaphore.PerpetualAutoRouteTo != null))
                return;

            if (Perpetual.isOn)
                semaphore.PerpetualAutoRouteTo = destination;
            // Only null the assignment if it's being set to this specific one
            else if (semaphore.PerpetualAutoRouteTo == destination)
                semaphore.PerpetualAutoRouteTo = null;

            // Clear the selection so the route is re-calculated according to the new perpetual setting
            Ctx.Deps.RoutingController.ClearSelection(false);
        }

        [UsedImplicitly]
        public void RemoveFromQueue()
        {
            // Relies on the ordinal given to Init to pick which queue entry is removed.
            semaphore.RemoveFromAutoRouteQueue(ordinal);
        }

        public void FocusTrack()
        {
            if (destination == null) return;

            // The reference is kept for ClearFocus; a second call replaces it without destroying
            // the earlier one.
            trackPathPlaceable = new TrackPathPlaceable(new List<Node>
                { destination }, 70, 10);

            Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable, destination.BoardNode.Position, null);
        }

        public void ClearFocus()
        {
            // Does nothing when no highlight is held, so repeated calls have no effect.
            if (trackPathPlaceable == null) return;
            trackPathPlaceable.Destroy();
            trackPathPlaceable = null;
        }
    }
}
