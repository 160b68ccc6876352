/*
 * Focus panel for editing a shunting track's group. SetPlaceable binds the node view and fills the
 * input with the current group. SetShuntingGroup trims the input to one character and forwards a
 * change to the placeable, then listens to Input System action changes so that the next keyboard
 * action cancel ends editing. Destroy removes that listener if it is still attached.
 */
using Game.FocusViews.Placeables.Configuration;
using Game.Placeables.Items;
using UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Building.ShuntingTrack
{
    public class ShuntingTrackConfigurationView : MovableBoardPlaceable
    {
        [SerializeField] 
        private NodeConfigurationView nodeConfigurationView;
        [SerializeField]
        private CustomInputField shuntingGroupInputField;
        
        private ShuntingTrackConfigurationPlaceable shuntingTrackConfigurationPlaceable;
        /// <summary>
        /// True while OnActionChange is subscribed, so Destroy knows to unsubscribe.
        /// </summary>
        private bool listeningForDefocus;

        public override void SetPlaceable(Game.Placeables.IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            shuntingTrackConfigurationPlaceable = (ShuntingTrackConfigurationPlaceable) placeable;
            nodeConfigurationView.SetNode(shuntingTrackConfigurationPlaceable.ShuntingTrack);
            shuntingGroupInputField.InputField.text = shuntingTrackConfigurationPlaceable.ShuntingTrack.ShuntingGroup;
        }

        public void SetShuntingGroup()
        {
            // Keeps only the first character: typing "abc" leaves "a", and empty input stays
            // empty.
            shuntingGroupInputField.InputField.text =
                string.IsNullOrEmpty(shuntingGroupInputField.InputField.text)
                    ? string.Empty
                    : shuntingGroupInputField.InputField.text[0].ToString();
            if (shuntingGroupInputField.InputField.text == shuntingTrackConfigurationPlaceable.ShuntingTrack.ShuntingGroup)
                return;
            
            // An empty group is still passed on, but no defocus listener is attached for it.
            shuntingTrackConfigurationPlaceable.OnLabelChanged(shuntingGroupInputField.InputField.text);
            if (string.IsNullOrEmpty(shuntingGroupInputField.InputField.text))
                return;
            
            InputSystem.onActionChange += OnActionChange;
            listeningForDefocus = true;
        }
        
        private void OnActionChange(object actionOrMapOrAsset, InputActionChange change)
        {
            if (change != InputActionChange.ActionCanceled)
                return;

            if (actionOrMapOrAsset is not InputAction action)
                return;
            
            if (action?.activeControl == null)
                return;

            InputDevice device = action.activeControl.parent.device;
            // Cancels from the device named VirtualMouse are ignored, and of the rest only
            // keyboard cancels end the edit.
            if (device.name == "VirtualMouse")
                return;

            if (device is not Keyboard)
                return;

            // Unsubscribes first so that one keyboard cancel ends editing only once, then closes
            // and deselects the field.
            InputSystem.onActionChange -= OnActionChange;
            listeningForDefocus = false;
            shuntingGroupInputField.InputFieldEditExited();
            shuntingGroupInputField.OnDeselect();
        }

        public override void Destroy()
        {
            if (listeningForDefocus)
                InputSystem.onActionChange -= OnActionChange;
            
            base.Destroy();
        }
    }
}
