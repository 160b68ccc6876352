/*
 * View for the transport demands placeable that keeps a typed reference to it and does nothing
 * while it is missing or inactive.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.SurveyOffice
{
    public class TransportDemandsView : BoardPlaceable
    {
        [SerializeField]
        private Transform holder;

        private TransportDemandsPlaceable transportDemandsPlaceable;
        private bool lastHoverState;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The as cast leaves the field null for any other placeable type, so Update returns
            // early.
            transportDemandsPlaceable = placeable as TransportDemandsPlaceable;
        }

        private void Update()
        {
            if (transportDemandsPlaceable == null || !transportDemandsPlaceable.Active)
            {
                return;
            }

            var hovered = transportDemandsPlaceable.IsHovered;
        }
    }
}
