/*
 * Shows and edits one binding of one input action for each control scheme (keyboard, Xbox,
 * PlayStation, generic gamepad), keeping a label, a binding string and per-scheme buttons in step
 * with the Input System. Enabled instances share a static list, so one InputSystem.onActionChange
 * handler can refresh every instance whose action, map or asset has new bound controls. A rebind
 * starts at StartInteractiveRebindForScheme, which records the target scheme and highlights its
 * buttons. StartInteractiveRebind then finds the binding index through GetBindingIndex, and
 * PerformInteractiveRebind runs the Input System's interactive rebinding operation. Its completion
 * callback checks the pressed control's device and type and walks the parts of a composite one
 * after another. m_RebindOperation and the two scheme fields are shared state across these
 * methods, and CleanUpOperation must run after every operation to dispose it, drop the cancel
 * subscription and reset the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.LowLevel;
using UnityEngine.InputSystem.Utilities;
using UnityEngine.InputSystem.XInput;
using UnityEngine.Localization;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.UI;
using Utils;
using Object = UnityEngine.Object;

namespace Game.Hud.Options
{
    /// <summary>
    ///     Provides a UI for the binding of a single action.
    /// </summary>
    /// <remarks>
    ///     If you want to rebind single actions you can attach this to a UI prefab that can display the current binding for
    ///     an action and be used to initiate a rebind. The component also has to be configured with the action to display and
    ///     rebind.
    ///     It will automatically keep the UI in sync with action changes that occur from elsewhere (for example if the user
    ///     performs an interactive rebind or if bindings are reset).
    /// </remarks>
    public class RebindActionUI : MonoBehaviour
    {
        /// <summary>
        /// Read directly by OnEnable; assigning through actionReference also pushes the reference
        /// to all eight rebind buttons.
        /// </summary>
        [Tooltip("Reference to action that is to be rebound from the UI.")]
        [SerializeField]
        private InputActionReference m_Action;

        /// <summary>
        /// Compared with InputBinding.id.ToString() in GetBindingIndex, but only while
        /// controlSchemeToRebind is empty. When both are empty, index 0 is used instead.
        /// </summary>
        [SerializeField]
        private string m_BindingId;

        /// <summary>
        /// Its performed event is subscribed only while a rebind runs. Its binding path is also
        /// compared with a newly chosen binding, so choosing the cancel control can be told apart
        /// from pressing it to abort.
        /// </summary>
        [SerializeField]
        private InputActionReference m_CancelRebindAction;

        /// <summary>
        /// Passed to GetBindingDisplayString each time UpdateBindingDisplay builds the binding
        /// text.
        /// </summary>
        [SerializeField]
        private InputBinding.DisplayStringOptions m_DisplayStringOptions;

        /// <summary>
        /// Per-scheme containers switched by OnCurrentControlSchemeChanged: the keyboard one is
        /// always shown, and at most one of the three gamepad containers is shown with it.
        /// </summary>
        [SerializeField]
        private GameObject m_ActionKeybindKeyboard;

        [SerializeField]
        private GameObject m_ActionKeybindXbox;

        [SerializeField]
        private GameObject m_ActionKeybindPlaystation;

        [SerializeField]
        private GameObject m_ActionKeybindGamepad;

        /// <summary>
        /// Rebind buttons for each scheme; HighlightActiveRebindButton switches persistent OnClick
        /// listener 1 off on the chosen pair during a rebind, and CleanUpOperation sets it back to
        /// RuntimeOnly on all eight.
        /// </summary>
        [SerializeField]
        private NormalButton m_RebindActionKeyboard;

        [SerializeField]
        private NormalButton m_RebindActionXbox;

        [SerializeField]
        private NormalButton m_RebindActionPlaystation;

        [SerializeField]
        private NormalButton m_RebindActionGamepad;

        /// <summary>
        /// Composite buttons are active only when the input controller reports a composite binding
        /// for that scheme, and after a non-final composite part is accepted the visible scheme's
        /// composite button is highlighted.
        /// </summary>
        [SerializeField]
        private NormalButton m_RebindActionCompositeKeyboard;

        [SerializeField]
        private NormalButton m_RebindActionCompositeXbox;

        [SerializeField]
        private NormalButton m_RebindActionCompositeGamepad;

        [SerializeField]
        private NormalButton m_RebindActionCompositePlaystation;

        /// <summary>
        /// Shown only while IsActionRebound finds overrides on the resolved binding.
        /// </summary>
        [SerializeField]
        private NormalButton m_ResetBindingOverrideButton;

        /// <summary>
        /// Shown whenever the action reference resolves to an action, whether or not a binding is
        /// found.
        /// </summary>
        [SerializeField]
        private NormalButton m_RemoveBindingButton;

        public Selectable FirstSelected;

        [SerializeField]
        private GameObject m_DuplicateKeyPressedText;

        /// <summary>
        /// Shown and shaken when the pressed control has the wrong type; when null, the warning is
        /// skipped but the slot is still rebound again.
        /// </summary>
        [SerializeField]
        private GameObject m_IncorrectBindingTypeText;

        /// <summary>
        /// Its string reference gets the expected control type, lowercased, as its only argument
        /// just before the warning plays.
        /// </summary>
        [SerializeField]
        private LocalizeStringEvent m_IncorrectBindingTypeString;

        [Tooltip("Text label that will receive the name of the action. Optional. Set to None to have the rebind UI not show a label for the action.")]
        [SerializeField]
        private TextMeshProUGUI m_ActionLabel;

        /// <summary>
        /// Searched for the key "keybind_" plus the action name; when null the action label is left
        /// empty.
        /// </summary>
        [SerializeField]
        private LocalizedStringTable m_StringTable;

        /// <summary>
        /// Asked for the same key when the current table's entry is missing or blank.
        /// </summary>
        [SerializeField]
        private Locale m_FallbackLocale;

        /// <summary>
        /// Written into the binding text only when there is neither an overlay nor a rebind prompt
        /// label.
        /// </summary>
        [SerializeField]
        private CachedLocalizedString m_LsWaiting;

        /// <summary>
        /// Formatted with the composite part's name; the result becomes the part argument of the
        /// two prompts below.
        /// </summary>
        [SerializeField]
        private CachedLocalizedString m_LsWaitingForComposite;

        /// <summary>
        /// Used when the operation has an expected control type; gets the part name and the
        /// lowercased type.
        /// </summary>
        [SerializeField]
        private CachedLocalizedString m_LsWaitingWithType;

        /// <summary>
        /// Used when no control type is expected; gets only the part name, which is empty for a
        /// non-composite binding.
        /// </summary>
        [SerializeField]
        private CachedLocalizedString m_LsWaitingWithoutType;

        [Tooltip("Text label that will receive the current, formatted binding string.")]
        [SerializeField]
        private TextMeshProUGUI m_BindingText;

        [Tooltip("Optional UI that will be shown while a rebind is in progress.")]
        [SerializeField]
        private GameObject m_RebindOverlay;

        [Tooltip("Optional text label that will be updated with prompt for user input.")]
        [SerializeField]
        private TextMeshProUGUI m_RebindText;

        [Tooltip("Event that is triggered when the way the binding is display should be updated. This allows displaying bindings in custom ways, e.g. using images instead of text.")]
        [SerializeField]
        private UpdateBindingUIEvent m_UpdateBindingUIEvent;

        [Tooltip("Event that is triggered when an interactive rebind is being initiated. This can be used, for example, to implement custom UI behavior while a rebind is in progress. It can also be used to further customize the rebind.")]
        [SerializeField]
        private InteractiveRebindEvent m_RebindStartEvent;

        [Tooltip("Event that is triggered when an interactive rebind is complete or has been aborted.")]
        [SerializeField]
        private InteractiveRebindEvent m_RebindStopEvent;

        /// <summary>
        /// Non-null only between PerformInteractiveRebind and CleanUpOperation (or OnDisable);
        /// OnActionRebindStarted and CancelRebindAction act on it.
        /// </summary>
        private InputActionRebindingExtensions.RebindingOperation m_RebindOperation;

        /// <summary>
        /// Created by the first OnEnable and set back to null when the last instance disables, so
        /// onActionChange is subscribed exactly once while any instance is enabled.
        /// </summary>
        private static List<RebindActionUI> s_RebindActionUIs;

        /// <summary>
        /// Binding group used by GetBindingIndex and by the device check; Xbox and Playstation
        /// choices map to "Gamepad". CleanUpOperation does not clear it, so later display refreshes
        /// keep resolving bindings for the last scheme set.
        /// </summary>
        private string controlSchemeToRebind;
        /// <summary>
        /// The scheme the user picked, including Xbox and Playstation, kept so retries and
        /// continued composite rebinds can re-highlight the matching buttons.
        /// </summary>
        private string visibleControlSchemeToRebind;

        private Sequence duplicateKeyAnimation;
        /// <summary>
        /// Holds the running wrong-type warning so it can be completed early when a rebind ends or
        /// another warning starts; its own OnComplete sets it back to null.
        /// </summary>
        private Sequence incorrectBindingTypeAnimation;

        /// <summary>
        ///     Reference to action that is to be rebound from the UI.
        /// </summary>
        /// <seealso cref="bindingId" />
        public InputActionReference actionReference
        {
            get => m_Action;
            // The value must not be null, because the composite checks read m_Action.action
            // straight away. Composite buttons are shown per scheme, then the containers, label
            // and binding text are refreshed in that order.
            set
            {
                m_Action = value;
                m_RebindActionKeyboard.KeybindAction    = m_Action;
                m_RebindActionXbox.KeybindAction        = m_Action;
                m_RebindActionPlaystation.KeybindAction = m_Action;
                m_RebindActionGamepad.KeybindAction     = m_Action;

                m_RebindActionCompositeKeyboard.KeybindAction    = m_Action;
                m_RebindActionCompositeXbox.KeybindAction        = m_Action;
                m_RebindActionCompositePlaystation.KeybindAction = m_Action;
                m_RebindActionCompositeGamepad.KeybindAction     = m_Action;

                m_RebindActionCompositeKeyboard.gameObject.SetActive(Ctx.Deps.InputController
                    .ActionHasCompositeBinding(m_Action.action, "Keyboard"));
                m_RebindActionCompositeXbox.gameObject.SetActive(Ctx.Deps.InputController
                    .ActionHasCompositeBinding(m_Action.action, "Xbox"));
                m_RebindActionCompositePlaystation.gameObject.SetActive(Ctx.Deps.InputController
                    .ActionHasCompositeBinding(m_Action.action, "Playstation"));
                m_RebindActionCompositeGamepad.gameObject.SetActive(Ctx.Deps.InputController
                    .ActionHasCompositeBinding(m_Action.action, "Gamepad"));
                // The handler ignores both arguments, so the current scheme is passed twice just
                // to rerun the container selection.
                OnCurrentControlSchemeChanged(Ctx.Deps.InputController.CurrentControlScheme,
                    Ctx.Deps.InputController.CurrentControlScheme);
                UpdateActionLabel();
                UpdateBindingDisplay();
            }
        }

        /// <summary>
        ///     ID (in string form) of the binding that is to be rebound on the action.
        /// </summary>
        /// <seealso cref="InputBinding.id" />
        public string bindingId
        {
            get => m_BindingId;
            set
            {
                m_BindingId = value;
                // Refresh so the text and the reset button reflect the newly chosen binding.
                UpdateBindingDisplay();
            }
        }

        public InputBinding.DisplayStringOptions displayStringOptions
        {
            get => m_DisplayStringOptions;
            set
            {
                m_DisplayStringOptions = value;
                UpdateBindingDisplay();
            }
        }

        /// <summary>
        ///     Text component that receives the name of the action. Optional.
        /// </summary>
        public TextMeshProUGUI actionLabel
        {
            get => m_ActionLabel;
            set
            {
                m_ActionLabel = value;
                UpdateActionLabel();
            }
        }

        /// <summary>
        ///     Text component that receives the display string of the binding. Can be <c>null</c>.
        /// </summary>
        public TextMeshProUGUI bindingText
        {
            get => m_BindingText;
            set
            {
                m_BindingText = value;
                UpdateBindingDisplay();
            }
        }

        /// <summary>
        ///     Optional text label that will be updated with prompt for user input.
        /// </summary>
        public TextMeshProUGUI rebindPrompt
        {
            get => m_RebindText;
            set => m_RebindText = value;
        }

        /// <summary>
        ///     Optional UI that is activated when an interactive rebind is started and deactivated when the rebind is finished.
        ///     This is normally used to display an overlay over the current UI while the system is waiting for a
        ///     binding to be entered.
        /// </summary>
        public GameObject rebindOverlay
        {
            get => m_RebindOverlay;
            set => m_RebindOverlay = value;
        }

        public UpdateBindingUIEvent updateBindingUIEvent
        {
            get
            {
                // Created lazily so listeners can be added from code even when nothing was
                // serialized.
                if (m_UpdateBindingUIEvent == null)
                    m_UpdateBindingUIEvent = new UpdateBindingUIEvent();
                return m_UpdateBindingUIEvent;
            }
        }

        /// <summary>
        ///     Event that is triggered when an interactive rebind is being initiated. This can be used, for example,
        ///     to implement custom UI behavior while a rebind is in progress. It can also be used to further
        ///     customize the rebind.
        /// </summary>
        /// <seealso cref="InputActionRebindingExtensions.RebindingOperation.OnApplyBinding" />
        public InteractiveRebindEvent startRebindEvent
        {
            get
            {
                if (m_RebindStartEvent == null)
                    m_RebindStartEvent = new InteractiveRebindEvent();
                return m_RebindStartEvent;
            }
        }

        /// <summary>
        ///     Event that is triggered when an interactive rebind is complete or has been aborted.
        /// </summary>
        public InteractiveRebindEvent stopRebindEvent
        {
            get
            {
                if (m_RebindStopEvent == null)
                    m_RebindStopEvent = new InteractiveRebindEvent();
                return m_RebindStopEvent;
            }
        }

        /// <summary>
        ///     Current interactive rebind in progress, if any.
        /// </summary>
        /// <value>Ongoing rebind or <c>null</c>.</value>
        /// <remarks>
        ///     This is non-null if an interactive rebind is currently in progress and <c>null</c> otherwise.
        /// </remarks>
        /// <seealso cref="InputActionRebindingExtensions.RebindingOperation" />
        public InputActionRebindingExtensions.RebindingOperation ongoingRebind => m_RebindOperation;

        protected void OnEnable()
        {
            // The instance is registered before the null action check, so OnDisable's Remove
            // always finds it.
            if (s_RebindActionUIs == null)
                s_RebindActionUIs = new List<RebindActionUI>();
            s_RebindActionUIs.Add(this);
            // The handler is static, so only the instance that makes the list non-empty subscribes
            // it.
            if (s_RebindActionUIs.Count == 1)
                InputSystem.onActionChange += OnActionChange;

            // Without an action, composite visibility, the label, container selection and the
            // event subscriptions are all skipped.
            if (m_Action == null) return;
            m_RebindActionCompositeKeyboard.gameObject.SetActive(Ctx.Deps.InputController.ActionHasCompositeBinding(m_Action.action, "Keyboard"));
            m_RebindActionCompositeXbox.gameObject.SetActive(Ctx.Deps.InputController.ActionHasCompositeBinding(m_Action.action, "Xbox"));
            m_RebindActionCompositePlaystation.gameObject.SetActive(Ctx.Deps.InputController.ActionHasCompositeBinding(m_Action.action, "Playstation"));
            m_RebindActionCompositeGamepad.gameObject.SetActive(Ctx.Deps.InputController.ActionHasCompositeBinding(m_Action.action, "Gamepad"));
            UpdateActionLabel();
            OnCurrentControlSchemeChanged(Ctx.Deps.InputController.CurrentControlScheme,
                Ctx.Deps.InputController.CurrentControlScheme);

            Ctx.Deps.EventManager.CurrentControlSchemeChanged += OnCurrentControlSchemeChanged;
            Ctx.Deps.EventManager.RebindActionStarted += OnActionRebindStarted;
        }

        protected void OnDisable()
        {
            // If the cancel callback runs here, it has already disposed the operation and cleared
            // the field, so the later calls do nothing.
            m_RebindOperation?.Cancel();
            m_RebindOperation?.Dispose();
            m_RebindOperation = null;

            s_RebindActionUIs.Remove(this);
            // Unsubscribes the static handler and drops the list once no instance is left enabled.
            if (s_RebindActionUIs.Count == 0)
            {
                s_RebindActionUIs = null;
                InputSystem.onActionChange -= OnActionChange;
            }

            Ctx.Deps.EventManager.CurrentControlSchemeChanged -= OnCurrentControlSchemeChanged;
            Ctx.Deps.EventManager.RebindActionStarted -= OnActionRebindStarted;
        }

        private void OnDestroy()
        {
            // Stops the warning tweens so their callbacks cannot touch this object after it is
            // destroyed.
            duplicateKeyAnimation?.Kill();
            incorrectBindingTypeAnimation?.Kill();
        }

        /// <summary>
        /// Picks containers from the type of Gamepad.current, not from the scheme strings. For
        /// example, with a DualShock pad only the keyboard and PlayStation containers show, and
        /// with no gamepad at all neither type test matches, so the generic gamepad container
        /// shows.
        /// </summary>
        private void OnCurrentControlSchemeChanged(string currentControlScheme, string previousControlScheme)
        {
            if (m_ActionKeybindKeyboard == null)
            {
                return;
            }

            m_ActionKeybindKeyboard.SetActiveWithCheck(true);

            // Actions named in keyboardOnlyBindables get the keyboard container only.
            if (keyboardOnlyBindables.Contains(actionReference.action.name))
            {
                m_ActionKeybindXbox.SetActiveWithCheck(false);
                m_ActionKeybindPlaystation.SetActiveWithCheck(false);
                m_ActionKeybindGamepad.SetActiveWithCheck(false);
                return;
            }

            if (Gamepad.current is DualShockGamepad)
            {
                m_ActionKeybindXbox.SetActiveWithCheck(false);
                m_ActionKeybindPlaystation.SetActiveWithCheck(true);
                m_ActionKeybindGamepad.SetActiveWithCheck(false);
                return;
            }

            if (Gamepad.current is XInputController)
            {
                m_ActionKeybindXbox.SetActiveWithCheck(true);
                m_ActionKeybindPlaystation.SetActiveWithCheck(false);
                m_ActionKeybindGamepad.SetActiveWithCheck(false);
                return;
            }

            m_ActionKeybindXbox.SetActiveWithCheck(false);
            m_ActionKeybindPlaystation.SetActiveWithCheck(false);
            m_ActionKeybindGamepad.SetActiveWithCheck(true);
        }

        /// <summary>
        /// StartInteractiveRebind on any instance raises this event, so each other instance cancels
        /// its own running rebind. The instance that raised it skips the cancel because the action
        /// id matches; this also means two instances bound to the same action do not cancel each
        /// other.
        /// </summary>
        private void OnActionRebindStarted(Guid reboundAction)
        {
            if (reboundAction == actionReference.action.id) return;

            if (m_RebindOperation == null) return;
            m_RebindOperation.Cancel();
        }

        private static void OnActionChange(object obj, InputActionChange change)
        {
            // Only interested in actions being re-resolved.
            if (change != InputActionChange.BoundControlsChanged)
                return;

            // obj may be an action, a map or an asset. Whichever was passed fills its own level
            // and the levels above it. For a whole asset, action and map stay null and only the
            // asset comparison can match.
            var action    = obj as InputAction;
            var actionMap = action?.actionMap ?? obj as InputActionMap;
            var actionAsset = actionMap?.asset ?? obj as InputActionAsset;

            for (var i = 0; i < s_RebindActionUIs.Count; ++i)
            {
                var component = s_RebindActionUIs[i];
                var referencedAction = component.actionReference?.action;
                if (referencedAction == null)
                {
                    continue;
                }

                // A component is refreshed when its action is the changed action, lives in the
                // changed map, or lives in the changed asset.
                if (referencedAction != action && referencedAction.actionMap != actionMap &&
                    referencedAction.actionMap?.asset != actionAsset)
                {
                    continue;
                }

                component.UpdateBindingDisplay();
            }
        }

        /// <summary>
        /// Returns false with bindingIndex -1 when there is no action. When the action exists but
        /// no binding resolves, the action is still returned through the out parameter and an error
        /// is logged.
        /// </summary>
        public bool ResolveActionAndBinding(out InputAction action, out int bindingIndex)
        {
            bindingIndex = -1;

            action = m_Action?.action;
            if (action == null)
                return false;

            bindingIndex = GetBindingIndex(action);
            if (bindingIndex == -1)
            {
                Debug.LogError($"Cannot find binding on '{action}'", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// A pending control scheme takes priority over m_BindingId. This component's scheme and
        /// binding id are also applied when the method is called for other actions, such as the
        /// cancel action or the UI actions.
        /// </summary>
        private int GetBindingIndex(InputAction action)
        {
            var bindingIndex = -1;
            if (string.IsNullOrEmpty(m_BindingId) && string.IsNullOrEmpty(controlSchemeToRebind))
            {
                if (action.bindings.Count > 0)
                    bindingIndex = 0;
            }
            else
            {
                // Look up binding index.
                if (string.IsNullOrEmpty(controlSchemeToRebind))
                {
                    // IndexOf yields -1 when no binding has that id.
                    bindingIndex = action.bindings.IndexOf(x => x.id.ToString() == bindingId);
                }
                else
                {
                    // The index is looked up on PlayerInput's action of the same name and then
                    // used against the action that was passed in.
                    var actionToRebind = Ctx.Deps.InputController.PlayerInput.actions[action.name];
                    bindingIndex = actionToRebind.GetBindingIndex(controlSchemeToRebind);
                    // For example, "Playstation" with no Playstation-group binding falls back to
                    // the first "Gamepad" binding, while "Keyboard" or "Gamepad" with no match
                    // stays at -1 and logs an error.
                    if (bindingIndex == -1 && controlSchemeToRebind != "Keyboard" && controlSchemeToRebind != "Gamepad")
                        bindingIndex = actionToRebind.GetBindingIndex("Gamepad");
                    if (bindingIndex == -1)
                        Debug.LogError("No binding found in InputActions to override for " + actionToRebind.name +
                                       " This action cannot be rebound on " + controlSchemeToRebind);
                }
            }

            return bindingIndex;
        }

        /// <summary>
        ///     Trigger a refresh of the currently displayed binding.
        /// </summary>
        public void UpdateBindingDisplay()
        {
            // Uses GetBindingIndex directly, so a missing binding only leaves the text empty here.
            // The IsActionRebound call further down still logs through ResolveActionAndBinding.
            var displayString     = string.Empty;
            string deviceLayoutName = null;
            string controlPath    = null;

            // Get display string from action.
            var action = m_Action?.action;
            if (action != null)
            {
                var bindingIndex = GetBindingIndex(action);
                if (bindingIndex != -1)
                    displayString = action.GetBindingDisplayString(bindingIndex, out deviceLayoutName, out controlPath,
                        displayStringOptions);
            }

            // Set on label (if any).
            if (m_BindingText != null)
            {
                m_BindingText.text = displayString;
            }

            // Give listeners a chance to configure UI in response.
            m_UpdateBindingUIEvent?.Invoke(this, displayString, deviceLayoutName, controlPath);
            
            // Both buttons must be assigned, because these calls are not null-guarded.
            m_ResetBindingOverrideButton.gameObject.SetActiveWithCheck(IsActionRebound());
            m_RemoveBindingButton.gameObject.SetActiveWithCheck(action != null);
        }

        /// <summary>
        ///     Update the label of the action (if any is set).
        /// </summary>
        private void UpdateActionLabel()
        {
            // Lookup order is the current table entry, then the fallback locale, then the raw
            // action name. For example, action "Jump" reads key "keybind_Jump", and if both
            // lookups are blank the label reads "Jump".
            if (m_ActionLabel != null)
            {
                var action = m_Action?.action;
                if (action == null || m_StringTable == null)
                {
                    m_ActionLabel.text = string.Empty;
                    return;
                }

                // Reads the entry from the table GetTable returns; a missing entry gives null,
                // which becomes an empty string.
                var actionReference = ((DetailedLocalizationTable<StringTableEntry>)m_StringTable.GetTable())
                    .GetEntry("keybind_" + action.name);
                var localizedString = actionReference?.Value ?? string.Empty;

                if (localizedString.IsNullEmptyOrWhiteSpace())
                {
                    // The fallback locale is asked only when the first lookup gave a blank value.
                    localizedString =
                        LocalizationSettings.StringDatabase.GetLocalizedString(m_StringTable.TableReference,
                            "keybind_" + action.name,
                            m_FallbackLocale) ?? string.Empty;
                }

                if (!localizedString.IsNullEmptyOrWhiteSpace())
                {
                    m_ActionLabel.text = localizedString;
                }
                else
                {
                    m_ActionLabel.text = action.name;
                }
            }
        }

        /// <summary>
        ///     Remove current binding overrides.
        /// </summary>
        /// <seealso cref="InputActionRebindingExtensions.RemoveAllBindingOverrides(InputAction)" />
        public void ResetToDefault()
        {
            // The resolve step acts as a guard: nothing is reset unless the action has a binding
            // for the current scheme or id.
            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
                return;

            // Removes every override on the action, so all schemes are reset, not only the
            // resolved binding.
            action.RemoveAllBindingOverrides();
            // Overrides of the whole InputActions asset are saved as JSON and passed to
            // PlayerSettings.SetKeyBinds before listeners are told the keybinds changed.
            PlayerSettings.SetKeyBinds(Ctx.Deps.InputActions.asset.SaveBindingOverridesAsJson());
            Ctx.Deps.EventManager.TriggerKeybindUpdated();
            UpdateBindingDisplay();
        }

        /// <summary>
        ///     Unbind the given binding
        /// </summary>
        public void RemoveBinding()
        {
            // Setting the scheme first makes GetBindingIndex pick the binding of the scheme in
            // use. For example, "Xbox" with only Gamepad-group bindings resolves to the first
            // Gamepad binding.
            controlSchemeToRebind = Ctx.Deps.InputController.CurrentControlScheme;
            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
                return;

            // An empty, non-null override path leaves the binding in place but bound to no
            // control, and interactions and processors are cleared with it.
            action.ApplyBindingOverride(bindingIndex, new InputBinding
            {
                overridePath = "",
                interactions = "",
                processors   = ""
            });
            PlayerSettings.SetKeyBinds(Ctx.Deps.InputActions.asset.SaveBindingOverridesAsJson());
            Ctx.Deps.EventManager.TriggerKeybindUpdated();
            UpdateBindingDisplay();
        }

        public void StartInteractiveRebindForScheme(string controlScheme)
        {
            // Must come first, because it sets controlSchemeToRebind, which GetBindingIndex reads
            // during StartInteractiveRebind. An unknown scheme throws before any rebind starts.
            HighlightActiveRebindButton(controlScheme);
            StartInteractiveRebind();
        }

        private void HighlightActiveRebindButton(string controlScheme)
        {
            visibleControlSchemeToRebind = controlScheme;
            // Xbox and Playstation both rebind the "Gamepad" group. Each case highlights its own
            // plain and composite buttons, sets the other six to Default, and switches listener 1
            // off on the chosen pair.
            switch (controlScheme)
            {
                case "Keyboard":
                    controlSchemeToRebind                = controlScheme;
                    m_RebindActionKeyboard.ButtonState   = CustomButtonState.Highlighted;
                    m_RebindActionGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionPlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionCompositeKeyboard.ButtonState   = CustomButtonState.Highlighted;
                    m_RebindActionCompositeGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionCompositeXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionCompositePlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionKeyboard.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionCompositeKeyboard.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionKeyboard.Highlight();
                    m_RebindActionCompositeKeyboard.Highlight();
                    break;
                case "Gamepad":
                    controlSchemeToRebind                = "Gamepad";
                    m_RebindActionKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionGamepad.ButtonState    = CustomButtonState.Highlighted;
                    m_RebindActionXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionPlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionCompositeKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionCompositeGamepad.ButtonState    = CustomButtonState.Highlighted;
                    m_RebindActionCompositeXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionCompositePlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionGamepad.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionCompositeGamepad.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);

                    m_RebindActionGamepad.Highlight();
                    m_RebindActionCompositeGamepad.Highlight();
                    break;
                case "Xbox":
                    controlSchemeToRebind                = "Gamepad";
                    m_RebindActionKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionXbox.ButtonState       = CustomButtonState.Highlighted;
                    m_RebindActionPlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionCompositeKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionCompositeGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionCompositeXbox.ButtonState       = CustomButtonState.Highlighted;
                    m_RebindActionCompositePlaystation.ButtonState = CustomButtonState.Default;

                    m_RebindActionXbox.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionCompositeXbox.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionXbox.Highlight();
                    m_RebindActionCompositeXbox.Highlight();
                    break;
                case "Playstation":
                    controlSchemeToRebind                = "Gamepad";
                    m_RebindActionKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionPlaystation.ButtonState = CustomButtonState.Highlighted;

                    m_RebindActionCompositeKeyboard.ButtonState   = CustomButtonState.Default;
                    m_RebindActionCompositeGamepad.ButtonState    = CustomButtonState.Default;
                    m_RebindActionCompositeXbox.ButtonState       = CustomButtonState.Default;
                    m_RebindActionCompositePlaystation.ButtonState = CustomButtonState.Highlighted;

                    m_RebindActionPlaystation.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionCompositePlaystation.OnClick.SetPersistentListenerState(1, UnityEventCallState.Off);
                    m_RebindActionPlaystation.Highlight();
                    m_RebindActionCompositePlaystation.Highlight();
                    break;
                default:
                    // Both scheme fields are cleared before throwing, so a failed call leaves no
                    // scheme pending.
                    visibleControlSchemeToRebind = String.Empty;
                    controlSchemeToRebind        = String.Empty;
                    throw new NotImplementedException("Control scheme to rebind is not implemented");
            }
        }


        /// <summary>
        ///     Initiate an interactive rebind that lets the player actuate a control to choose a new binding
        ///     for the action.
        /// </summary>
        public void StartInteractiveRebind()
        {
            // Raised before resolving, so other instances cancel their rebinds even if this one
            // finds nothing to rebind.
            Ctx.Deps.EventManager.TriggerRebindActionStarted(actionReference.action.id);
            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
                return;

            // If the binding is a composite, we need to rebind each part in turn.
            if (action.bindings[bindingIndex].isComposite || action.bindings[bindingIndex].isPartOfComposite)
            {
                // A resolved index of 0 is taken to be the composite entry, so rebinding starts at
                // index 1. For example, with bindings [0 composite, 1 up, 2 down], the rebind
                // begins at 1 with allCompositeParts set. Nothing starts unless the chosen index
                // holds a composite part.
                var firstPartIndex = bindingIndex == 0 ? bindingIndex + 1 : bindingIndex;
                if (firstPartIndex < action.bindings.Count && action.bindings[firstPartIndex].isPartOfComposite)
                {
                    PerformInteractiveRebind(action, firstPartIndex, true);
                }
            }
            else
            {
                PerformInteractiveRebind(action, bindingIndex);
            }
        }

        private void PerformInteractiveRebind(InputAction action, int bindingIndex, bool allCompositeParts = false)
        {
            // Cancel previous rebind.
            m_RebindOperation?.Cancel();

            // The action and the game controls stay disabled while waiting, so the pressed control
            // does not also trigger gameplay.
            action.Disable();
            Ctx.Deps.InputController.DisableControls(false);

            // Every retry and continuation path runs CleanUpOperation, which removes this handler,
            // before calling back in here, so subscriptions do not pile up.
            Ctx.Deps.InputActions.FindAction(m_CancelRebindAction.action.id.ToString()).performed += CancelRebindAction;

            // Configure the rebind.
            m_RebindOperation = action.PerformInteractiveRebinding(bindingIndex)
                .WithMatchingEventsBeingSuppressed()
                .OnCancel(
                    operation =>
                    {
                        // Cancel restores input, hides the overlay, refreshes the text, disposes
                        // the operation, and completes any warning with callbacks so its text is
                        // hidden straight away.
                        action.Enable();
                        Ctx.Deps.InputController.EnableControls();

                        m_RebindStopEvent?.Invoke(this, operation);
                        if (m_RebindOverlay != null)
                            m_RebindOverlay.SetActive(false);
                        UpdateBindingDisplay();
                        CleanUpOperation();
                        duplicateKeyAnimation?.Complete(true);
                        incorrectBindingTypeAnimation?.Complete(true);
                    })
                .OnComplete(
                    operation =>
                    {
                        // The pressed control's device has to be supported by the control scheme
                        // being rebound. On a mismatch the override is dropped and the same slot
                        // is rebound again.
                        var schemeToRebind = string.IsNullOrEmpty(controlSchemeToRebind)
                            ? null
                            : Ctx.Deps.InputController.PlayerInput.actions.FindControlScheme(controlSchemeToRebind);
                        if (operation.selectedControl != null && schemeToRebind.HasValue &&
                            !schemeToRebind.Value.SupportsDevice(operation.selectedControl.device))
                        {
                            Debug.Log(
                                $"Attempt to bind keybind {action.bindings[bindingIndex]} from unexpected control group");
                            // Removing the override puts the slot back on its unoverridden path.
                            // The action stays disabled, and the same slot is rebound again.
                            action.RemoveBindingOverride(bindingIndex);
                            CleanUpOperation();
                            PerformInteractiveRebind(action, bindingIndex, allCompositeParts);
                            // CleanUpOperation cleared every highlight, so the picked scheme's
                            // buttons are highlighted again after the new operation starts.
                            HighlightActiveRebindButton(visibleControlSchemeToRebind);
                            return;
                        }

                        // The type check uses the control that was pressed; when there is none, or
                        // the action expects no type, the type check is skipped.
                        if (operation.selectedControl != null &&
                            !string.IsNullOrEmpty(m_RebindOperation.expectedControlType))
                        {
                            // Button and Key are accepted for each other even when layout
                            // inheritance alone would reject them. For example, expecting "Key"
                            // and pressing a gamepad control with layout "Button" passes, while
                            // pressing a "Stick" when "Button" is expected fails.
                            bool typesAreInterchangeable =
                                (m_RebindOperation.expectedControlType == "Button" ||
                                 m_RebindOperation.expectedControlType == "Key") &&
                                (operation.selectedControl.layout == "Button" ||
                                 operation.selectedControl.layout == "Key");

                            if (!InputSystem.IsFirstLayoutBasedOnSecond(operation.selectedControl.layout,
                                    m_RebindOperation.expectedControlType) &&
                                typesAreInterchangeable == false)
                            {
                                Debug.Log(
                                    $"Attempt to bind keybind {action.bindings[bindingIndex]} from unexpected control type {operation.selectedControl.layout} instead of {m_RebindOperation.expectedControlType}");
                                if (m_IncorrectBindingTypeText != null)
                                {
                                    // Any earlier warning is completed first so sequences never
                                    // overlap. The new one shows the text, shakes it for 1 second,
                                    // waits 2 seconds, hides it and clears the field.
                                    m_IncorrectBindingTypeString.StringReference.Arguments = new object[]
                                        {m_RebindOperation.expectedControlType.ToLower()};
                                    duplicateKeyAnimation?.Complete(true);
                                    incorrectBindingTypeAnimation?.Complete(true);
                                    incorrectBindingTypeAnimation = DOTween.Sequence()
                                        .PrependCallback(() => m_IncorrectBindingTypeText.SetActive(true))
                                        .Append(((RectTransform)m_IncorrectBindingTypeText.transform).DOShakeAnchorPos(1.0f))
                                        .AppendInterval(2.0f)
                                        .AppendCallback(() => m_IncorrectBindingTypeText.SetActive(false))
                                        .OnComplete(() => { incorrectBindingTypeAnimation = null; }).Play();
                                }

                                action.RemoveBindingOverride(bindingIndex);
                                CleanUpOperation();
                                PerformInteractiveRebind(action, bindingIndex, allCompositeParts);
                                HighlightActiveRebindButton(visibleControlSchemeToRebind);
                                return;
                            }
                        }
                        
                        // In a composite run, a part whose path equals the binding just before it
                        // is rejected and asked for again. For example, binding W to down right
                        // after W went to up triggers this. bindingIndex is at least 1 here,
                        // because composite runs start after index 0.
                        if (allCompositeParts && action.bindings[bindingIndex - 1].effectivePath == action.bindings[bindingIndex].effectivePath)
                        {
                            action.RemoveBindingOverride(bindingIndex);
                            CleanUpOperation();
                            PerformInteractiveRebind(action, bindingIndex, allCompositeParts);
                            HighlightActiveRebindButton(visibleControlSchemeToRebind);
                            return;
                        }

                        // Input is enabled again even when another composite part follows; the
                        // next PerformInteractiveRebind disables it.
                        action.Enable();
                        Ctx.Deps.InputController.EnableControls();

                        if (m_RebindOverlay != null)
                            m_RebindOverlay.SetActive(false);
                        m_RebindStopEvent?.Invoke(this, operation);


                        // reRebinding is true on the last step: either not a composite run, or no
                        // composite part follows. For example, with parts at 1 to 4 and 5
                        // bindings, finishing index 4 gives true and finishing index 2 gives
                        // false.
                        var reRebinding = (allCompositeParts &&
                                           (bindingIndex + 1 < action.bindings.Count &&
                                            action.bindings[bindingIndex + 1].isPartOfComposite)) == false;
                        // Only on the last step, a new binding equal to the cancel action's
                        // binding is handed to CancelRebindAction. The cancel binding is resolved
                        // with this component's scheme.
                        if (reRebinding &&
                            action.bindings[bindingIndex].effectivePath == m_CancelRebindAction.action
                                .bindings[GetBindingIndex(m_CancelRebindAction.action)].effectivePath)
                        {
                            CancelRebindAction(new InputAction.CallbackContext());
                            // If that call left m_RebindOperation null, cleanup has already run,
                            // so completion stops after notifying stop listeners.
                            if (m_RebindOperation == null)
                            {
                                m_RebindStopEvent?.Invoke(this, operation);
                                return;
                            }
                        }

                        // Refresh comes before cleanup. Cleanup wipes highlights, which is why the
                        // composite highlight below is set afterward.
                        UpdateBindingDisplay();
                        CleanUpOperation();

                        if (allCompositeParts)
                        {
                            if (!reRebinding)
                            {
                                // Moves the highlight from the plain button to the visible
                                // scheme's composite button, announces the partial update, and
                                // then rebinds the next part. controlSchemeToRebind is left as it
                                // was, so the next part's device check uses the same scheme.
                                switch (visibleControlSchemeToRebind)
                                {
                                    case "Keyboard":
                                        m_RebindActionKeyboard.ClearHighlight();
                                        m_RebindActionCompositeKeyboard.Highlight();
                                        break;
                                    case "Gamepad":
                                        m_RebindActionGamepad.ClearHighlight();
                                        m_RebindActionCompositeGamepad.Highlight();
                                        break;
                                    case "Xbox":
                                        m_RebindActionXbox.ClearHighlight();
                                        m_RebindActionCompositeXbox.Highlight();
                                        break;
                                    case "Playstation":
                                        m_RebindActionPlaystation.ClearHighlight();
                                        m_RebindActionCompositePlaystation.Highlight();
                                        break;
                                }

                                Ctx.Deps.EventManager.TriggerKeybindUpdated();
                                PerformInteractiveRebind(action, bindingIndex + 1, true);
                            }
                            else
                            {
                                // The last composite part is done, so every composite highlight is
                                // cleared before listeners are told.
                                m_RebindActionCompositeKeyboard.ClearHighlight();
                                m_RebindActionCompositeGamepad.ClearHighlight();
                                m_RebindActionCompositeXbox.ClearHighlight();
                                m_RebindActionCompositePlaystation.ClearHighlight();
                                Ctx.Deps.EventManager.TriggerKeybindUpdated();
                            }
                        }
                        else
                        {
                            Ctx.Deps.EventManager.TriggerKeybindUpdated();
                        }

                        // An accepted step cuts short any warning that is still playing.
                        duplicateKeyAnimation?.Complete(true);
                        incorrectBindingTypeAnimation?.Complete(true);
                    });


            // Give listeners a chance to act on the rebind starting.
            if (m_RebindOverlay != null)
                m_RebindOverlay.SetActive(true);

            // The prompt is filled by a coroutine because a composite part's localized name may
            // have to be waited for.
            if (m_RebindText != null)
                StartCoroutine(SetWaitingText(action, bindingIndex));
            if (m_RebindOverlay == null && m_RebindText == null && m_BindingText != null)
                m_LsWaiting.FillLocalizedString(s => m_BindingText.text = s);

            // Listeners receive the configured operation before Start, so they can still change
            // it.
            m_RebindStartEvent?.Invoke(this, m_RebindOperation);

            m_RebindOperation.Start();
        }
        
        /// <summary>
        /// For a non-composite binding nothing yields before the prompt is set, so the text is
        /// written during StartCoroutine, before the operation starts. For a composite part, the
        /// localized part name is awaited first and then passed into the chosen prompt.
        /// </summary>
        private System.Collections.IEnumerator SetWaitingText(InputAction action, int bindingIndex)
        {
            var partName = string.Empty;
            if (action.bindings[bindingIndex].isPartOfComposite)
            {
                m_LsWaitingForComposite.FillLocalizedString(s => partName = s, action.bindings[bindingIndex].name);
                yield return m_LsWaitingForComposite.WaitForString();
            }

            // Without an expected type, the prompt without a type is used.
            var expectedControlType = m_RebindOperation.expectedControlType?.ToLower();
            if (string.IsNullOrEmpty(expectedControlType))
            {
                m_LsWaitingWithoutType.FillLocalizedString(s => m_RebindText.text = s, partName);
            }
            else
            {
                m_LsWaitingWithType.FillLocalizedString(s => m_RebindText.text = s, partName, expectedControlType);
            }

            yield break;
        }

        /// <summary>
        /// Must run once per finished or abandoned operation. It disposes the operation, removes
        /// the cancel handler, sets all ten buttons to Default and clears their highlights, and
        /// turns listener 1 back to RuntimeOnly on all eight rebind buttons.
        /// </summary>
        void CleanUpOperation()
        {
            m_RebindOperation?.Dispose();
            m_RebindOperation = null;

            Ctx.Deps.InputActions.FindAction(m_CancelRebindAction.action.id.ToString()).performed -=
                CancelRebindAction;

            m_RebindActionKeyboard.ButtonState                      = CustomButtonState.Default;
            m_RebindActionGamepad.ButtonState                       = CustomButtonState.Default;
            m_RebindActionXbox.ButtonState                          = CustomButtonState.Default;
            m_RebindActionPlaystation.ButtonState                   = CustomButtonState.Default;
            m_RebindActionCompositeKeyboard.ButtonState             = CustomButtonState.Default;
            m_RebindActionCompositeGamepad.ButtonState              = CustomButtonState.Default;
            m_RebindActionCompositeXbox.ButtonState                 = CustomButtonState.Default;
            m_RebindActionCompositePlaystation.ButtonState          = CustomButtonState.Default;
            m_ResetBindingOverrideButton.ButtonState = CustomButtonState.Default;
            m_RemoveBindingButton.ButtonState        = CustomButtonState.Default;
            m_RebindActionKeyboard.ClearHighlight();
            m_RebindActionGamepad.ClearHighlight();
            m_RebindActionXbox.ClearHighlight();
            m_RebindActionPlaystation.ClearHighlight();
            m_RebindActionCompositeKeyboard.ClearHighlight();
            m_RebindActionCompositeGamepad.ClearHighlight();
            m_RebindActionCompositeXbox.ClearHighlight();
            m_RebindActionCompositePlaystation.ClearHighlight();
            m_ResetBindingOverrideButton.ClearHighlight();
            m_RemoveBindingButton.ClearHighlight();

            m_RebindActionKeyboard.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionCompositeKeyboard.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionGamepad.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionCompositeGamepad.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionXbox.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionCompositeXbox.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionPlaystation.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
            m_RebindActionCompositePlaystation.OnClick.SetPersistentListenerState(1, UnityEventCallState.RuntimeOnly);
        }

        /// <summary>
        /// Runs only while an operation exists, because it reads m_RebindOperation.action without a
        /// null check. It compares the binding being rebound, read from PlayerInput's action found
        /// by the reference's name, with the cancel action's binding. If the paths are equal, the
        /// cancel control is itself the chosen binding, so the operation is completed instead of
        /// cancelled.
        /// </summary>
        void CancelRebindAction(InputAction.CallbackContext obj)
        {
            var actionBinding = Ctx.Deps.InputController.PlayerInput
                .actions[m_Action.name].bindings[GetBindingIndex(m_RebindOperation.action)];
            var cancelBinding = m_CancelRebindAction.action
                .bindings[GetBindingIndex(m_CancelRebindAction.action)];
            if (actionBinding.effectivePath == cancelBinding.effectivePath)
            {
                Debug.Log($"Binding to cancel button instead of cancelling rebind");
                m_RebindOperation?.Complete();
            }
            else
            {
                // Otherwise the operation is cancelled, and its OnCancel callback restores input
                // and cleans up.
                m_RebindOperation?.Cancel();
            }
        }

        /// <summary>
        /// True when GetDuplicateBindings finds at least one conflict; stopAtFirstDuplicate ends
        /// that scan at the first hit.
        /// </summary>
        bool CheckDuplicateBindings(InputAction action, int bindingIndex, bool stopAtFirstDuplicate)
        {
            return GetDuplicateBindings(action, bindingIndex, stopAtFirstDuplicate).Count > 0;
        }

        /// <summary>
        /// Two bindings conflict when their paths are equal, or when both paths contain the same
        /// modifier word, matched case-insensitively with the current culture. For example,
        /// "&lt;Keyboard&gt;/leftCtrl" and "&lt;Keyboard&gt;/rightCtrl" both contain "ctrl".
        /// </summary>
        bool CheckDuplicateAlternateBindings(InputBinding bindingA, InputBinding bindingB)
        {
            if (bindingA.effectivePath == bindingB.effectivePath)
                return true;

            if (bindingA.effectivePath.Contains("ctrl", StringComparison.CurrentCultureIgnoreCase) &&
                bindingB.effectivePath.Contains("ctrl", StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (bindingA.effectivePath.Contains("shift", StringComparison.CurrentCultureIgnoreCase) &&
                bindingB.effectivePath.Contains("shift", StringComparison.CurrentCultureIgnoreCase))
                return true;

            if (bindingA.effectivePath.Contains("alt", StringComparison.CurrentCultureIgnoreCase) &&
                bindingB.effectivePath.Contains("alt", StringComparison.CurrentCultureIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Scans every binding in Ctx.Deps.InputActions. It skips bindings of the action with the
        /// same name, composite bindings when the new binding is not composite, and bindings with
        /// an empty path.
        /// </summary>
        List<InputBinding> GetDuplicateBindings(InputAction action, int bindingIndex, bool stopAtFirstDuplicate)
        {
            var duplicateBindings    = new List<InputBinding>();
            var newBinding           = action.bindings[bindingIndex];
            var allInputActionBindings = Ctx.Deps.InputActions.bindings;

            foreach (var existingBinding in allInputActionBindings)
            {
                if (existingBinding.action == newBinding.action)
                    continue;

                if (existingBinding.isPartOfComposite || existingBinding.isComposite)
                {
                    if (!newBinding.isPartOfComposite && !newBinding.isComposite)
                        continue;
                }

                if (string.IsNullOrEmpty(existingBinding.effectivePath))
                    continue;

                // For a composite part, only composite entries are compared. Their first two parts
                // are checked against the new part and the binding just before it, and both pairs
                // must conflict.
                if (newBinding.isPartOfComposite)
                {
                    // New binding is part of a composite.
                    if (!existingBinding.isComposite)
                        continue;

                    // Find out if binding is in the same composite.
                    var actionToCheckAgainst  = Ctx.Deps.InputActions.FindAction(existingBinding.action);
                    // The entry is located by id in its own action's list so the two parts after
                    // it can be read.
                    var indexOfExistingBinding = actionToCheckAgainst.bindings.IndexOf(binding => binding.id == existingBinding.id);

                    // For example, an existing entry whose parts are leftCtrl and S matches a new
                    // part S whose previous binding is rightCtrl, because "ctrl" and the equal
                    // paths both match.
                    var compA = actionToCheckAgainst.bindings[indexOfExistingBinding + 1];
                    var compB = action.bindings[bindingIndex - 1];
                    if (CheckDuplicateAlternateBindings(compA, compB) == false)
                        continue;

                    var compC = actionToCheckAgainst.bindings[indexOfExistingBinding + 2];
                    var compD = action.bindings[bindingIndex];
                    if (CheckDuplicateAlternateBindings(compC, compD) == false)
                        continue;

                    Debug.Log(
                        $"Duplicate binding found: {actionToCheckAgainst.name} : {actionToCheckAgainst.bindings[indexOfExistingBinding + 1].effectivePath} + {actionToCheckAgainst.bindings[indexOfExistingBinding + 2].effectivePath}");
                    duplicateBindings.Add(existingBinding);
                    if (stopAtFirstDuplicate)
                        break;
                }
                else
                {
                    // New binding is not part of a composite.
                    if (existingBinding.effectivePath == newBinding.effectivePath)
                    {
                        Debug.Log($"Duplicate binding found: {existingBinding.action} | binding: {newBinding.effectivePath}");
                        
                        // The exception applies only when PlayerInput's copy of this action
                        // already has the same path at this index, and the existing path equals
                        // the binding GetBindingIndex picks for one of the four UI actions.
                        if (Ctx.Deps.InputController.PlayerInput.actions[action.name].bindings[bindingIndex].effectivePath == newBinding.effectivePath 
                            && (existingBinding.effectivePath == Ctx.Deps.InputActions.UIEvents.Navigate.bindings[GetBindingIndex(Ctx.Deps.InputActions.UIEvents.Navigate)].effectivePath 
                            || existingBinding.effectivePath == Ctx.Deps.InputActions.UIEvents.Submit.bindings[GetBindingIndex(Ctx.Deps.InputActions.UIEvents.Submit)].effectivePath 
                            || existingBinding.effectivePath == Ctx.Deps.InputActions.UIEvents.Cancel.bindings[GetBindingIndex(Ctx.Deps.InputActions.UIEvents.Cancel)].effectivePath
                            || existingBinding.effectivePath == Ctx.Deps.InputActions.UIEvents.Click.bindings[GetBindingIndex(Ctx.Deps.InputActions.UIEvents.Click)].effectivePath))
                        {
                            // This is a hack to allow duplicate Navigate Submit or Cancel bindings. It allows a button to have a second use in-game.
                            Debug.Log($"Allowed with special exception for duplicate Navigate, Submit, or cancel binding");
                            continue;
                        }

                        duplicateBindings.Add(existingBinding);
                        if (stopAtFirstDuplicate)
                            break;
                    }
                }
            }

            return duplicateBindings;
        }

        /// <summary>
        /// Uses the same first-part rule as StartInteractiveRebind, so a composite counts as
        /// rebound when its first part has overrides.
        /// </summary>
        private bool IsActionRebound()
        {
            if (!ResolveActionAndBinding(out var action, out var bindingIndex))
            {
                Debug.LogWarning("Problem resolving binding while getting binding override status");
                return false;
            }

            if (action.bindings[bindingIndex].isComposite ||
                action.bindings[bindingIndex].isPartOfComposite)
            {
                var firstPartIndex = bindingIndex == 0 ? bindingIndex + 1 : bindingIndex;
                if (firstPartIndex < action.bindings.Count && action.bindings[firstPartIndex].isPartOfComposite)
                {
                    return action.bindings[firstPartIndex].hasOverrides;
                }
            }
            else
            {
                return action.bindings[bindingIndex].hasOverrides;
            }

            // Reached only when a composite's first-part index holds no composite part.
            Debug.LogWarning("Problem getting composite binding override status");
            return false;
        }

        /// <summary>
        /// Action names whose UI shows only the keyboard container.
        /// </summary>
        private HashSet<string> keyboardOnlyBindables = new()
        {
            "PerpetualRouteModifier",
            "ActionModifier",
            "PrecisionToolModifier",
        };

        /// <summary>
        /// Listeners get the component, the display string, the device layout name and the control
        /// path, in the order UpdateBindingDisplay passes them.
        /// </summary>
        [Serializable]
        public class UpdateBindingUIEvent : UnityEvent<RebindActionUI, string, string, string>
        {
        }

        /// <summary>
        /// The start event receives the operation before it starts; the stop event receives it from
        /// the cancel and complete callbacks.
        /// </summary>
        [Serializable]
        public class InteractiveRebindEvent : UnityEvent<RebindActionUI, InputActionRebindingExtensions.RebindingOperation>
        {
        }
    }
}
