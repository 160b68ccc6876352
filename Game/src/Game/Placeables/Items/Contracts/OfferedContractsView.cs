/*
 * Shows icon ghosts for the contract slots of an offered-contracts placeable while it is hovered.
 * Update runs each frame while the placeable is active: it keeps the ghost holder at the
 * placeable's requested position and refreshes the ghosts only when HasToRefresh reports a change.
 * The ghost pool grows lazily up to MaxContractsNumber on hover and never shrinks.
 */
using System.Collections.Generic;
using Game.Building.Office;
using Game.GameIcons.OfferedContract;
using UnityEngine;

namespace Game.Placeables.Items.Contracts {
    public class OfferedContractsView : BoardPlaceable {
        [SerializeField] private Transform holder;
        [SerializeField] private GameObject offeredContractIconGhostPrefab;

        private readonly List<OfferedContractIconGhost> contractIconGhosts
            = new List<OfferedContractIconGhost>();

        private OfferedContractsPlaceable offeredContractsPlaceable;
        private bool lastHoverState;
        private int lastContractsNumber;

        private int ExistGhostsNumber => contractIconGhosts.Count;
        private int MaxContractsNumber => offeredContractsPlaceable.MaxContractsNumber;

        /// <summary>
        /// This getter has side effects because it updates the last-seen hover state and contract
        /// count, so each frame should read it once. Count changes are tracked only while hovered.
        /// </summary>
        private bool HasToRefresh {
            get {
                if (offeredContractsPlaceable.IsHovered != lastHoverState) {
                    lastHoverState = offeredContractsPlaceable.IsHovered;
                    return true;
                }

                if (offeredContractsPlaceable.IsHovered &&
                    lastContractsNumber != offeredContractsPlaceable.ContractsNumber) {
                    lastContractsNumber = offeredContractsPlaceable.ContractsNumber;
                    lastHoverState = offeredContractsPlaceable.IsHovered;
                    return true;
                }

                return false;
            }
        }

        public override void SetPlaceable(IPlaceable placeable) {
            base.SetPlaceable(placeable);

            // The cast yields null for other placeable types, and Update then does nothing.
            offeredContractsPlaceable = placeable as OfferedContractsPlaceable;
        }

        private void Update() {
            if (offeredContractsPlaceable is not { Active: true }) {
                return;
            }

            if (offeredContractsPlaceable.IsHovered) {
                // Falls back to this view's own position when the placeable supplies no holder
                // position.
                holder.position = offeredContractsPlaceable.GhostsHolderPosition ?? transform.position;
            }

            if (!HasToRefresh) {
                return;
            }

            RefreshGhosts();
        }

        private void CreateContractIconGhosts() {
            // Creates only the missing ghosts. If the pool is already at or above the maximum, the
            // difference is zero or less and the loop does not run.
            var numberOfNewGhosts = MaxContractsNumber - ExistGhostsNumber;
            for (int ghostIndex = 0; ghostIndex < numberOfNewGhosts; ghostIndex++) {
                var ghost = Instantiate(offeredContractIconGhostPrefab, holder);
                contractIconGhosts.Add(ghost.GetComponent<OfferedContractIconGhost>());
            }
        }

        private void RefreshGhosts() {
            if (!offeredContractsPlaceable.IsHovered) {
                // When not hovered, every ghost is hidden, with true passed for ghosts at or
                // beyond the current contract count.
                for (int ghostIndex = 0; ghostIndex < contractIconGhosts.Count; ghostIndex++) {
                    contractIconGhosts[ghostIndex].Hide(
                        ghostIndex >= offeredContractsPlaceable.ContractsNumber);
                }

                return;
            }

            if (MaxContractsNumber > ExistGhostsNumber) {
                CreateContractIconGhosts();
            }

            // Filled slots are hidden and free slots are shown. For example, with a maximum of 3
            // and 1 contract, ghost 0 is hidden and ghosts 1 and 2 are shown.
            for (int ghostIndex = 0; ghostIndex < contractIconGhosts.Count; ghostIndex++) {
                if (ghostIndex < offeredContractsPlaceable.ContractsNumber) {
                    contractIconGhosts[ghostIndex].Hide(false);
                    continue;
                }

                contractIconGhosts[ghostIndex].Show();
            }
        }
    }
}
