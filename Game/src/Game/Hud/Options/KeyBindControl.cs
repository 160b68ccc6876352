/*
 * Lets the player rebind one input action and keeps a button label showing that action's current
 * binding. The label is refreshed whenever the control is enabled and after a rebind completes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.Options
{
    public class KeyBindControl : MonoBehaviour
    {
        public TextMeshProUGUI ButtonText;
        public InputActionReference InputAction;

        private void OnEnable()
        {
            RebindComplete();
        }

        /// <summary>
        /// Disables the action for the rebind. On completion or cancel it disposes the operation
        /// and re-enables the action only if it was enabled before. Only completion refreshes the
        /// label.
        /// </summary>
        public void StartRebind()
        {
            var action = InputAction.action;
            // The Input System refuses to start an interactive rebind on an enabled action.
            bool wasEnabled = action.enabled;
            action.Disable();
            action.PerformInteractiveRebinding()
                .OnMatchWaitForAnother(0.1f)
                .OnComplete(operation => { operation.Dispose(); if (wasEnabled) action.Enable(); RebindComplete(); })
                .OnCancel(operation => { operation.Dispose(); if (wasEnabled) action.Enable(); })
                .Start();
        }

        /// <summary>
        /// Requires the action to resolve at least one control. The label shows the binding of the
        /// first control, without the device name.
        /// </summary>
        private void RebindComplete()
        {
            var bindingIndex = InputAction.action.GetBindingIndexForControl(InputAction.action.controls[0]);
            ButtonText.text = InputControlPath.ToHumanReadableString(InputAction.action.bindings[bindingIndex].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);
        }
    }
}
