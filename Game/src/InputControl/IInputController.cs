using System;
using FMODUnity;
using UIElements;
using static UIElements.KeybindIcons;
using Unity.Services.Analytics;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.InputSystem.XInput;
using UnityEngine.InputSystem.UI;
using Utils;
using Object = UnityEngine.Object;

namespace InputControl
{
    /// <summary>
    /// Shared input contract covering control scheme, UI navigation, control enabling, pointer
    /// positions, modifier keys, keybind icons and rumble.
    /// </summary>
    public interface IInputController
    {
        public void SetDefaultControlScheme();

        public void SetNavigationIfActive(GameObject objectToSelect);

        public void StopNavigationInGame();

        public void AllowNavigationInGame(GameObject firstSelectableInGame);

        /// <summary>
        /// Enable and Disable members come in pairs here, for modals, controls and input fields.
        /// </summary>
        public void EnableNavigationForModal();

        public void DisableNavigationForModal();

        public void ClearLastSelected(GameObject clearSpecific);

        public void StashHighlighter();
        
        public void DisableControls(bool keepUiControls=false, bool keepUiEventControls=false);
        
        public void EnableControls();

        public void DisableControlsForInputField();

        public void EnableControlsAfterInputField();

        public Vector3 GetInteractionPositionInWorldPoint();

        public Vector3 GetPinchToZoomInteractionPositionInWorldPoint();

        public Vector2 GetInteractionPosition();

        public bool IsMouseOverUI();

        public bool SecondaryModifKeyPressed();

        /// <summary>
        /// The name is spelled PrecissionKeyPressed; implementations and callers must use it
        /// exactly as declared.
        /// </summary>
        public bool PrecissionKeyPressed();

        public bool PerpetualKeyPressed();

        /// <summary>
        /// Check whether the action's currently active bindings contain any composite bindings
        /// </summary>
        public bool ActionHasCompositeBinding(InputAction inputAction, string controlScheme = "");

        /// <summary>
        /// Check if an InputAction has a keybind for the selected control scheme
        /// </summary>
        public bool HasKeybind(InputActionReference inputActionReference, string controlScheme);

        /// <summary>
        /// For an InputAction, or an InputAction inside a binding, extract the appropriate keybind icon
        /// </summary>
        public KeybindIconSprites GetKeybindIconForAction(InputAction inputAction, out bool missingSprite,
            out string bindingName, string controlScheme = "",
            int compositeBindingIndex = 0, bool tryFallbackToGamepadIfUnbound = true,
            bool tryFallbackToKeyboardIfUnbound = true);

        public bool KeybindsShown { get; }

        public string CurrentControlScheme { get; }

        public bool NavigationHighlighterShown { get; }
        
        /// <summary>
        /// Unlike the read-only state around them, these two flags can be set by any holder of the
        /// interface.
        /// </summary>
        public bool PreventEscClosingMenu { get; set; }
        
        public bool ModalPreventingNavigation { get; set; }
        
        /// <summary>
        /// Checks if there is an active game and if the required Event System is ready to use
        /// </summary>
        public bool NavigationPossible { get; }
        
        public PlayerInput PlayerInput { get; }

        public PlayerInputController PlayerInputController { get; }

        /// <summary>
        /// Returns the game object that is (or was last) selected for keyboard/gamepad navigation.
        /// </summary>
        public GameObject LastSelected { get; }

        public LayerMask ActingLayerMask { get; }

        public int SortingLayerOver { get; }
        
        /// <summary>
        /// Takes the current position, a pointer delta and a stick value, and returns the new
        /// position instead of changing one in place.
        /// </summary>
        public Vector2 UpdateVirtualMouse(Vector2 currentPosition, Vector2 delta, Vector2 stickValue);

        /// <summary>
        /// Defaults are an intensity of 0.3 and a duration of 200, given in milliseconds as a
        /// float.
        /// </summary>
        public void VibrateController(float intensity = 0.3f, float timeMs = 200f);
    }
}
