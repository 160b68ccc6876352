/*
 * Generic board view for a connection's entry point, drawn as a sprite tinted with the node's
 * current colour. Ghost state keeps the base colouring, LOD level 2 adds a fixed colour
 * adjustment, and bounds come from the sprite.
 */
using UnityEngine;
using Utils;

namespace Game.Board
{
    public class BoardConnectionEntry<T> : BoardPoint where T : Railroad.Point
    {
        protected T ConnectionEntry => (T) Node;

        public override Vector3 PlacingOffset => new Vector3(0, 0, -0.15f);

        [System.Obsolete("Done in RailroadNodePlaceable")]
        public void Init(Vector2 point)
        {
            transform.position = GameBoard.ScalePoint(point, 0.15f);
            OnPlaced();
        }

        public override void Refresh()
        {
            base.Refresh();

            if (State == VisualState.Ghost)
            {
                return;
            }

            if (LODLevel == 2)
                SpriteRenderer.color = CurrentColor + Colors.Lod2Adjustment;
            else
            {
                SpriteRenderer.color = CurrentColor;
            }
        }

        public override Bounds GetBounds() => SpriteRenderer.bounds;
    }
}
