/*
 * Binds to a custom contract icon placeable in SetPlaceable, then follows its state every frame in
 * Update: it destroys the placeable when flagged, hides while it is hidden, and otherwise slides
 * horizontally to the expanded spot (placing position plus group offset) when visible, or back to
 * the stacked spot when not. Update does nothing until a placeable is bound. Pointer exit and both
 * actions pass hover clearing on to the placeable. The secondary action opens the configuration of
 * the scheduler office that holds the contract.
 */
using Game.Building.SchedulerOffice.FocusView;
using Game.Building.SchedulerOffice;
using Game.Context;
using Game.FocusViews;
using Game.Placeables;
using FMODUnity;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.GameIcons.CustomContract {
    using Time = UnityEngine.Time;

    /// <summary>
    /// View that moves its icon between the stacked spot and the expanded offset.
    /// </summary>
    public class CustomContractIconView : GameIcon {
        /// <summary>
        /// Holds the last placing position applied, so the icon is teleported only when that
        /// position changes, not on every frame.
        /// </summary>
        private Vector3 lastPlacingPosition;
        private CustomContractIconPlaceable CustomContractIconPlaceable;
        
        [Header("Audio")]
        [SerializeField]
        protected StudioEventEmitter declineSound;
        [SerializeField]
        protected EventReference appearSound;
        
        public override void SetPlaceable(IPlaceable placeable) {
            base.SetPlaceable(placeable);
            // The explicit cast throws if any other placeable type is bound to this view.
            CustomContractIconPlaceable = (CustomContractIconPlaceable) placeable;
            HasToHideDetails = true;
            HasToHideTitle = true;
            // The appear sound plays each time a placeable is bound.
            RuntimeManager.PlayOneShot(appearSound, transform.position);
            border.color = CustomContractIconPlaceable.BorderColor;
        }

        protected override void Update() {
            base.Update();
            if (CustomContractIconPlaceable == null) return;
            if (CustomContractIconPlaceable.HasToBeDestroyed) {
                CustomContractIconPlaceable.Destroy();
                return;
            }
            if (CustomContractIconPlaceable.IsHidden) {
                HideVisually(true);
                return;
            }
            Transform transform = base.transform;
            // A new placing position moves the icon straight to the stacked spot; the easing below
            // then slides it out to the group offset when visible.
            if (lastPlacingPosition != CustomContractIconPlaceable.PlacingPosition) {
                lastPlacingPosition = CustomContractIconPlaceable.PlacingPosition;
                transform.position = lastPlacingPosition;
            }
            if (CustomContractIconPlaceable.Visible) {
                ShowVisually();
                // Positions are truncated to whole units, so the icon eases until within one unit
                // and then snaps; the collider is off while moving so it can't be hovered
                // mid-slide.
                if (Mathf.Abs((int)transform.position.x - (int)(CustomContractIconPlaceable.PlacingPosition.x + CustomContractIconPlaceable.OffsetInGroup.x)) > 1) {
                    Vector3 position = transform.position;
                    // The lerp factor is 15 × deltaTime: at 60 fps it is 0.25, so a 100-unit gap
                    // shrinks to 75 after one frame.
                    transform.position = new Vector3(Mathf.Lerp(position.x, CustomContractIconPlaceable.PlacingPosition.x + CustomContractIconPlaceable.OffsetInGroup.x, 15f * Time.deltaTime), position.y, position.z);
                    collider.enabled = false;
                    return;
                }
                transform.position = CustomContractIconPlaceable.PlacingPosition + CustomContractIconPlaceable.OffsetInGroup;
                return;
            }
            if (Mathf.Abs((int)transform.position.x - (int)CustomContractIconPlaceable.PlacingPosition.x) > 1) {
                Vector3 position = transform.position;
                transform.position = new Vector3(Mathf.Lerp(position.x, CustomContractIconPlaceable.PlacingPosition.x, 15f * Time.deltaTime), position.y, position.z);
                collider.enabled = false;
                // Collapsed icons sort by negative index so lower indexes draw on top.
                SortingGroup.sortingOrder = -CustomContractIconPlaceable.SortingOrderByIndexInGroup;
                return;
            }
            // Once the slide back ends, the icon rests exactly on the stacked spot and is hidden.
            transform.position = CustomContractIconPlaceable.PlacingPosition;
            HideVisually();
        }

        protected override void ShowVisually() {
            base.ShowVisually();
            background.color = CustomContractIconPlaceable.Background;
            border.color = CustomContractIconPlaceable.BorderColor;
        }

        public override void OnPointerExit(PointerEventData eventData) {
            base.OnPointerExit(eventData);
            // The view's own hover handling runs first, then the placeable clears its hover state.
            CustomContractIconPlaceable.OnPointerExit();
        }

        public override bool OnPrimaryAction() {
            // Clears hover state before the primary action runs.
            OnPointerExit(null);
            return base.OnPrimaryAction();
        }

        public override bool OnSecondaryAction() {
            base.OnSecondaryAction();
            // The office is found through the placeable's Office lookup, which needs exactly one
            // scheduler office to hold this contract.
            Ctx.Deps.FocusViewController.ShowView(new SchedulerOfficeConfigurationFocusView(), CustomContractIconPlaceable.Office);
            // Only the placeable's exit runs here, not the view's own OnPointerExit.
            CustomContractIconPlaceable.OnPointerExit();
            // Reports the action as handled whatever the base call returned.
            return true;
        }
    }
}
