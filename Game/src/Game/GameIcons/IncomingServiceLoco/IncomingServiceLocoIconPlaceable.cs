/*
 * Board icon for a train parked at a sink that has not yet entered the board; it asks to be
 * destroyed once the train is null, no longer parked or on board, and is never saved. It sits
 * right of the sign of the station whose platform track the sink connects to, falling back to the
 * station grid point or the sink's board node. Highlight and selection are mirrored between icon
 * and train through event and pointer handlers, and a click hands the train to routing for
 * spawning.
 */
using System;
using Game.Context;
using Game.Placeables;
using Game.Train;
using UnityEngine;

namespace Game.GameIcons.IncomingServiceLoco
{
    using Train = Game.Train.Train;

    public class IncomingServiceLocoIconPlaceable : GameIconPlaceable
    {
        public readonly Train Train;

        private const float SignRightGap = 30;

        private string tooltip;

        public override bool ShouldBeSaved => false;
        public override bool HasToBeDestroyed => Train == null || Train.ParkedAtSink == null || Train.OnBoard;

        public override string Title => Train.ReportingNumber;
        public override string Tooltip => tooltip;

        public override Color Background => Ctx.Deps.Colors.ContentPanelShadow;

        public override string BackgroundIcon => "\uF7D9";

        public override Vector3 PlacingPosition
        {
            get
            {
                // The lookup goes from the parked sink's regular connection, if it is a track, to
                // its platform and station; any missing link yields null.
                var station = (Train.ParkedAtSink?.RegularConnection as Railroad.Track)?.Platform?.Station;
                if (station?.StationSign != null)
                {
                    var sign = station.StationSign;
                    // Placed SignRightGap units right of the sign's bounds, at the sign's own
                    // height and depth.
                    return basePosition + new Vector3(sign.GetBounds().max.x + SignRightGap, sign.Position.y,
                        sign.Position.z);
                }
                if (station != null)
                {
                    if (station.GridPoint != null)
                    {
                        return basePosition + Board.GameBoard.ScalePoint(station.GridPoint.Value, 0.5f);
                    }
                }

                return basePosition + (Train.ParkedAtSink?.BoardNode != null
                           ? Train.ParkedAtSink.BoardNode.Position
                           : Vector3.zero);
            }
        }

        /// <summary>
        /// Every returned position is offset by this, which puts the icon at the placeables' Z
        /// position.
        /// </summary>
        private readonly Vector3 basePosition = Vector3.forward * PlaceableController.ZPosition;

        public IncomingServiceLocoIconPlaceable(string uuid, Train train) : base(uuid,
            "Placeables/Game Icons/Incoming Service Loco Icon.prefab")
        {
            Train = train;
            Ctx.Deps.EventManager.TrainHighlightedStateChanged += OnTrainHighlightedStateChanged;

            // The tooltip stays null until the localized string arrives through the callback.
            new Utils.CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                "service_loco_incoming_icon_tooltip").FillLocalizedStringOnce(s => { tooltip = s; },
                Array.Empty<object>());
        }

        protected override void OnTrainSelectedStateChanged(Train train)
        {
            if (train != Train)
            {
                return;
            }

            IsSelected = Train.IsSelected;
        }

        void OnTrainHighlightedStateChanged(Train train)
        {
            if (train != Train)
            {
                return;
            }

            IsHighlighted = Train.IsHighlighted;
        }

        public override void OnPointerEnter()
        {
            base.OnPointerEnter();
            Train.IsHighlighted = true;
        }

        public override void OnPointerExit()
        {
            base.OnPointerExit();
            Train.IsHighlighted = false;
        }

        public override void OnPointerClick()
        {
            // Clicks are ignored in construction mode, before the base handler runs.
            if (Ctx.Deps.ConstructionController.InConstructionMode)
            {
                return;
            }

            base.OnPointerClick();

            Train.IsSelected = true;
            Ctx.Deps.RoutingController.TrainSelectedForSpawn(Train);
        }

        public override void Destroy()
        {
            // Removes the constructor's subscription, and clearing the highlight keeps the train
            // from staying highlighted if the pointer was still over the icon.
            Ctx.Deps.EventManager.TrainHighlightedStateChanged -= OnTrainHighlightedStateChanged;
            if (Train != null)
            {
                Train.IsHighlighted = false;
            }

            base.Destroy();
        }
    }
}
