/*
 * Switches the player's UI pointer between the hardware mouse and a gamepad-driven virtual cursor.
 * Control-scheme and menu-visibility events recompute whether the gamepad is active and call
 * SetCursorVisibility, mostly only when that state changes. SetCursorVisibility pairs or unpairs
 * the virtual mouse with the PlayerInput user and carries the pointer position across by warping.
 * Update keeps an enabled virtual cursor on screen. TransitioningFromVirtualCursor stays true for
 * one frame after each hide. Awake needs Game.Context dependencies to exist already, because it
 * subscribes to their events.
 */
using System.Collections;
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.UI;
using UnityEngine.InputSystem.Users;
using UnityEngine.UIElements;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;

using Input = UnityEngine.Input;
using Image = UnityEngine.UI.Image;

namespace InputControl
{
    [RequireComponent(typeof(PlayerInput))]
    public class PlayerInputController : MonoBehaviour
    {
        public MyVirtualMouseInput VirtualCursor;
        public RectTransform CursorTransform;

        /// <summary>
        /// When set, Update pulls a virtual cursor that has left the screen back inside it.
        /// </summary>
        [SerializeField] bool keepCursorWithinBounds;
        /// <summary>
        /// Set on every hide and cleared one frame later by FinishTransitionFromVirtualCursor.
        /// </summary>
        bool transitioningFromVirtualCursor;
        bool virtualMouseDisabledByNavigation;
        bool wasGamepadActive;
        bool isGamepadActive;
        /// <summary>
        /// Mirrors the last value passed to SetCursorVisibility, so it is true only while the
        /// virtual cursor is shown.
        /// </summary>
        bool virtualMouseEnabled;
        PlayerInput playerInput;
        Vector2 virtualCursorPosition;
        Vector2 modifiedPosition;
        /// <summary>
        /// A cursor more than BorderMargin pixels past an edge is placed BorderMargin +
        /// WarpDistance pixels inside it, for example x = -15 becomes 11.
        /// </summary>
        const float BorderMargin = 10f;
        const float WarpDistance = 1f;

        public bool VirtualMouseDisabledByNavigation
        {
            get => virtualMouseDisabledByNavigation;
            set
            {
                // The early return avoids repeated visibility changes and warps when the same
                // value is assigned again.
                if (value == virtualMouseDisabledByNavigation) return;
                virtualMouseDisabledByNavigation = value;
                Debug.LogWarning("Virtual cursor disabled by navigation " + value);
                // Reapplies visibility with the current gamepad state, so enabling navigation
                // hides the virtual cursor and disabling it shows the cursor again if the gamepad
                // is active.
                SetCursorVisibility(isGamepadActive);
            }
        }
        public bool TransitioningFromVirtualCursor => transitioningFromVirtualCursor;

        void Awake()
        {
            if (playerInput == null) playerInput = GetComponent<PlayerInput>();

            Game.Context.Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnCurrentControlSchemeChanged;
            Game.Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged += OnGameMenuVisibilityChanged;
            Game.Context.Ctx.Deps.EventManager.GameMenuVisibilityChanged += OnGameMenuVisibilityChanged;

            playerInput.camera = Game.Context.Ctx.Deps.MainCamera;
            Canvas canvas = GetComponentInChildren<Canvas>();
            canvas.worldCamera = Game.Context.Ctx.Deps.MainCamera;
            canvas.sortingLayerName = "Over";

            // Starts hidden; virtualMouseEnabled is still false, so the hardware mouse is not
            // warped here.
            SetCursorVisibility(false);
        }

        void OnDestroy()
        {
            if (playerInput == null) return;
            
            Game.Context.Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnCurrentControlSchemeChanged;
            Game.Context.Ctx.Deps.EventManager.MainMenuVisibilityChanged -= OnGameMenuVisibilityChanged;
            Game.Context.Ctx.Deps.EventManager.GameMenuVisibilityChanged -= OnGameMenuVisibilityChanged;
        }

        void OnCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme)
        {
            if (Game.Context.Ctx.Deps.MenuController == null) return;
            
            // The gamepad counts as active only while the menu controller has not disabled camera
            // controls.
            isGamepadActive = currentControlScheme == "Gamepad" && !Game.Context.Ctx.Deps.MenuController.DisableCameraControls;

            if (wasGamepadActive != isGamepadActive)
            {
                SetCursorVisibility(isGamepadActive);
            }
            wasGamepadActive = isGamepadActive;
        }

        /// <summary>
        /// Opening a menu hides the virtual cursor; closing one re-reads the current scheme.
        /// </summary>
        void OnGameMenuVisibilityChanged(bool shown)
        {
            if (shown && isGamepadActive)
            {
                // Records the prior state so closing the menu can compare against it.
                wasGamepadActive = isGamepadActive;
                isGamepadActive = false;

                SetCursorVisibility(isGamepadActive);

                // Needed to prevent default control scheme taking precedence
                if (wasGamepadActive)
                {
                    StartCoroutine(SetControlSchemeLate());
                }
            }
            else if (!shown)
            {
                // Unlike the scheme handler, this check ignores DisableCameraControls.
                isGamepadActive = Game.Context.Ctx.Deps.InputController.CurrentControlScheme == "Gamepad";

                if (wasGamepadActive != isGamepadActive)
                {
                    SetCursorVisibility(isGamepadActive);
                }
                wasGamepadActive = isGamepadActive;
            }
        }

        IEnumerator SetControlSchemeLate()
        {
            // Waits two frames before restoring the default control scheme.
            yield return null;
            yield return null;
            Game.Context.Ctx.Deps.InputController.SetDefaultControlScheme();
        }

        void Update()
        {
            // Skips clamping while the application is unfocused.
            if (!Application.isFocused) return;
            
            if (virtualMouseEnabled && !virtualMouseDisabledByNavigation && keepCursorWithinBounds)
            {
                // On a 1920-pixel-wide screen, x = 1915 exceeds 1910, so it becomes 1909.
                virtualCursorPosition = VirtualCursor.virtualMouse.position.ReadValue();
                modifiedPosition = virtualCursorPosition;
                
                // Left Border
                if (virtualCursorPosition.x < -BorderMargin)
                {
                    modifiedPosition.x = BorderMargin + WarpDistance;
                }

                // Right Border
                if (virtualCursorPosition.x > Screen.width - BorderMargin)
                {
                    modifiedPosition.x = Screen.width - BorderMargin - WarpDistance;
                }
                
                // Bottom Border
                if (virtualCursorPosition.y < -BorderMargin)
                {
                    modifiedPosition.y = BorderMargin + WarpDistance;
                }
                
                // Top Border
                if (virtualCursorPosition.y > Screen.height - BorderMargin)
                {
                    modifiedPosition.y = Screen.height - BorderMargin - WarpDistance;
                }
                
                // State is written only when a coordinate was clamped.
                if (modifiedPosition != virtualCursorPosition)
                {
                    // Writes the clamped position straight into the virtual mouse's device state.
                    InputState.Change(VirtualCursor.virtualMouse.position, modifiedPosition);
                }
            }
        }

        /// <summary>
        /// The parameter shadows the field of the same name; callers pass the desired shown state.
        /// </summary>
        void SetCursorVisibility(bool isGamepadActive)
        {
            if (isGamepadActive && !VirtualMouseDisabledByNavigation)
            {
                CursorTransform.gameObject.SetActive(true);
                if (Mouse.current != null)
                {
                    // The virtual cursor starts where the hardware mouse is.
                    CursorTransform.anchoredPosition = Mouse.current.position.ReadValue();
                }
                VirtualCursor.gameObject.SetActive(true);
                
                // Pairing lets this player's actions receive input from the virtual mouse.
                InputUser.PerformPairingWithDevice(VirtualCursor.virtualMouse, playerInput.user);
                VirtualCursor.virtualMouse.WarpCursorPosition(CursorTransform.anchoredPosition);
            }
            else
            {
                transitioningFromVirtualCursor = true;
            
                CursorTransform.gameObject.SetActive(false);
                // The device can be null, so unpairing is skipped in that case.
                if (VirtualCursor.virtualMouse != null)
                {
                    playerInput.user.UnpairDevice(VirtualCursor.virtualMouse);
                }
            
                VirtualCursor.gameObject.SetActive(false);

                if (Mouse.current != null && virtualMouseEnabled)  // warping cursor when we only want to move the resting spot
                {
                    // Moves the hardware mouse to the virtual cursor's spot unless the main menu
                    // or system upgrades are shown while the scheme is still Gamepad.
                    if ((!Game.Context.Ctx.Deps.MenuController.MainMenuShown &&
                        !Game.Context.Ctx.Deps.MenuController.SystemUpgradesShown) ||
                        Game.Context.Ctx.Deps.InputController.CurrentControlScheme != "Gamepad")
                    {
                        Mouse.current.WarpCursorPosition(CursorTransform.anchoredPosition);
                    }
                }
            
                StartCoroutine(FinishTransitionFromVirtualCursor());
            }

            // Updated after both branches, so the hide branch still sees the previous value when
            // it decides whether to warp.
            virtualMouseEnabled = isGamepadActive;
        }

        IEnumerator FinishTransitionFromVirtualCursor()
        {
            // Keeps the transition flag set for exactly one frame.
            yield return null;
            transitioningFromVirtualCursor = false;
        }
    }
}
