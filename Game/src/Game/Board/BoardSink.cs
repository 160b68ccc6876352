/*
 * Board object for a sink connection. It has no tag, sits at the first end point of its
 * connection, and reports a fixed one-unit box at its position as its bounds.
 */
using System.Linq;
using Game.Hud;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board {
    public class BoardSink : BoardConnection {
        public override Tag Tag => null;

        [System.Obsolete("Done in RailroadNodePlaceable")]
        public void InitSink(Vector2 point) {
            transform.position = GameBoard.ScalePoint(point, 0.0f);
            OnPlaced();
        }

        public override Bounds GetBounds() {
            return new Bounds(transform.position, Vector3.one);
        }

        public override Vector2 GetGridPoint() {
            return Connection.EndPointGridPoints.First();
        }
    }
}
