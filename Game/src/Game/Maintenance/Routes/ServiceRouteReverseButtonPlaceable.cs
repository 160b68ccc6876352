using System.Collections.Generic;
using Game.Board;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.Reverse;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    /// <summary>
    /// Button offering a `ReverseShuntingCommand` for the service loco, anchored either at
    /// a frontier signal or at a terminal destination.
    /// </summary>
    public class ServiceRouteReverseButtonPlaceable : ShuntingCommandPlaceable<ReverseShuntingCommand>
    {
        private const string ReverseViewAddress = "Assets/Prefabs/Placeables/Focus Views/Shunting/Reverse Shunting Command View.prefab";

        private readonly Connection terminalDestination;

        /// <summary>
        /// Here the frontier is both anchor and next signal, so the base placement applies.
        /// </summary>
        public ServiceRouteReverseButtonPlaceable(Semaphore frontier)
            : base(
                new ReverseShuntingCommand(),
                frontier,
                frontier,
                IShuntingCommandPlaceable.EPhase.Candidate,
                ReverseViewAddress)
        {
        }

        /// <summary>
        /// This offer has no signal at all; terminalDestination being set is what selects the
        /// robust-cell placement below.
        /// </summary>
        public ServiceRouteReverseButtonPlaceable(Connection terminalDestination)
            : base(
                new ReverseShuntingCommand(),
                null,
                null,
                IShuntingCommandPlaceable.EPhase.Candidate,
                ReverseViewAddress)
        {
            this.terminalDestination = terminalDestination;
        }

        /// <summary>
        /// Signal-less reverse offers anchor at their terminal destination's robust cell.
        /// The frontier-anchored reverse keeps the base behaviour.
        /// </summary>
        public override Vector3 PlacingPosition
        {
            get
            {
                // A null terminal destination means the frontier constructor was used.
                if (terminalDestination == null)
                {
                    return base.PlacingPosition;
                }
                return GameBoard.ScalePoint(ServiceRouteAuthoring.RobustDestinationCell(terminalDestination), 0.5f);
            }
        }

        public override List<Node> GetVisualizationPath()
        {
            return new List<Node>();
        }
    }
}
