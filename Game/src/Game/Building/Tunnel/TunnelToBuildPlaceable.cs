/*
 * Placeable for a tunnel still being planned, holding its connector bend points. It is never saved
 * and starts hidden. Show and Hide only toggle a flag read by the view.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.Tunnel
{
    public class TunnelToBuildPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        private readonly List<Vector2> tunnelConnector;

        public override bool ShouldBeSaved => false;
        public bool Hidden { get; private set; }

        /// <summary>
        /// An empty connector places the view at the origin; otherwise it uses the first point,
        /// scaled.
        /// </summary>
        public Vector3 PlacingPosition => tunnelConnector.Count == 0 ? Vector3.zero : GameBoard.ScalePoint(tunnelConnector.First());
        /// <summary>
        /// Points are scaled with a factor of 2f before the view draws them.
        /// </summary>
        public IEnumerable<Vector3> BendPointGridPoints => tunnelConnector.Select(v => GameBoard.ScalePoint(v, 2f));

        public TunnelToBuildPlaceable(List<Vector2> tunnelConnector)
            : base("Assets/Prefabs/Placeables/Building/Tunnel To Build View.prefab")
        {
            this.tunnelConnector = tunnelConnector;
            Hide();
        }

        public void Show() {
            Hidden = false;
        }

        public void Hide() {
            Hidden = true;
        }
    }
}
