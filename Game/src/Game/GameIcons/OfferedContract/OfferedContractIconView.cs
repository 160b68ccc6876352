/*
 * Renders an OfferedContractIconPlaceable and turns pointer and action input into contract
 * operations. SetPlaceable hides title and details, plays the appear sound and sets the border
 * colour once. Update destroys or hides the icon as the placeable requires and slides it only
 * along x, either to its group offset when visible or back to the anchor when collapsed. Pointer
 * exit is forwarded to the placeable. The secondary action rejects the contract and plays the
 * decline sound.
 */
using Game.Context;
using Game.Contract;
using Game.GameIcons;
using Game.Hud;
using Game.Placeables;
using Utils;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.GameIcons.OfferedContract
{
    using Time = UnityEngine.Time;

    /// <summary>
    ///     Prefab with Offered Contract Icon / handles interaction.
    /// </summary>
    public class OfferedContractIconView : GameIcon
    {
        /// <summary>
        ///     The last position (cached for performance).
        /// </summary>
        private Vector3 lastPlacingPosition;

        /// <summary>
        /// Null until SetPlaceable runs. Update returns early while it is null.
        /// </summary>
        private OfferedContractIconPlaceable? offeredContractIconPlaceable;

        [Header("Audio")]
        [SerializeField]
        protected StudioEventEmitter declineSound;

        [SerializeField]
        protected EventReference appearSound;

        /// <summary>
        ///     Sets the placeable .
        /// </summary>
        /// <param name="placeable">The placeable.</param>
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            offeredContractIconPlaceable = (OfferedContractIconPlaceable)placeable;
            // Offered icons never show a title or details on the icon itself.
            HasToHideDetails = true;
            HasToHideTitle = true;
            FMODUnity.RuntimeManager.PlayOneShot(appearSound, transform.position);
            // The border is set once here, because Update never refreshes colours.
            border.color = offeredContractIconPlaceable.BorderColor;
        }

        /// <summary>
        ///     Frame update.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (offeredContractIconPlaceable == null) return;
            if (offeredContractIconPlaceable.HasToBeDestroyed)
            {
                offeredContractIconPlaceable.Destroy();
                return;
            }
            // Hides everything and skips movement for this frame.
            if (offeredContractIconPlaceable.IsHidden)
            {
                HideVisually(true);
                return;
            }

            var trans = transform;
            // A new anchor makes the icon jump there before it slides out to its offset.
            if (lastPlacingPosition != offeredContractIconPlaceable.PlacingPosition)
            {
                lastPlacingPosition = offeredContractIconPlaceable.PlacingPosition;
                trans.position = lastPlacingPosition;
            }


            if (offeredContractIconPlaceable.Visible) // Move down and show
            {
                ShowVisually();
                // Only x is compared, after truncating to int. For x 10.9 against a target of
                // 12.2, 10 vs 12 differs by 2, so the icon lerps. For x 11.2, 11 vs 12 differs by
                // 1, so it snaps.
                if (Mathf.Abs((int)trans.position.x -
                              (int)(offeredContractIconPlaceable.PlacingPosition.x +
                                    offeredContractIconPlaceable.OffsetInGroup.x)) > 1) // Move down and show
                {
                    var position = trans.position;
                    // Only x is interpolated; y and z keep their current values.
                    trans.position = new Vector3(Mathf.Lerp(position.x,
                        offeredContractIconPlaceable.PlacingPosition.x + offeredContractIconPlaceable.OffsetInGroup.x,
                        15 * Time.deltaTime), position.y, position.z);
                    // The collider is off while the icon slides, so it takes no pointer events
                    // mid-move.
                    collider.enabled = false;
                }
                else
                {
                    trans.position = offeredContractIconPlaceable.PlacingPosition +
                                     offeredContractIconPlaceable.OffsetInGroup;
                }
            }
            else if (Mathf.Abs((int)trans.position.x - (int)offeredContractIconPlaceable.PlacingPosition.x) >
                     1) // Move up and hide
            {
                var position = trans.position;
                trans.position = new Vector3(Mathf.Lerp(position.x, offeredContractIconPlaceable.PlacingPosition.x,
                    15 * Time.deltaTime), position.y, position.z);
                collider.enabled = false;
                // While collapsing, the negative order puts the icon behind the shown ones.
                SortingGroup.sortingOrder = -offeredContractIconPlaceable.SortingOrderByIndexInGroup;
            }
            else
            {
                trans.position = offeredContractIconPlaceable.PlacingPosition;
                // Once within range of the anchor, the icon settles and hides without hiding
                // everything.
                HideVisually(false);
            }
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);
            // Forwards the exit so the placeable removes its panels and schedules the group check.
            offeredContractIconPlaceable.OnPointerExit();
        }

        public override bool OnPrimaryAction()
        {
            // Clears the hover panels before the base primary action runs.
            OnPointerExit(null);
            return base.OnPrimaryAction();
        }

        public override bool OnSecondaryAction()
        {
            base.OnSecondaryAction();
            // Rejects the contract and plays the decline sound, always reporting the action as
            // handled.
            Ctx.Deps.ContractController.Reject(offeredContractIconPlaceable.Contract);
            declineSound.Play();
            return true;
        }
    }
}
