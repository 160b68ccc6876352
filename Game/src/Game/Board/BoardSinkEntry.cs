/*
 * Board marker for a sink entry. Once placed, it turns to face the track leading into it and
 * shifts by fixed offsets along its own axes, and it does this at most once. A click only raises
 * the node-clicked event, and click effects and context actions are left empty.
 */
using System.Linq;
using Game.Context;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Board {
    public class BoardSinkEntry : BoardPoint {
        private const int PositionOffsetX = 45;
        private const int PositionOffsetY = -2;

        private bool adjusted;
        public SinkEntry SinkEntry => (SinkEntry)Node;

        [System.Obsolete("Done in RailroadNodePlaceable")]
        public void InitSinkEntry(Vector2 point) {
            transform.position = GameBoard.ScalePoint(point, 0);
            OnPlaced();
        }

        public override void OnPlaced() {
            base.OnPlaced();
            AdjustPosition();
        }

        /// <summary>
        /// Returns without setting adjusted when there is no node or only sink connections exist,
        /// so a later call can still adjust once a regular connection is added.
        /// </summary>
        public void AdjustPosition() {
            // The position of the connection added later
            if (adjusted || SinkEntry == null)
                return;

            var regularConnection = SinkEntry.Connections.FirstOrDefault(connection => connection is not Sink);
            if (regularConnection == null)
                return;

            // The rotation uses RegularConnection cast to Track, so any other connection type
            // throws.
            var track = (Track)SinkEntry.RegularConnection;
            var tf = transform;
            tf.rotation = Quaternion.Euler(new Vector3(0, 0, 90 - track.AzimuthFrom(SinkEntry)));
            var offsetX = tf.right * PositionOffsetX;
            var offsetY = tf.up * PositionOffsetY;
            // Subtracting the offsets moves the marker 45 units against its right axis and 2 units
            // along its up axis, because the Y offset is negative.
            tf.position -= offsetY + offsetX;
            adjusted = true;
        }

        /// <summary>
        /// Only recolours the sprite and does not call the base Refresh.
        /// </summary>
        public override void Refresh() {
            SpriteRenderer.color = CurrentColor;
        }

        public override Bounds GetBounds() {
            return SpriteRenderer.bounds;
        }
        
        public override bool OnPrimaryAction() {
            if (base.OnPrimaryAction()) {
                return true;
            }

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, new object[] { SinkEntry });
            return false;
        }
        
        protected override void PlayClickJuice()
        {
            //currently nothing
        }

        protected override void RegisterContextActions(PointerEventData eventData)
        {
            //nothing atm
        }
    }
}
