/*
 * Places the scene object for a railroad node at the node's grid position and links the node to
 * the object's BoardNode component.
 */
using System;
using System.Threading.Tasks;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Board
{
    public class RailroadNodePlaceable : ModelObjectPlaceable<Node>
    {
        public override Vector3 PlacingPosition
        {
            get
            {
                // Points use their own grid point and connections use their first endpoint; with
                // no default arm, any other Node kind throws.
                var point = modelObject switch
                {
                    Point p => p.GridPoint,
                    Connection c => c.EndPointGridPoints[0]
                };

                return GameBoard.ScalePoint(point);
            }
        }

        public Node Node => modelObject;

        public RailroadNodePlaceable(Node node, string address) : base(node, address)
        {
        }
        private BoardNode boardNode;
        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            if (boardNode == null)
            {
                boardNode = gameObject.GetComponent<BoardNode>();
            }


            position += boardNode.PlacingOffset;

            base.PlaceObject(gameObject, position, inBuildMode);

            boardNode.OnPlaced();
        }

        public override async Task<GameObject> GetGameObjectAsync(Transform parent)
        {
            var g = await base.GetGameObjectAsync(parent);
            boardNode = g.GetComponent<BoardNode>();
            return g;
        }

        /// <summary>
        /// BoardNode is cached on first placement or by GetGameObjectAsync, and this copies the
        /// cached value, so it must run after one of them.
        /// </summary>
        protected override void Interlink()
        {
            modelObject.BoardNode = boardNode;
        }
    }
}
