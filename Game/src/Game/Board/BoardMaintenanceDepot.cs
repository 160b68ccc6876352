/*
 * Mirrors this board stub's visual state onto the board object of the depot's entry, so placing or
 * refreshing the stub updates how the entry looks. While the stub's node is still under
 * construction, the entry's sprite takes the stub's current color, with an extra adjustment added
 * at LOD level 2.
 */
#nullable enable

using Game.Building.Waypoint;
using Game.Railroad;
using UnityEngine;

namespace Game.Board {
    public class BoardMaintenanceDepot : BoardConnectionStub<Game.MaintenanceDepot> {
        private Game.MaintenanceDepot? Depot => this.TConnection;

        public override void OnPlaced() {
            base.OnPlaced();
            this.Refresh();
        }

        public override void Refresh() {
            // Returns early when the depot, its entry or that entry's board object is missing.
            if (this.Depot?.Entry?.BoardMaintenanceDepotEntry == null) {
                return;
            }
            var entry = this.Depot.Entry.BoardMaintenanceDepotEntry;
            entry.State = this.State;
            entry.Refresh();

            var node = this.Node;
            // Ghost-state entries keep the color from their own Refresh. Only a node under
            // construction overrides the color.
            if (node != null && node.IsConstructionInProgress && entry.State != VisualState.Ghost && entry.SpriteRenderer != null) {
                entry.SpriteRenderer.color = entry.LODLevel == 2 ? this.CurrentColor + this.Colors.Lod2Adjustment : this.CurrentColor;
            }
        }

        public override Bounds GetBounds() {
            var bounds = base.GetBounds();
            // Unity's Bounds.Expand grows the size, so the box gains 64 units in width and height,
            // 32 on each side, and nothing in depth.
            bounds.Expand(new Vector3(64f, 64f));
            return bounds;
        }
    }
}
