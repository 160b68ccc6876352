using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Railroad;
using Game.Shunting;
using Game.Shunting.GoToSignal;
using UnityEngine;

namespace Game.Maintenance.Routes
{
    /// <summary>
    /// Clickable sink button for a service loco's exit at the terminal track, placed at
    /// the track's sink entry.
    /// </summary>
    public class ServiceRouteExitSinkButtonPlaceable : ShuntingCommandPlaceable<GoToSignalShuntingCommand>
    {
        private const string ExitSinkViewAddress = "Assets/Prefabs/Placeables/Focus Views/Shunting/Exit Via Sink Shunting Command View.prefab";

        public Track TerminalTrack { get; }

        /// <summary>
        /// This button has no frontier and no next signal; its position comes only from the
        /// terminal track.
        /// </summary>
        public ServiceRouteExitSinkButtonPlaceable(Track terminalTrack)
            : base(
                new GoToSignalShuntingCommand(nextSignal: null),
                null,
                null,
                IShuntingCommandPlaceable.EPhase.Candidate,
                ExitSinkViewAddress)
        {
            TerminalTrack = terminalTrack;
        }

        public override Vector3 PlacingPosition
        {
            get
            {
                // The first SinkEntry among the track's end points wins; a null track also yields
                // no sink.
                SinkEntry sink = TerminalTrack?.EndPoints.OfType<SinkEntry>().FirstOrDefault();
                if (sink == null)
                {
                    // No sink on the track: place the button at the robust destination cell.
                    return GameBoard.ScalePoint(ServiceRouteAuthoring.RobustDestinationCell(TerminalTrack), 0.5f);
                }
                // Scaling by 0.5 puts the grid point into the same board space the other
                // service-route buttons use.
                return GameBoard.ScalePoint(sink.GridPoint, 0.5f);
            }
        }

        public override List<Node> GetVisualizationPath()
        {
            return new List<Node>();
        }
    }
}
