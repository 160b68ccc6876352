/*
 * Base for connection views drawn as a single stub. The title panel serves as the tag, bounds are
 * a 1x1x1 box at the object's position, and the grid point is the connection's first end point.
 */
using DG.Tweening;
using Game.Hud;
using UnityEngine;

namespace Game.Board
{
    public abstract class BoardConnectionStub<T> : BoardConnection where T : Railroad.Connection
    {
        public TitlePanel TagTitlePanel;
        protected T TConnection => (T) Node;

        public override Tag Tag => TagTitlePanel;

        [System.Obsolete("Done in RailroadNodePlaceable")]
        public void Init(Vector2 point)
        {
            transform.position = GameBoard.ScalePoint(point, 0);
            OnPlaced();
        }

        public override Bounds GetBounds() => new Bounds(transform.position, Vector3.one);

        public override Vector2 GetGridPoint()
        {
            return TConnection.EndPointGridPoints[0];
        }
    }
}
