/*
 * Routes player input into board interactions, menu navigation and control-scheme tracking for a
 * scene-level controller. Input System callbacks subscribed in OnEnable drive most of the work.
 * Clicks raycast the board under the pointer or virtual cursor and hand the hit IInteractable its
 * primary, secondary or configure action, falling back to selection, construction-tool or menu
 * handling when nothing is hit, while the close action unwinds open dialogs and panels in a fixed
 * priority order. Device activity seen through InputSystem.onActionChange switches PlayerInput's
 * control scheme and broadcasts the change, which decides whether the navigation highlighter and
 * binding hints show. Gamepad navigation remembers LastSelected and per-context first objects and
 * applies selections one frame late through coroutines, only while NavigationPossible holds.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Game;
using Game.Board;
using Game.Building;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.InGame.PanelControllers;
using Game.Hud.MainMenu.Pages;
using UIElements;
using Utils;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.Serialization;
using UnityEngine.UI;
using UnityEngine.UIElements;
using KeybindIcons = UIElements.KeybindIcons;

namespace InputControl
{
    /// <summary>
    /// A fully featured input controller class
    /// </summary>
    public class InputController : AbstractController, IInputController
    {
        public const float DiamondsOverRadius = 150f;

        public const int NodeStickResistance = 500;

        public BoardCamera BoardCamera;

        public KeybindIcons KeybindIcons;
        /// <summary>
        /// Whether binding hint icons are shown; every change here is paired with
        /// TriggerBindingVisibilityChanged so listeners stay in step.
        /// </summary>
        public bool KeybindsShown { get; private set; }
        /// <summary>
        /// When true, EscCanCloseMainMenu refuses to close the main menu; selecting null through
        /// SetActiveNavigationObject resets it to false.
        /// </summary>
        public bool PreventEscClosingMenu { get; set; }

        /// <summary>
        /// Both references must be assigned in the inspector: OnEnable and SetDefaultControlScheme
        /// use playerInput, and navigation and click handling use playerInputController, with no
        /// null checks.
        /// </summary>
        [SerializeField] PlayerInput playerInput;
        [SerializeField] PlayerInputController playerInputController;

        public PlayerInput PlayerInput { get { return playerInput; } }
        public PlayerInputController PlayerInputController { get { return playerInputController; } }

        [SerializeField] FMODUnity.EventReference nothingClickedSound;
        [SerializeField] FMODUnity.EventReference configureSound;

        /// <summary>
        /// Built from layer names in OnEnable, so raycasts depend on those layers existing in the
        /// project's layer settings.
        /// </summary>
        LayerMask activeBoardLayerMask;
        LayerMask precisionLayerMask;
        LayerMask uiLayer;

        /// <summary>
        /// Layer mask used for board raycasts, depending on the precision key state.
        /// </summary>
        public LayerMask ActingLayerMask => precisionKeyPressed ? precisionLayerMask : activeBoardLayerMask;

        /// <summary>
        /// Holds the most recent board raycast from RaycastForInteractable; it is overwritten on
        /// every click.
        /// </summary>
        RaycastHit2D hit;

        InputActions inputActions;

        /// <summary>
        /// Snapshots of modifier keys taken once per frame in Update; the accessor methods return
        /// these cached values rather than polling the actions.
        /// </summary>
        bool precisionKeyPressed;
        bool secondaryModifKeyPressed;
        bool perpetualKeyPressed;

        /// <summary>
        /// Backing field for ModalPreventingNavigation; NavigationPossible is false whenever it is
        /// set.
        /// </summary>
        bool modalPreventingNavigation = false;

        /// <summary>
        /// Returns whether a modal is preventing navigation. Setting it clears the active navigation object.
        /// </summary>
        public bool ModalPreventingNavigation
        {
            get => modalPreventingNavigation;
            set
            {
                // Selecting null schedules a deselect on the next frame and resets
                // PreventEscClosingMenu, so toggling the modal flag always drops the current
                // navigation target.
                modalPreventingNavigation = value;
                SetActiveNavigationObject(null);
            }
        }

        /// <summary>
        /// Tracks whether gamepad-style navigation is visually active; SetNavigationIfActive uses
        /// it to decide between selecting immediately and only remembering the target.
        /// </summary>
        public bool NavigationHighlighterShown { get; private set; }

        // The first object selected in the Main Menu
        [SerializeField]
        GameObject firstSelectedInMenu;

        // The first object selected when entering the world of game
        GameObject firstSelectedInGame;

        [SerializeField] NavigationHighlighter navigationHighlighter;

        /// <summary>
        /// Set by EnableNavigationForModal so a modal can allow navigation in game even without a
        /// firstSelectedInGame object.
        /// </summary>
        bool allowIngameNavigationOnModal;

        /// <summary>
        /// Returns whether menu navigation is possible, either because the main menu is active or we have allowed it in the current scene.
        /// </summary>
        public bool NavigationPossible => !ModalPreventingNavigation && (Deps.MenuController.DisableCameraControls || !Deps.MenuController.MainMenuShown && (firstSelectedInGame != null || allowIngameNavigationOnModal));

        /// <summary>
        /// Stores the navigable GameObject which was selected last.
        /// </summary>
        public GameObject LastSelected { get; private set; }
        
        /// <summary>
        /// Holds the scheme name this controller last settled on ("Keyboard", "Gamepad" or
        /// "Touch"); it stays null until SetDefaultControlScheme finds any device.
        /// </summary>
        public string CurrentControlScheme { get; private set; }
        
        /// <summary>
        /// base.Awake runs first; the scheme is chosen last, after the camera and highlighter
        /// references are resolved.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            
            // Takes the shared action wrapper from Deps; every subscription and enable or disable
            // call below acts on this single instance.
            inputActions = Deps.InputActions;

            // Only unassigned inspector references are looked up in the scene; FindObjectOfType
            // returns the first active match.
            if (BoardCamera is null)
            {
                BoardCamera = FindObjectOfType<BoardCamera>();
            }

            if (navigationHighlighter is null)
            {
                navigationHighlighter = FindObjectOfType<NavigationHighlighter>();
            }
            
            SetDefaultControlScheme();
        }

        /// <summary>
        /// Picks a starting scheme by device priority: gamepad, then mouse, keyboard, generic
        /// pointer and finally touchscreen. If no device is present, CurrentControlScheme keeps its
        /// previous value.
        /// </summary>
        public void SetDefaultControlScheme()
        {
            if (Gamepad.current != null)
            {
                playerInput.SwitchCurrentControlScheme("Gamepad", Gamepad.current);
                CurrentControlScheme = "Gamepad";
            }
            else if (Mouse.current != null)
            {
                playerInput.SwitchCurrentControlScheme("Keyboard", Mouse.current);
                CurrentControlScheme = "Keyboard";
            }
            else if (Keyboard.current != null)
            {
                playerInput.SwitchCurrentControlScheme("Keyboard", Keyboard.current);
                CurrentControlScheme = "Keyboard";
            }
            else if (Pointer.current != null)
            {
                playerInput.SwitchCurrentControlScheme("Touch", Pointer.current);
                CurrentControlScheme = "Touch";
            }
            else if (Touchscreen.current != null)
            {
                playerInput.SwitchCurrentControlScheme("Touch", Touchscreen.current);
                CurrentControlScheme = "Touch";
            }
            
            // Broadcasts this controller's scheme name together with the scheme PlayerInput now
            // reports.
            Deps.EventManager.TriggerCurrentControlSchemeChanged(CurrentControlScheme, playerInput.currentControlScheme);
            // A null scheme (no device found on first run) also counts as "not Keyboard", so the
            // highlighter flag becomes true in that case.
            NavigationHighlighterShown = CurrentControlScheme != "Keyboard";
        }

        void OnEnable()
        {
            // PlayerInput has to raise C# events for the onActionTriggered subscription below to
            // fire at all.
            playerInput.notificationBehavior = PlayerNotifications.InvokeCSharpEvents;

            // Each GetMask call yields one distinct bit, so XOR combines them like OR; a layer
            // named twice would cancel its own bit.
            activeBoardLayerMask = LayerMask.GetMask("ActiveBoardElement") ^
                                   LayerMask.GetMask("Sensors") ^
                                   LayerMask.GetMask("Tracks") ^
                                   LayerMask.GetMask("TunnelPortals") ^
                                   LayerMask.GetMask("Signals") ^
                                   LayerMask.GetMask("Sinks") ^
                                   LayerMask.GetMask("Switches") ^
                                   LayerMask.GetMask("CoachYards") ^
                                   LayerMask.GetMask("GameIcons");

            // The precision mask narrows raycasts to tracks, coach yards and signals;
            // ActingLayerMask and Update switch to it while the precision key is held.
            precisionLayerMask = LayerMask.GetMask("Tracks") ^
                                 LayerMask.GetMask("CoachYards") ^
                                 LayerMask.GetMask("Signals");

            // NameToLayer returns a layer index rather than a mask, which is why IsMouseOverUI
            // compares it directly against gameObject.layer.
            uiLayer = LayerMask.NameToLayer("UI");
            sortingLayerOver = SortingLayer.NameToID("Over");

            // Every handler added here has a matching removal in OnDisable; keep both lists
            // aligned when adding actions so no callback outlives the component.
            playerInput.onActionTriggered += OnActionTriggered;
            InputSystem.onActionChange += OnActionChange;

            inputActions.GameControls.PrimaryAction.performed += OnPrimaryClick;
            inputActions.GameControls.SecondaryAction.performed += OnSecondaryClick;
            inputActions.GameControls.Configure.performed += OnMiddleClick;
            inputActions.GameControls.ConfigureAlternative.performed += OnMiddleClick;
            inputActions.UiControls.ClosePanel.performed += OnClosePanel;
            inputActions.UiControls.ResetUIScale.performed += OnResetUIScale;
            inputActions.UiControls.OpenSteamPage.performed += OnOpenSteamPagePressed;
            inputActions.UiControls.SwitchLanguage.performed += OnSwitchLanguagePressed;
            inputActions.UiControls.ToggleBindingsShown.performed += OnToggleBindingsShown;
            inputActions.UIEvents.Navigate.performed += OnNavigate;
            Deps.EventManager.MainMenuVisibilityChanged += OnMainMenuVisibilityChanged;
            Deps.EventManager.TweensKilled += StashHighlighter;
        }

        /// <summary>
        /// Runs only when the main menu hides; if the game context offers no navigation target,
        /// in-game navigation is torn down so no stale selection survives.
        /// </summary>
        void OnMainMenuVisibilityChanged(bool shown)
        {
            if (shown)
            {
                return;
            }

            if (!NavigationPossible)
            {
                StopNavigationInGame();
            }
        }

        /// <summary>
        /// LastSelected is captured from the EventSystem before detaching, so a later OnNavigate
        /// can resume from the same object.
        /// </summary>
        void OnDisable()
        {
            playerInput.onActionTriggered -= OnActionTriggered;
            InputSystem.onActionChange -= OnActionChange;

            inputActions.GameControls.PrimaryAction.performed -= OnPrimaryClick;
            inputActions.GameControls.SecondaryAction.performed -= OnSecondaryClick;
            inputActions.GameControls.Configure.performed -= OnMiddleClick;
            inputActions.GameControls.ConfigureAlternative.performed -= OnMiddleClick;
            inputActions.UiControls.ClosePanel.performed -= OnClosePanel;
            inputActions.UiControls.ResetUIScale.performed -= OnResetUIScale;
            inputActions.UiControls.OpenSteamPage.performed -= OnOpenSteamPagePressed;
            inputActions.UiControls.SwitchLanguage.performed -= OnSwitchLanguagePressed;
            inputActions.UiControls.ToggleBindingsShown.performed -= OnToggleBindingsShown;
            LastSelected = EventSystem.current?.currentSelectedGameObject;
            inputActions.UIEvents.Navigate.performed -= OnNavigate;
            Deps.EventManager.MainMenuVisibilityChanged -= OnMainMenuVisibilityChanged;
            Deps.EventManager.TweensKilled -= StashHighlighter;
        }

        /// <summary>
        /// Flips the hint visibility on each press of the bound toggle and broadcasts the new
        /// state.
        /// </summary>
        void OnToggleBindingsShown(InputAction.CallbackContext callbackContext)
        {
            KeybindsShown = !KeybindsShown;

            Deps.EventManager.TriggerBindingVisibilityChanged(KeybindsShown);
        }

        /// <summary>
        /// Runs for every action PlayerInput triggers. A Navigate action turns navigation visuals
        /// and hints on. On the keyboard scheme, any other action apart from Cancel and Submit
        /// hides them, so pressing a board shortcut drops gamepad-style highlighting.
        /// </summary>
        void OnActionTriggered(InputAction.CallbackContext callbackContext)
        {
            // Deselect navigable object with Mouse/KB.
            if (callbackContext.action.id == inputActions.UIEvents.Navigate.id)
            {
                // Setting the flag here, before OnNavigate's coroutines run, lets
                // SetNavigationIfActive treat navigation as active from this press on.
                NavigationHighlighterShown = true;
                if (!KeybindsShown)
                {
                    KeybindsShown = true;

                    Deps.EventManager.TriggerBindingVisibilityChanged(true);
                }
            }
            else if (CurrentControlScheme == "Keyboard" && callbackContext.action.id != inputActions.UIEvents.Cancel.id && callbackContext.action.id != inputActions.UIEvents.Submit.id)
            {
                // Cancel and Submit are excluded above so confirming or backing out of a
                // highlighted element with the keyboard keeps its highlight.
                HideHighlighter();
                if (KeybindsShown)
                {
                    KeybindsShown = false;
                    Deps.EventManager.TriggerBindingVisibilityChanged(false);
                }
            }
        }

        /// <summary>
        /// Detects which device the player is actually using and switches the control scheme to
        /// match. Events are ignored before bootstrap, while typing into a text field, for
        /// continuous value actions other than Navigate, for anything but a performed phase, during
        /// a virtual-cursor transition and for the software virtual mouse.
        /// </summary>
        void OnActionChange(object sender, InputActionChange change)
        {
            if (!Deps.SceneController.Bootstrapped)
            {
                return;
            }

            // onActionChange also reports action maps and assets as senders; only individual
            // actions carry an active control to inspect.
            if (!(sender is InputAction inputAction))
            {
                return;
            }

            if (inputAction == null || inputAction.activeControl == null)
            {
                return;
            }

            // Pass-through actions fire on every key, so they are dropped while a TMP input field
            // has focus to keep typing from switching schemes.
            if (inputAction.type == InputActionType.PassThrough && IsInputBoxFocused())
            {
                return;
            }

            switch (inputAction.type)
            {
                // Value actions such as sticks or pointer position report drift and small
                // movements constantly; only Navigate among them may switch the scheme.
                case InputActionType.Value
                    when !inputAction.id.Equals(inputActions.UIEvents.Navigate.id):
                    return;
                default:
                {
                    if (change != InputActionChange.ActionPerformed)
                    {
                        return;
                    }

                    // The virtual cursor generates mouse input of its own while handing over
                    // control, which would otherwise flip the scheme back to Keyboard.
                    if (PlayerInputController.TransitioningFromVirtualCursor)
                    {
                        return;
                    }

                    // The device is taken from the control's parent, so the scheme follows
                    // whichever physical device produced the input.
                    var device = inputAction.activeControl.parent.device;

                    if (device.name == "VirtualMouse")
                    {
                        return;
                    }

                    var newControlScheme = String.Empty;

                    // Mouse and Touchscreen both derive from Pointer in the Input System, so the
                    // Mouse case must stay above the Pointer case; Pointer then only catches
                    // pointers not matched earlier, such as touchscreens and pens.
                    switch (device)
                    {
                        case Mouse _:
                        case Keyboard _:
                            newControlScheme = "Keyboard";
                            break;
                        case Gamepad _:
                        case Joystick _:
                            newControlScheme = "Gamepad";
                            break;
                        case Pointer _:
                            newControlScheme = "Touch";
                            break;
                        default:
                            Debug.Log("Unimplemented control scheme " + device.name);
                            break;
                    }

                    if (String.IsNullOrWhiteSpace(newControlScheme))
                    {
                        return;
                    }

                    // Nothing changes when the scheme is the same and either no device is paired
                    // yet or the paired device is the one just used; the same scheme on a second
                    // device still re-pairs, for example a second gamepad.
                    if (newControlScheme == CurrentControlScheme && (playerInput.devices.Count == 0 || playerInput.devices[0].Equals(device)))
                    {
                        return;
                    }

                    playerInput.SwitchCurrentControlScheme(newControlScheme, device);
                    Debug.Log($"Control scheme changed: {newControlScheme} ({device.name})");

                    // The event is raised before CurrentControlScheme is overwritten, so listeners
                    // receive the new scheme first and the previous one second.
                    Deps.EventManager.TriggerCurrentControlSchemeChanged(newControlScheme, CurrentControlScheme);
                    CurrentControlScheme = newControlScheme;

                    /*
                     * If just connected, we also show the bindings hint
                     */
                    if (newControlScheme != "Keyboard" && !KeybindsShown)
                    {
                        KeybindsShown = true;
                        Deps.EventManager.TriggerBindingVisibilityChanged(true);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Resumes navigation when a Navigate press arrives and nothing valid is selected: prefer
        /// LastSelected, otherwise the first object of the main menu or of the game context. A
        /// selected but hidden object jumps straight to that first object, skipping LastSelected.
        /// </summary>
        void OnNavigate(InputAction.CallbackContext callbackContext)
        {
            if (!NavigationPossible)
            {
                return;
            }

            // EventSystem.current is dereferenced without a check, so navigation requires an
            // EventSystem in the scene.
            if (EventSystem.current.currentSelectedGameObject == null)
            {
                SetActiveNavigationObject(LastSelected != null
                    ? LastSelected
                    : Deps.MenuController.MainMenuShown
                        ? firstSelectedInMenu
                        : firstSelectedInGame);
            }
            else if (!EventSystem.current.currentSelectedGameObject.activeInHierarchy)
            {
                Debug.Log("Active navigation lost (Object not visible)");
                SetActiveNavigationObject(Deps.MenuController.MainMenuShown
                    ? firstSelectedInMenu
                    : firstSelectedInGame);
            }

            // Started on every Navigate press, including ones that only move between
            // already-selected items, so LastSelected follows the EventSystem's own moves.
            StartCoroutine(TrackLastSelected());
        }

        /// <summary>
        ///     Coroutine to trigger an event for last electable GO on next frame.
        /// </summary>
        /// <returns></returns>
        IEnumerator TrackLastSelected()
        {
            // Waiting one frame lets the EventSystem apply the navigation move before the new
            // selection is read.
            yield return null;

            if (LastSelected == EventSystem.current.currentSelectedGameObject)
            {
                yield break;
            }

            // The update event fires only when the selection actually changed, so repeated presses
            // on the same object stay silent.
            LastSelected = EventSystem.current.currentSelectedGameObject;
            Deps.EventManager.TriggerLastSelectedUpdated();
        }

        /// <summary>
        ///     Coroutine to select a GameObject on next frame.
        /// </summary>
        /// <param name="objectToSelect">GameObject to be selected.</param>
        /// <returns></returns>
        IEnumerator SetSelectedGameObjectLate(GameObject objectToSelect)
        {
            // The one-frame delay applies the selection after a context change, such as a panel
            // opening, has activated its objects.
            yield return null;

            // The virtual mouse is suppressed only when there is something to select and the
            // player is in game or on the system upgrades screen; selecting null or navigating the
            // plain main menu re-enables it.
            playerInputController.VirtualMouseDisabledByNavigation = (!Deps.MenuController.MainMenuShown || Deps.MenuController.SystemUpgradesShown) && objectToSelect != null;

            // When the target is already selected, or the EventSystem is mid-selection,
            // SetSelectedGameObject is not called again; the inner branch only clears a stale
            // highlighter flag when nothing is selected.
            if (ReferenceEquals(EventSystem.current.currentSelectedGameObject, objectToSelect) || EventSystem.current.alreadySelecting)
            {
                if (EventSystem.current.currentSelectedGameObject is null && NavigationHighlighterShown)
                {
                    NavigationHighlighterShown = false;
                    Deps.EventManager.TriggerResumeNavigation(objectToSelect);
                }

                yield break;
            }

            // For a non-null target the flag turns on and the resume event carries that object;
            // for null it turns off and listeners receive null.
            NavigationHighlighterShown = !(objectToSelect is null);
            EventSystem.current.SetSelectedGameObject(objectToSelect);
            Deps.EventManager.TriggerResumeNavigation(objectToSelect);
        }

        /// <summary>
        ///     Sets selected object late (frame after context change)
        /// </summary>
        void SetActiveNavigationObject(GameObject objectToSelect)
        {
            // Inactive objects, for example pooled ones returned to the pool, are turned into a
            // null selection rather than selected.
            if (!(objectToSelect is null))
            {
                // Clean up ghost Games from pooled GameObjects.
                if (!objectToSelect.activeSelf || !objectToSelect.activeInHierarchy)
                {
                    objectToSelect = null;
                }
            }

            // Only objects carrying INavigationItem, CustomTMPDropdown or Slider are accepted;
            // anything else is logged and replaced by null, which deselects.
            if (objectToSelect != null &&
                objectToSelect.GetComponent<INavigationItem>() == null &&
                objectToSelect.GetComponent<CustomTMPDropdown>() == null &&
                objectToSelect.GetComponent<Slider>() == null)
            {
                Debug.Log("Navigation not supported, deselecting " + objectToSelect.name);
                objectToSelect = null;
            }

            // Only a valid, non-null target overwrites LastSelected, so a deselect keeps the
            // previous resume point.
            if (!(objectToSelect is null))
            {
                LastSelected = objectToSelect;
            }
            else if (EventSystem.current.currentSelectedGameObject != null)
            {
                Debug.Log("Navigation disabled (select null requested)");
            }

            // Dropping navigation re-allows Esc to close the main menu.
            if (objectToSelect is null)
            {
                PreventEscClosingMenu = false;
            }

            // The actual selection happens next frame; a caller reading
            // EventSystem.current.currentSelectedGameObject right after this call still sees the
            // old object.
            StartCoroutine(SetSelectedGameObjectLate(objectToSelect));
        }

        /// <summary>
        ///     Selects GameObject only if the NavigationHighlighter is active.
        /// </summary>
        /// <param name="objectToSelect">GameObject to be selected.</param>
        public void SetNavigationIfActive(GameObject objectToSelect)
        {
            // Does nothing when navigation is not possible. With the highlighter visible or on the
            // gamepad scheme it selects at once; otherwise it only records the target so the next
            // Navigate press resumes there through OnNavigate.
            if (!NavigationPossible)
            {
                return;
            }

            if (NavigationHighlighterShown || CurrentControlScheme == "Gamepad")
            {
                SetActiveNavigationObject(objectToSelect);
            }
            else
            {
                LastSelected = objectToSelect;
            }
        }

        /// <summary>
        /// Clears LastSelected navigable object. Releases control to OnNavigate, and might call it up.
        /// </summary>
        /// <param name="clearSpecific">If passed, will only clear the specified GameObject.</param>
        public void ClearLastSelected(GameObject clearSpecific = null)
        {
            // With clearSpecific given, nothing happens unless that exact object is the remembered
            // one, so a panel can clear only its own item.
            if (clearSpecific != null && LastSelected != clearSpecific)
            {
                return;
            }

            // In the main menu the game menu's preferred first item wins, with firstSelectedInMenu
            // as fallback; in game firstSelectedInGame is used, which may be null.
            var firstObjectToSelect = Deps.MenuController.MainMenuShown
                ? Deps.MenuController.GameMenu.GetFirstSelected() ?? firstSelectedInMenu
                : firstSelectedInGame;

            LastSelected = firstObjectToSelect;
        }

        /// <summary>
        ///     Stops navigation if the game is running and Main Menu closes.
        /// </summary>
        public void StopNavigationInGame()
        {
            // Clearing firstSelectedInGame first makes ClearLastSelected reset LastSelected to
            // null in game and usually makes NavigationPossible false, so SetNavigationIfActive
            // then returns early.
            playerInputController.VirtualMouseDisabledByNavigation = false;
            firstSelectedInGame = null;
            ClearLastSelected();
            SetNavigationIfActive(null);
            // Called directly because it bypasses the NavigationPossible check, guaranteeing the
            // deselect is scheduled even when navigation is no longer allowed.
            SetActiveNavigationObject(null);
        }

        /// <summary>
        ///     Sets the GameObject to start navigation at in-game.
        /// </summary>
        public void AllowNavigationInGame(GameObject firstSelectableInGame)
        {
            // A null start object is accepted and stored, which makes navigation in game depend on
            // the modal flag or camera-control state alone.
            if (firstSelectableInGame == null)
            {
                Debug.LogWarning("Did not receive object to start navigation at in-game (normal for old UI config panels)");
            }

            firstSelectedInGame = firstSelectableInGame;
        }

        public void EnableNavigationForModal()
        {
            allowIngameNavigationOnModal = true;
        }

        /// <summary>
        /// After dropping the modal allowance, if navigation is now impossible for a reason other
        /// than a blocking modal, the virtual mouse is given back and any visible highlighter is
        /// hidden.
        /// </summary>
        public void DisableNavigationForModal()
        {
            allowIngameNavigationOnModal = false;

            if (!NavigationPossible && !ModalPreventingNavigation)
            {
                playerInputController.VirtualMouseDisabledByNavigation = false;
                if (NavigationHighlighterShown)
                {
                    HideHighlighter();
                }
            }
        }

        /// <summary>
        /// In order to interact with KB/M after using gamepad. Does not cancel internal state.
        /// </summary>
        public void StashHighlighter()
        {
            // Used as the TweensKilled handler as well. The internal flag is cleared through
            // HideHighlighter, then the highlighter component stashes its own visual state.
            HideHighlighter();
            navigationHighlighter.StashHighlighter();
        }

        /// <summary>
        /// Hides the visual highlight without clearing the EventSystem selection: the flag is
        /// reset, the highlighter is hidden, and the selected object's Selectable receives
        /// OnDeselect so its visual state drops.
        /// </summary>
        void HideHighlighter()
        {
            if (!NavigationHighlighterShown)
            {
                return;
            }

            NavigationHighlighterShown = false;
            if (navigationHighlighter != null)
            {
                navigationHighlighter.HideHighlighter();
            }

            if (EventSystem.current.currentSelectedGameObject != null)
            {
                // GetComponentInChildren also checks the object itself, so the first Selectable on
                // it or below it is the one deselected.
                var selectable = EventSystem.current.currentSelectedGameObject.GetComponentInChildren<Selectable>();
                if (selectable != null)
                {
                    selectable.OnDeselect(null);
                }
            }
        }

        /// <summary>
        /// Polls the modifier actions every frame and keeps the camera's raycast mask in line with
        /// the precision key; while the key is held, the temporary precision mask is set again each
        /// frame.
        /// </summary>
        void Update()
        {
            precisionKeyPressed = inputActions.GameControls.PrecisionTool.IsPressed();
            secondaryModifKeyPressed = inputActions.Modifiers.ActionModifier.IsPressed();
            perpetualKeyPressed = inputActions.Modifiers.PerpetualCircuitModifier.IsPressed();

            if (precisionKeyPressed)
            {
                Deps.CameraController?.SetTemporaryRaycast(precisionLayerMask);
            }
            else
            {
                Deps.CameraController?.ResetTemporaryRaycast();
            }
        }

        /// <summary>
        /// Disables gameplay, construction, time, camera and modifier maps unconditionally. The
        /// flags keep UiControls (close panel, UI shortcuts) or UIEvents (navigation and pointer
        /// position) alive; with UIEvents disabled, GetInteractionPosition switches to reading
        /// devices directly.
        /// </summary>
        public void DisableControls(bool keepUiControls = false, bool keepUiEventControls = false)
        {
            inputActions.GameControls.Disable();
            inputActions.ConstructionControls.Disable();
            if (!keepUiEventControls) {
                inputActions.UIEvents.Disable();
            }
            inputActions.TimeControls.Disable();
            inputActions.CameraControls.Disable();
            if (!keepUiControls) {
                inputActions.UiControls.Disable();
            }
            inputActions.Modifiers.Disable();
        }

        public void EnableControls()
        {
            inputActions.GameControls.Enable();
            inputActions.ConstructionControls.Enable();
            inputActions.UIEvents.Enable();
            inputActions.TimeControls.Enable();
            inputActions.CameraControls.Enable();
            inputActions.UiControls.Enable();
            inputActions.Modifiers.Enable();
        }

        /// <summary>
        ///     Disables all controls but the ones focused on Selecting and mapping
        /// </summary>
        public void DisableControlsForInputField()
        {
            // Disabling the whole asset stops key presses typed into the field from firing
            // shortcuts; only primary and secondary actions stay on, so clicks still reach
            // OnPrimaryClick and OnSecondaryClick.
            inputActions.Disable();
            inputActions.GameControls.PrimaryAction.Enable();
            inputActions.GameControls.SecondaryAction.Enable();
        }

        /// <summary>
        /// Enables every map in the asset, regardless of which maps were enabled before the input
        /// field took focus.
        /// </summary>
        public void EnableControlsAfterInputField()
        {
            inputActions.Enable();
        }

        /// <summary>
        /// Restores the default UI scale through the options page, then notifies listeners that the
        /// scale was reset.
        /// </summary>
        void OnResetUIScale(InputAction.CallbackContext callbackContext)
        {
            OptionsPage.ApplyUIScale(UiScalingUtils.GetUiScaleSafeDefault());
            Deps.EventManager.TriggerUIScaleReset();
        }

        /// <summary>
        /// Casts a ray and returns IInteractable if collider found or null otherwise
        /// </summary>
        /// <param name="forSecondary">True if it is a secondary click</param>
        /// <returns></returns>
        IInteractable RaycastForInteractable(bool forSecondary = false)
        {
            // A zero-length direction turns the 2D raycast into a point test at the cursor's world
            // position, returning the first collider found on the current layer mask.
            hit = Physics2D.Raycast(GetInteractionPositionInWorldPoint(), Vector2.zero, Mathf.Infinity, ActingLayerMask);

            if (hit.collider == null)
            {
                return null;
            }

            // GetComponentInParent searches the collider's object and its ancestors, so the
            // interactable may sit higher in the hierarchy than the collider.
            var interactable = hit.collider.GetComponentInParent<IInteractable>();

            /*
             * In focus view, it is possible to interact with non available tunnels,
             * when a) the selection ends outside of the focus view and b) the tunnel
             * is later removed. This could also happen when the focus view is open
             * and multiple trains are going through various tunnels, and those are
             * classified as available and unavailable.
             */
            if (Deps.FocusViewController.IsFocusViewActive() && interactable != null && !interactable.InteractableInFocusView)
            {
                // In focus view, an interactable not marked for focus view is always dropped for
                // secondary and configure clicks, and dropped for primary clicks only when no
                // selection is in progress.
                if (forSecondary || !Ctx.Deps.SelectionController.SelectionActive)
                {
                    return null;
                }
            }

            return interactable;
        }

        /// <summary>
        ///     Triggered by current control scheme &lt; left mouse click &gt;
        ///     or &lt; Gamepad West button &gt;.
        /// </summary>
        void OnPrimaryClick(InputAction.CallbackContext callbackContext)
        {
            // A click that ends a camera pan or lands on UI is not treated as a board click.
            if ((Deps.CameraController?.CameraPannedThisFrame ?? false) || IsMouseOverUI())
            {
                return;
            }
            
            // Pinch to Zoom detected
            if (BoardCamera.PinchToZoomDetected)
            {
                return;
            }

            var interactable = RaycastForInteractable();

            if (interactable != null)
            {
                LogClick(MouseButton.LeftMouse, interactable.Name);

                // When OnPrimaryAction returns false, this controller plays the interactable's
                // click sound and reports the interaction to the game controller; a true return
                // skips both.
                if (!interactable.OnPrimaryAction())
                {
                    interactable.PlayClickSound();
                    Ctx.Deps.GameController.Interaction();
                }

                return;
            }

            // In building mode, a construction tool with a primary action handles empty clicks
            // itself, so the routing selection is left intact here.
            if ((Deps.GameController.CurrentGameMode == GameController.GameMode.Building) &&
                (Deps.ConstructionController.ConstructionTool?.PrimaryAction != null))
            {
                // Actions for Construction Objects (Stations, Coach Yards, Branchings...)
                // Dont reset deselection here. Must be reseted once the construction is finished.
                return;
            }

            // An empty board click clears the routing selection, raises the empty-action event and
            // plays the nothing-clicked sound at the world point under the cursor.
            Deps.RoutingController.ClearSelection(true);
            Deps.EventManager.TriggerEmptyPrimaryAction();
            FMODUnity.RuntimeManager.PlayOneShot(nothingClickedSound, Deps.InputController.GetInteractionPositionInWorldPoint());
        }

        /// <summary>
        ///     Triggered by current control scheme &lt; right mouse click &gt;
        ///     or &lt; Gamepad North button  &gt;.
        /// </summary>
        void OnSecondaryClick(InputAction.CallbackContext callbackContext)
        {
            if ((Deps.CameraController?.CameraPannedThisFrame ?? false) || IsMouseOverUI())
            {
                return;
            }

            // Passing true applies the stricter focus-view filter, so unavailable interactables
            // are never returned for secondary clicks.
            var interactable = RaycastForInteractable(true);

            if (interactable != null)
            {
                LogClick(MouseButton.RightMouse, interactable.Name);
                interactable.OnSecondaryAction();
                return;
            }

            // When the active construction tool binds one of its actions to SecondaryAction, the
            // tool handles empty right clicks and nothing else happens here.
            if (Deps.GameController.CurrentGameMode == GameController.GameMode.Building && 
                (Deps.ConstructionController.ConstructionTool?.ConstructionActions.Any(action => action.InputAction == Ctx.Deps.InputActions.GameControls.SecondaryAction) ?? false))
            {
                // For secondary actions Construction Tools (Stations, Branchings, Sinks...)
                return;
            }

            // The nothing-clicked sound plays before the fallbacks below, so it sounds even when
            // the click ends a selection or is consumed by focus view.
            FMODUnity.RuntimeManager.PlayOneShot(nothingClickedSound, Deps.InputController.GetInteractionPositionInWorldPoint());

            // Fallbacks run in order and stop at the first that applies: end an active selection;
            // otherwise clear routing and let focus view consume the click; otherwise raise the
            // empty secondary event.
            if (Deps.SelectionController.SelectionActive)
            {
                Deps.SelectionController.StopSelecting();
                return;
            }

            Deps.RoutingController.ClearSelection(true);

            if (Deps.FocusViewController.HandleSecondaryAction())
            {
                return;
            }

            Deps.EventManager.TriggerEmptySecondaryAction();
        }

        /// <summary>
        ///     Triggered by current control scheme &lt; middle mouse click &gt;
        ///     or &lt; Gamepad South button  &gt;.
        /// </summary>
        void OnMiddleClick(InputAction.CallbackContext callbackContext)
        {
            // Both Configure and ConfigureAlternative land here. Unlike the other click handlers,
            // CameraController is read without a null check.
            if (Deps.CameraController.CameraPannedThisFrame)
            {
                return;
            }

            if(IsMouseOverUI())
            {
                return;
            }

            // Configure clicks are ignored entirely while in buying mode.
            if (Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                return;
            }

            // A hit plays the configure sound and opens configuration; a miss plays the
            // nothing-clicked sound and raises the empty middle-action event.
            var interactable = RaycastForInteractable(true);

            if (interactable != null)
            {
                FMODUnity.RuntimeManager.PlayOneShot(configureSound, Deps.InputController.GetInteractionPositionInWorldPoint());
                interactable.OnConfigureAction();
                return;
            }

            FMODUnity.RuntimeManager.PlayOneShot(nothingClickedSound, Deps.InputController.GetInteractionPositionInWorldPoint());
            Deps.EventManager.TriggerEmptyMiddleAction();
        }

        /// <summary>
        ///     Triggered by current control scheme  &lt; Esc key &gt; or &lt; Gamepad East button &gt;
        /// </summary>
        void OnClosePanel(InputAction.CallbackContext callbackContext)
        {
            // Each step closes at most one layer and stops: modal dialog, system upgrades,
            // contracts, message log, fullscreen panel, menu buttons, game and editor buttons,
            // configuration panel, focus view, and finally the main menu itself.
            if (ModalDialogUiController.CloseWithEscape())
            {
                return;
            }

            if (Deps.MenuController.SystemUpgradesShown)
            {
                Deps.MenuController.HideSystemUpgrades();
                return;
            }

            if (Deps.MenuController.ContractsShown)
            {
                Deps.MenuController.HideContracts();
                return;
            }

            if (Deps.MenuController.MessageLogShown)
            {
                Deps.MenuController.HideMessageLog();
                return;
            }

            if (Deps.UI.FullscreenPanelController.HideFullscreenPanel())
            {
                return;
            }

            if (Deps.UI.MenuButtonsController.CloseAll())
            {
                return;
            }

            // The editor buttons are asked only when the game buttons had nothing to deactivate,
            // because || short-circuits.
            if (Deps.GameButtons.DeactivateAll() || Deps.EditorController.EditorGameButtons.DeactivateAll())
            {
                return;
            }

            if (Deps.UI.ConfigurationPanelController.HideConfigurationPanel())
            {
                return;
            }

            // In focus view the close action reuses the secondary-click handling to leave or step
            // back within focus view.
            if (Deps.GameController.CurrentGameMode == GameController.GameMode.FocusView)
            {
                Deps.FocusViewController.HandleSecondaryAction();
                return;
            }

            // Not allowed to hide MainMenu while in the 'Loader Scene'
            if (Deps.MenuController.MainMenuShown && Deps.MenuController.GameMenu.EscCanCloseMenu() && EscCanCloseMainMenu() && !SceneController.LoaderSceneActive)
            {
                // On the first opening of the menu, closing it resumes the loaded game instead of
                // simply hiding the menu.
                if (Deps.MenuController.MenuOpenForFirstTime)
                {
                    Deps.SceneController.ResumeCurrentlyLoadedGame();
                    return;
                }

                Deps.MenuController.HideMainMenu();
                return;
            }

            // Reached both when the menu is hidden and when it is shown but may not be closed (an
            // input box focused, PreventEscClosingMenu set, or the loader scene active), in which
            // case ShowMainMenu is called again.
            Deps.MenuController.ShowMainMenu();
        }

        static void LogClick(MouseButton button, string name)
        {
            Debug.Log(string.Format("Click [{0}]: {1}", button, name));
        }

        private static Collider2D[] cursorMovementHitColliders = new Collider2D[50];

        /// <summary>
        ///     Returns true if the mouse is over a UI element.
        /// </summary>
        /// <returns></returns>
        public bool IsMouseOverUI()
        {
            // Raycasts every EventSystem raycaster at the current interaction position, which may
            // be the virtual cursor on gamepad.
            PointerEventData eventData = new PointerEventData(EventSystem.current);
            eventData.position = GetInteractionPosition();
            List<RaycastResult> uiElementsOnMouse = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, uiElementsOnMouse);
            // Only hits on the UI layer count, and only if every Canvas above the hit object is
            // enabled; an empty hit list returns false.
            return uiElementsOnMouse.Any(result => result.gameObject.layer == uiLayer && result.gameObject.GetComponentsInParent<Canvas>().All(c => c.enabled));
        }

        /// <summary>
        ///     Returns true if any input box has focus.
        /// </summary>
        /// <returns></returns>
        public static bool IsInputBoxFocused()
        {
            // Only a TMP_InputField on the selected object itself counts, not one on a child; with
            // nothing selected the result is false.
            return EventSystem.current.currentSelectedGameObject != null && !(EventSystem.current.currentSelectedGameObject.GetComponent<TMPro.TMP_InputField>() is null);
        }

        bool EscCanCloseMainMenu()
        {
            if (IsInputBoxFocused())
            {
                return false;
            }

            if (PreventEscClosingMenu)
            {
                return false;
            }

            return true;
        }


        /// <summary>
        ///     Returns the position of the interaction method (mouse, finger, gamepad)
        /// </summary>
        public Vector2 GetInteractionPosition()
        {
            // While UIEvents is enabled, the pointer position comes from its bound action;
            // otherwise the position is read from the device that matches the scheme.
            if (inputActions.UIEvents.enabled)
            {
                return inputActions.UIEvents.CurrentInteractionPosition.ReadValue<Vector2>();
            }

            // Gamepad uses the virtual cursor graphic's transform position, whose Vector3 converts
            // to Vector2 by dropping z; Touch and unknown schemes return the screen origin.
            return CurrentControlScheme switch
            {
                "Keyboard" => Mouse.current.position.ReadValue(),
                "Gamepad" => playerInputController.VirtualCursor.cursorGraphic.transform.position,
                _ => Vector2.zero
            };
        }

        /// <summary>
        /// Forwards method Camera.ScreenToWorldPoint using InputController.GetInteractionPosition
        /// </summary>
        /// <returns></returns>
        public Vector3 GetInteractionPositionInWorldPoint()
        {
            // A Vector2 converts to a Vector3 with z 0 before being passed to ScreenToWorldPoint.
            var position = Deps.MainCamera.ScreenToWorldPoint(GetInteractionPosition());

            /*
             * z is -10 here, and then we set it to 0. Such as
             * https://forum.unity.com/threads/using-convertscreentoworldpoint-with-z-0.249136/#post-4923241
             */
            return new Vector3(position.x, position.y, 0f);
        }

        public Vector3 GetPinchToZoomInteractionPositionInWorldPoint()
        {
            // Reads both touch positions directly, regardless of whether UIEvents is enabled.
            var primaryPosition = inputActions.UIEvents.CurrentInteractionPosition.ReadValue<Vector2>();
            var secondaryPosition = inputActions.GameControls.SecondaryInteractionPosition.ReadValue<Vector2>();
            // Uses the screen midpoint of the two touches, for example (100, 200) and (300, 400)
            // give (200, 300); unlike GetInteractionPositionInWorldPoint, z is not reset here.
            return Deps.MainCamera.ScreenToWorldPoint((primaryPosition + secondaryPosition) / 2);
        }

        /// <summary>
        /// Returns modifier key state (shift, cmd)
        /// </summary>
        public bool SecondaryModifKeyPressed()
        {
            return secondaryModifKeyPressed;
        }

        /// <summary>
        /// Returns precision mode key state (alt)
        /// </summary>
        public bool PrecissionKeyPressed()
        {
            return precisionKeyPressed;
        }

        public bool PerpetualKeyPressed()
        {
            return perpetualKeyPressed;
        }

        void OnSwitchLanguagePressed(InputAction.CallbackContext _)
        {
            // Toggles between English and the last non-English language. From "de" it stores "de"
            // as previous and switches to English; the next press, from English, switches back to
            // "de". Single throws unless exactly one "en" locale exists.
            List<UnityEngine.Localization.Locale> locales = LocalizationSettings.AvailableLocales.Locales;
            UnityEngine.Localization.Locale linkLanguage = locales.Single(loc => loc.Identifier.Code == "en");

            // Save previousLang in playerPrefs
            if (PlayerSettings.GetLanguage() != "en")
            {
                // Recording happens before the branch below, so the stored previous language is
                // always the last non-English one in use.
                PlayerSettings.SetPreviousLanguage(PlayerSettings.GetLanguage());
            }

            // Logic to determine to what language we must cycle
            // Toggle between current and English
            if (PlayerSettings.GetLanguage() == "en")
            {
                // From English with no stored previous language, nothing changes.
                if (String.IsNullOrEmpty(PlayerSettings.GetPreviousLanguage()))
                {
                    return;
                }

                // Find returns the first available locale whose code matches the stored previous
                // language.
                linkLanguage = locales.Find(loc => loc.Identifier.Code == PlayerSettings.GetPreviousLanguage());
            }

            // The choice is saved to player settings as well as applied to the localization
            // system, then broadcast.
            PlayerSettings.SetLanguage(linkLanguage.Identifier.Code);
            LocalizationSettings.SelectedLocale = linkLanguage;

            // Inform of the change in localization for other subscribed classes
            Ctx.Deps.EventManager.TriggerLocalizationChanged(linkLanguage);
        }

        #region Steam
        public void OnOpenSteamPagePressed(InputAction.CallbackContext callbackContext)
        {
        }
        #endregion

        /// <summary>
        ///     Determines if an action is configured with a composite binding
        /// </summary>
        public bool ActionHasCompositeBinding(InputAction inputAction, string controlScheme = "")
        {
            if (inputAction == null)
            {
                return false;
            }

            // Looks up the action by name in PlayerInput's actions and takes the first binding in
            // the scheme's group, with Keyboard as the default when no scheme is given.
            var bindingIndex = playerInput.actions[inputAction.name].GetBindingIndex(string.IsNullOrEmpty(controlScheme) ? "Keyboard" : controlScheme);
            // On a miss, the Xbox and Playstation names retry with the Gamepad group and every
            // other name retries Keyboard; a second miss returns false.
            if (bindingIndex < 0)
            {
                // Fallback to KB/M if custom control scheme unavailable
                bindingIndex = playerInput.actions[inputAction.name].GetBindingIndex(controlScheme == "Xbox" || controlScheme == "Playstation" ? "Gamepad" : "Keyboard");
                if (bindingIndex < 0)
                {
                    return false;
                }
            }

            // The index comes from PlayerInput's copy of the action but is read from the passed
            // action's bindings, so both must share the same binding layout.
            return inputAction.bindings[bindingIndex].isComposite || inputAction.bindings[bindingIndex].isPartOfComposite;
        }

        /// <summary>
        ///     Checks whether a keybind exists for given action and control scheme.
        /// </summary>
        public bool HasKeybind(InputActionReference inputActionReference, string controlScheme)
        {
            if (inputActionReference == null) return false;
            
            // The action is resolved again in the shared wrapper by its id string, so the check
            // uses that wrapper's bindings, including any overrides applied to it.
            var inputAction = Ctx.Deps.InputActions.FindAction(inputActionReference.action.id.ToString());
            var bindingIndex = inputAction.GetBindingIndex(controlScheme);
            if (bindingIndex < 0)
            {
                return false;
            }

            // A binding whose display string is empty counts as no keybind.
            var bindingDisplayString = inputAction.GetBindingDisplayString(bindingIndex);

            if (string.IsNullOrEmpty(bindingDisplayString))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        ///     Returns icon struct for given action and control scheme.
        /// </summary>
        /// <param name="inputAction">Action to get binding for.</param>
        /// <param name="missingSprite">Will be true if the returned icon struct is empty.</param>
        /// <param name="controlScheme">Control scheme name.</param>
        /// <param name="compositeBindingIndex">If action is composite, will offset in action bindings.</param>
        /// <param name="tryFallbackToGamepadIfUnbound">If custom control scheme not found, we try Gamepad</param>
        /// <param name="tryFallbackToKeyboardIfUnbound">If gamepad fails, we try KB/M</param>
        public KeybindIcons.KeybindIconSprites GetKeybindIconForAction(InputAction inputAction, out bool missingSprite, out string bindingName,
            string controlScheme = "", int compositeBindingIndex = 0, bool tryFallbackToGamepadIfUnbound = true, bool tryFallbackToKeyboardIfUnbound = true)
        {
            // Every early return leaves missingSprite false and bindingName empty and returns a
            // default struct, so missingSprite is true only when a binding name was found but no
            // icon matched it.
            missingSprite = false;
            bindingName = String.Empty;

            if (inputAction == null)
            {
                return default;
            }

            int bindingIndex;
            string bindingNameAsString;
            KeybindIcons.KeybindIconSprites iconSprites = default;

            if (!String.IsNullOrEmpty(controlScheme))
            {
                // An explicit scheme is matched as a binding group; if none matches and the
                // gamepad fallback is allowed, the Gamepad group is tried.
                bindingIndex = inputAction.GetBindingIndex(controlScheme);
                if (bindingIndex < 0 && tryFallbackToGamepadIfUnbound)
                {
                    bindingIndex = inputAction.GetBindingIndex("Gamepad");
                }

                if (bindingIndex < 0)
                {
                    return default;
                }

                // For composites, compositeBindingIndex offsets from the found binding; with a
                // WASD composite head at index 3, an offset of 1 reads binding 4, its first part.
                if (inputAction.bindings[bindingIndex].isComposite || inputAction.bindings[bindingIndex].isPartOfComposite)
                {
                    if (bindingIndex + compositeBindingIndex > inputAction.bindings.Count)
                    {
                        Debug.LogWarning($"Binding index ({bindingIndex + compositeBindingIndex}) out of range for binding {inputAction.name}");
                        return default;
                    }

                    // ToDisplayString renders the binding itself, without the control-resolved
                    // text GetBindingDisplayString gives in the current-scheme path below.
                    bindingNameAsString = inputAction.bindings[bindingIndex + compositeBindingIndex].ToDisplayString();
                }
                else
                {
                    bindingNameAsString = inputAction.bindings[bindingIndex].ToDisplayString();
                }

                if (String.IsNullOrEmpty(bindingNameAsString))
                {
                    return default;
                }


                // Gamepad and Xbox share the Xbox icon set; any other scheme name throws
                // NotImplementedException.
                switch (controlScheme)
                {
                    case "Keyboard":
                        iconSprites = KeybindIcons.KeybindIconsKeyboardMouse.GetSprites(bindingNameAsString);
                        break;
                    case "Playstation":
                        iconSprites = KeybindIcons.KeybindIconsPlaystation.GetSprites(bindingNameAsString);
                        break;
                    case "Gamepad":
                    case "Xbox":
                        iconSprites = KeybindIcons.KeybindIconsXBox.GetSprites(bindingNameAsString);
                        break;
                    default:
                        throw new NotImplementedException("Given controlScheme is not supported");
                }

                // Strips whitespace and a "Press " prefix: "Press Space" becomes "Space" and "Left
                // Button" becomes "LeftButton".
                bindingName = Regex.Replace(bindingNameAsString, "(\\s+|Press\\s+)", "");

                // A struct with no usable sprites flags missingSprite while still returning that
                // struct.
                if (iconSprites.IsNullOrEmpty())
                {
                    missingSprite = true;
                }

                return iconSprites;
            }

            // Without an explicit scheme the lookup uses PlayerInput's current scheme as the
            // binding group.
            bindingIndex = inputAction.GetBindingIndex(playerInput.currentControlScheme);
            if (bindingIndex < 0)
            {
                // Action has no binding defined on player control scheme
                Debug.Log($"action: '{inputAction.name}' has no binding defined on current control scheme: '{playerInput.currentControlScheme}'");

                // I.e. Gamepad has some missing inputs here... Sometimes it is configured on KB/M and not exists for controller
                if (playerInput.currentControlScheme != "Keyboard" && !tryFallbackToKeyboardIfUnbound)
                {
                    // The two flags act as vetoes before any fallback: a non-keyboard scheme with
                    // the keyboard fallback off, or a non-gamepad scheme with the gamepad fallback
                    // off, returns nothing.
                    return default;
                }

                if (playerInput.currentControlScheme != "Gamepad" && !tryFallbackToGamepadIfUnbound)
                {
                    return default;
                }

                // GetBindingIndex with no group returns the first binding of the action, whatever
                // scheme it belongs to.
                bindingIndex = playerInput.actions[inputAction.name].GetBindingIndex();

                if (bindingIndex < 0)
                {
                    // Action has no binding defined for KB/M or custom control scheme
                    Debug.LogError($"action: '{inputAction.name}' has no binding defined on any control scheme");
                    return default;
                }
            }

            // The composite offset is applied here whether or not the binding is composite, so
            // callers pass 0 for plain actions.
            if (bindingIndex + compositeBindingIndex > inputAction.bindings.Count)
            {
                Debug.LogWarning($"Binding index ({bindingIndex + compositeBindingIndex}) out of range for binding {inputAction.name}");
                return default;
            }

            // GetBindingDisplayString resolves the text for the control actually bound.
            bindingNameAsString = inputAction.GetBindingDisplayString(bindingIndex + compositeBindingIndex);

            if (String.IsNullOrEmpty(bindingNameAsString))
            {
                Debug.LogWarning($"Keybind for action {inputAction.name} not found for control scheme {playerInput.currentControlScheme}");
                
                if (playerInput.currentControlScheme != "Keyboard" && !tryFallbackToKeyboardIfUnbound)
                {
                    return default;
                }
                
                // An empty display string falls back to the Keyboard group's text unless the
                // keyboard fallback was vetoed for a non-keyboard scheme.
                bindingNameAsString = playerInput.actions[inputAction.name]
                    .GetBindingDisplayString(group: "Keyboard");

                if (String.IsNullOrEmpty(bindingNameAsString))
                {
                    Debug.LogWarning($"Keybind for action {inputAction.name} not found on default control scheme Keyboard");
                    return default;
                }
            }

            // A null scheme or a keyboard-based one uses keyboard icons; gamepad-based schemes
            // choose icons by the current pad's type; anything else also uses keyboard icons.
            if (playerInput.currentControlScheme == null || InputSystem.IsFirstLayoutBasedOnSecond(playerInput.currentControlScheme, "Keyboard"))
            {
                iconSprites = KeybindIcons.KeybindIconsKeyboardMouse.GetSprites(bindingNameAsString);
            }
            else if (InputSystem.IsFirstLayoutBasedOnSecond(playerInput.currentControlScheme, "Gamepad"))
            {
                // DualShock pads get Playstation icons; XInput and every other gamepad get Xbox
                // icons.
                if (Gamepad.current is UnityEngine.InputSystem.DualShock.DualShockGamepad)
                {
                    iconSprites = KeybindIcons.KeybindIconsPlaystation.GetSprites(bindingNameAsString);
                }
                else if (Gamepad.current is UnityEngine.InputSystem.XInput.XInputController)
                {
                    iconSprites = KeybindIcons.KeybindIconsXBox.GetSprites(bindingNameAsString);
                }
                else
                {
                    iconSprites = KeybindIcons.KeybindIconsXBox.GetSprites(bindingNameAsString);
                }
            }
            else
            {
                iconSprites = KeybindIcons.KeybindIconsKeyboardMouse.GetSprites(bindingNameAsString);
            }

            bindingName = Regex.Replace(bindingNameAsString, "(\\s+|Press\\s+)", "");

            if (iconSprites.IsNullOrEmpty())
            {
                missingSprite = true;
            }

            return iconSprites;
        }

        [UsedImplicitly]
        public Vector2 UpdateVirtualMouse(Vector2 currentPosition, Vector2 delta, Vector2 stickValue)
        {
            // Adds the stick delta each call; while the stick is pushed past 0.97, an extra delta
            // scaled by a growing factor is added. With delta (2, 0) held at full tilt, the third
            // call adds 2 plus 2 × 0.06, that is 2.12.
            var nextPosition = currentPosition + delta;

            // Any call at or below the threshold resets acceleration, so releasing the stick
            // slightly restarts the ramp from zero.
            if (stickValue.magnitude > 0.97f)
            {
                accelerationFactor += 0.02f;
                return nextPosition + delta * accelerationFactor;
            }
            else
            {
                accelerationFactor = 0;
                return nextPosition;
            }
        }

        /// <summary>
        /// Grows by 0.02 per call while the stick stays past the threshold; it has no upper bound
        /// here.
        /// </summary>
        float accelerationFactor;
        /// <summary>
        /// Sorting layer ID looked up from the "Over" layer name in OnEnable and exposed read-only
        /// through SortingLayerOver.
        /// </summary>
        int sortingLayerOver;
        public int SortingLayerOver
        {
            get => sortingLayerOver;
        }
        
        /// <summary>
        /// Vibrates the current device equiped in the typical normal-heavy motors.
        /// </summary>
        /// <param name="intensity">A float number from 0 to 1,0 that indicates the vibration size.</param>
        /// <param name="timeMs">The amount of time, in milliseconds, that the vibration should last.</param>
        public void VibrateController(float intensity, float timeMs)
        {
            // Does nothing when the player has turned controller vibration off in settings.
            if (!PlayerSettings.GetControllerVibration())
            {
                return;
            }
            
            StartCoroutine(VibrateControllerInternal(intensity, timeMs));
            StartCoroutine(VibrateControllerInternal(intensity, timeMs));
        }

        /// <summary>
        /// Drives both motors at the same intensity, then resets haptics on whichever pad is
        /// current once the wait ends; with no gamepad it ends at once.
        /// </summary>
        IEnumerator VibrateControllerInternal(float intensity = 0.3f, float timeMs = 100f)
        {
            if (Gamepad.current != null)
            {
                Gamepad.current.SetMotorSpeeds(intensity, intensity);
                // WaitForSeconds uses scaled time, so 100 ms waits 0.1 s of game time, and a zero
                // time scale holds the rumble until time resumes.
                yield return new WaitForSeconds(timeMs / 1000f);
                Gamepad.current.ResetHaptics();
            }
        }
    }
}
