/*
 * A candidate button for a service route destination that carries a go-to-signal command toward
 * the next signal, anchored at the frontier signal. When there is no next signal it is positioned
 * from the destination connection instead. Picking it only raises Picked with itself, leaving any
 * routing to the subscriber.
 */
using System;
using Game.Board;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.GoToSignal;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    /// <summary>
    /// Clickable button for a service route destination. Without a next signal it is
    /// placed at the destination's robust cell. Picking it raises <see cref="Picked"/>.
    /// </summary>
    public class ServiceRouteDestinationButtonPlaceable : ShuntingCommandPlaceable<GoToSignalShuntingCommand>
    {
        private const string GoToSignalViewAddress = "Assets/Prefabs/Placeables/Focus Views/Shunting/Go To Signal Shunting Command View.prefab";

        public Connection Destination { get; }
        public bool IsReentryPick { get; }

        /// <summary>
        /// IsReentryPick is only stored here; the command targets nextSignal, which may be null.
        /// </summary>
        public ServiceRouteDestinationButtonPlaceable(Semaphore frontier, Connection destination, Semaphore nextSignal, bool isReentryPick = false)
            : base(
                new GoToSignalShuntingCommand(nextSignal),
                frontier,
                nextSignal,
                IShuntingCommandPlaceable.EPhase.Candidate,
                GoToSignalViewAddress)
        {
            Destination = destination;
            IsReentryPick = isReentryPick;
        }

        public override Vector3 PlacingPosition
        {
            get
            {
                // With no next signal the base position has no signal to anchor to, so the button
                // sits at the destination's robust cell, scaled with 0.5.
                if (NextSignal == null)
                {
                    return GameBoard.ScalePoint(ServiceRouteAuthoring.RobustDestinationCell(Destination), 0.5f);
                }
                return base.PlacingPosition;
            }
        }

        public event Action<ServiceRouteDestinationButtonPlaceable> Picked;

        public override bool OnPrimaryAction()
        {
            // Returns true whether or not anyone is subscribed.
            Picked?.SafeInvoke(this);
            return true;
        }

        public override System.Collections.Generic.List<Node> GetVisualizationPath()
        {
            // A new empty list each call, so no path nodes are offered for visualization.
            return new System.Collections.Generic.List<Node>();
        }
    }
}
