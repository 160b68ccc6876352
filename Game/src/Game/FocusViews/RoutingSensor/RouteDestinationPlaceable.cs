/*
 * Models one destination marker in the routing sensor focus view. It is built from a Connection
 * and an optional Path, and it works out where on the grid the marker sits and whether the
 * destination can be reached. The view's clicks and pointer events go to caller-supplied
 * delegates, each of which receives the Connection. The view is loaded from a fixed prefab address
 * on the canvas and placed at PlacingPosition.
 */
using System.Linq;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.FocusViews.RoutingSensor
{
    public class RouteDestinationPlaceable : AddressablePlaceable, IAutoPositionPlaceable, IFocusViewCollisionStaticPlaceable
    {
        private bool addingStations;
        /// <summary>
        /// Grid coordinates; PlacingPosition scales this point to the board.
        /// </summary>
        public readonly Vector2 DestinationPoint;

        private readonly ClickHandler onClick;
        private readonly RemoveHandler removeHandler;
        private readonly DestinationPointerEnterHandler enterHandler;
        private readonly DestinationPointerExitHandler exitHandler;
        public override bool UsingCanvas => true;

        public Vector3 PlacingPosition => GameBoard.ScalePoint(DestinationPoint, 0);
        public bool Reachable { get; private set; }
        public bool AddingStations
        {
            get => addingStations;
            // The setter calls Refresh so the view's toggle follows the new value right away.
            set
            {
                addingStations = value;
                Refresh();
            }
        }

        public Connection Connection { get; }

        public RouteDestinationPlaceable(
            Connection destination,
            Path path,
            ClickHandler onClick,
            RemoveHandler removeHandler,
            DestinationPointerEnterHandler enterHandler = null,
            DestinationPointerExitHandler exitHandler = null
        ) : base(
            "Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Route Destination View.prefab"
        )
        {
            Connection = destination;

            if(destination is ISpotConnection spotConnection)
            {
                // Spot connections put the marker half a unit above the spot, e.g. a spot at (4,
                // 2) gives (4, 2.5).
                DestinationPoint = spotConnection.SpotGridPoint + Vector2.up * 0.5f;
            }
            else
            {
                // With a path, the first endpoint not on the path's route is chosen; LINQ's First
                // throws if every endpoint is on the route. Without a path, the first endpoint
                // grid point is used.
                DestinationPoint = path != null
                    ? destination.EndPoints.First(point => !path.Route.Contains(point)).GridPoint
                    : destination.EndPointGridPoints[0];
            }

            // A destination counts as reachable exactly when a path was supplied.
            Reachable = path != null;
            this.onClick = onClick;
            this.removeHandler = removeHandler;
            this.enterHandler = enterHandler;
            this.exitHandler = exitHandler;
        }

        public void AddClicked(bool isOn)
        {
            // onClick is invoked without a null check, so callers must supply it. The other three
            // handlers are optional and are skipped when null.
            onClick(Connection, isOn);
        }

        public void RemoveClicked()
        {
            removeHandler?.Invoke(Connection);
        }

        public void HighlightPath()
        {
            enterHandler?.Invoke(Connection);
        }

        public void ClearHighlight()
        {
            exitHandler?.Invoke(Connection);
        }

        public delegate void RemoveHandler(Connection connection);

        public delegate void ClickHandler(Connection connection, bool isOn);

        public delegate void DestinationPointerEnterHandler(Connection connection);

        public delegate void DestinationPointerExitHandler(Connection connection);
    }
}
