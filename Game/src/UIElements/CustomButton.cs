/*
 * Turns pointer, navigation and keybind input into moves between six CustomButtonState values, and
 * turns each move into a colour tween. Pointer enter and exit, clicks, submits, selection and the
 * Interactable and KeepHighlighted setters all change buttonState. Any change goes through
 * ButtonStateChanged, which finishes the previous sequence and starts a new one that tints the
 * graphic belonging to buttonType. MouseOnButton, keepHighlighted and isToggleButton together
 * decide whether a button rests at Default or Highlighted and whether Pressed can be left again.
 * Awake must run first: it loads profile colours and pushes the serialized icon, keybind, label
 * and type through their setters.
 */
using System.Collections;
using DG.Tweening;
using Game.Controller;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UIElements
{
    /// <summary>
    /// Base of the game's buttons: a state machine over CustomButtonState driven by pointer and
    /// navigation input. Each state change builds buttonAnimation, which tints the background of
    /// the active button type; subclasses add their own tweens and play it.
    /// </summary>
    [ExecuteInEditMode]
    public class CustomButton : AbstractUiView, INavigationItem, IPointerEnterHandler, IPointerExitHandler,
        IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        /// <summary>
        /// Length in seconds of every colour tween that ButtonStateChanged joins into
        /// buttonAnimation.
        /// </summary>
        protected const float PressAnimationTime = 0.1f;

        [Header("UI Elements")]
        [SerializeField] protected RectTransform buttonRect;
        [SerializeField] protected Image solidButtonBackground;
        [SerializeField] protected Image gameButtonBackground;
        [SerializeField] protected Image flatButtonStaticBackground;
        [SerializeField] protected Image flatButtonBackground;
        [SerializeField] protected Image checkboxBackground;
        [SerializeField] protected TextMeshProUGUI iconButtonText;
        [SerializeField] protected TextMeshProUGUI labelText;
        [SerializeField] protected KeybindIcon keybindIcon;

        [Header("Configuration")]
        [SerializeField] private NormalButtonType buttonType = NormalButtonType.Solid;
        /// <summary>
        /// Backing field for ButtonState; SetStateWithoutNotify writes it directly and skips the
        /// setter's equality check.
        /// </summary>
        [SerializeField] private CustomButtonState buttonState = CustomButtonState.Default;
        [SerializeField] private LabelVisibilityState labelVisibility = LabelVisibilityState.Hidden;
        [SerializeField] private string iconCode;
        [SerializeField] private InputActionReference keybindAction;
        /// <summary>
        /// Forces Highlighted in place of Default, so leaving with the pointer or clearing the
        /// highlight leaves the button lit.
        /// </summary>
        [SerializeField] protected bool keepHighlighted;
        /// <summary>
        /// Each override flag stops UpdateColorProfile from replacing that colour with the profile
        /// colour; ChangeDefaultColor sets the first one itself.
        /// </summary>
        [SerializeField] protected bool overrideDefaultColor;
        [SerializeField] protected bool overrideHighlightedColor;
        [SerializeField] protected bool overridePressedColor;
        [SerializeField] protected bool overrideDisabledColor;

        [Header("Colors")]
        [SerializeField] protected Color defaultColor = Color.white;
        [SerializeField] protected Color highlightedColor = Color.white;
        [SerializeField] protected Color pressedColor = Color.white;
        /// <summary>
        /// Used for PressedHighlighted, which only toggle buttons reach, through OnPointerEnter.
        /// </summary>
        [SerializeField] protected Color pressedHighlightedColor = Color.white;
        [SerializeField] protected Color disabledColor = Color.gray;
        [SerializeField] protected Color disabledPressedColor = Color.gray;
        [SerializeField] protected Color flatBackgroundColor = Color.clear;

        public UnityEvent OnClick = new UnityEvent();

        /// <summary>
        /// Holds at most one live sequence, replaced on every state change; OnDestroy kills it and
        /// OnDisable completes it.
        /// </summary>
        protected Sequence buttonAnimation;

        /// <summary>
        /// Set by pointer enter and exit and cleared on disable; keyboard selection never sets it.
        /// </summary>
        public bool MouseOnButton { get; private set; }

        /// <summary>
        /// When false, a click presses the button for good: a second click does nothing, hover no
        /// longer changes its look, and disabling gives plain Disabled.
        /// </summary>
        protected virtual bool isToggleButton => false;

        public CustomButtonState ButtonState
        {
            get => buttonState;
            set
            {
                // Assigning the current state is ignored, so no sequence is rebuilt;
                // ButtonStateChanged gets the previous state so overrides can compare.
                if (buttonState == value)
                {
                    return;
                }

                CustomButtonState oldState = buttonState;
                buttonState = value;
                ButtonStateChanged(oldState);
            }
        }

        public NormalButtonType ButtonType
        {
            get => buttonType;
            set
            {
                if (buttonType == value)
                {
                    return;
                }

                buttonType = value;
                ButtonTypeChanged();
            }
        }

        public bool KeepHighlighted
        {
            get => keepHighlighted;
            set
            {
                keepHighlighted = value;
                // Dropping the forced highlight lets a button the pointer has left return to rest.
                if (!keepHighlighted && !MouseOnButton && ButtonState == CustomButtonState.Highlighted)
                {
                    ButtonState = CustomButtonState.Default;
                }
                else if (keepHighlighted && ButtonState == CustomButtonState.Default)
                {
                    ButtonState = CustomButtonState.Highlighted;
                }
            }
        }

        /// <summary>
        /// Disabling keeps the pressed half of the state, so a toggled-on button disables to
        /// DisabledPressed and comes back Pressed.
        /// </summary>
        public bool Interactable
        {
            // True for every state except the two disabled ones, which hold enum values 0 and 1.
            get => ButtonState != CustomButtonState.Disabled && ButtonState != CustomButtonState.DisabledPressed;
            set
            {
                // Without this check, re-enabling an enabled Pressed button would reset it to
                // Default or Highlighted.
                if (value == Interactable)
                {
                    return;
                }

                if (value)
                {
                    // Disabled comes back Highlighted if the pointer is over it or the highlight
                    // is forced, otherwise Default; a non-toggle button pressed before disabling
                    // therefore returns unpressed.
                    SetStateWithoutNotify(ButtonState == CustomButtonState.DisabledPressed
                        ? CustomButtonState.Pressed
                        : MouseOnButton || KeepHighlighted ? CustomButtonState.Highlighted : CustomButtonState.Default);
                }
                else
                {
                    // Uses SetStateWithoutNotify instead of the ButtonState setter, so enabling or
                    // disabling reaches ButtonStateChanged with notify false.
                    bool pressed = ButtonState == CustomButtonState.Pressed ||
                                   ButtonState == CustomButtonState.PressedHighlighted;
                    SetStateWithoutNotify(pressed && isToggleButton
                        ? CustomButtonState.DisabledPressed
                        : CustomButtonState.Disabled);
                }
            }
        }

        public Color DefaultColor
        {
            get => defaultColor;
            // Goes through ChangeDefaultColor, which also marks the colour as overridden so the
            // profile no longer replaces it.
            set => ChangeDefaultColor(value);
        }

        public string IconCode
        {
            get => iconCode;
            set
            {
                iconCode = value;
                if (iconButtonText != null)
                {
                    iconButtonText.text = value;
                }
            }
        }

        public InputActionReference KeybindAction
        {
            get => keybindAction;
            set
            {
                // The order matters: the handler must come off the old action before the field
                // changes, then go onto the new one if listening was on, or it would stay on the
                // old action.
                bool listening = ListenToAssignedAction;
                ListenToAssignedAction = false;
                keybindAction = value;
                ListenToAssignedAction = listening;
                if (keybindIcon != null)
                {
                    keybindIcon.ShownInputAction = value;
                }
            }
        }

        public LabelVisibilityState LabelVisibility
        {
            get => labelVisibility;
            set
            {
                labelVisibility = value;
                if (labelText != null)
                {
                    // Any visibility other than Hidden just shows the label; this setter does not
                    // place it.
                    labelText.gameObject.SetActive(value != LabelVisibilityState.Hidden);
                }
            }
        }

        private bool listenToAssignedAction;

        /// <summary>
        /// While set, performing the assigned keybind action submits the button.
        /// </summary>
        public bool ListenToAssignedAction
        {
            get => listenToAssignedAction;
            set
            {
                if (listenToAssignedAction == value)
                {
                    return;
                }

                // The flag is stored even when no action is assigned; the KeybindAction setter
                // later subscribes to the new action if the flag is still set.
                listenToAssignedAction = value;
                if (keybindAction == null || keybindAction.action == null)
                {
                    return;
                }

                if (listenToAssignedAction)
                {
                    keybindAction.action.performed += OnAssignedActionPerformed;
                }
                else
                {
                    keybindAction.action.performed -= OnAssignedActionPerformed;
                }
            }
        }

        private void OnAssignedActionPerformed(InputAction.CallbackContext callbackContext)
        {
            // Keybind presses on a disabled button are dropped here; OnSubmit also ignores hidden
            // or inactive buttons.
            if (Interactable)
            {
                OnSubmit(callbackContext);
            }
        }

        public void ChangeButtonSize(Vector2 size)
        {
            // Falls back to the own transform when the base RectTransform is null; buttonRect is
            // resized too only when it is a separate object.
            RectTransform rectTransform = RectTransform != null ? RectTransform : transform as RectTransform;
            rectTransform.sizeDelta = size;
            if (buttonRect != null && buttonRect != rectTransform)
            {
                buttonRect.sizeDelta = size;
            }
        }

        /// <summary>
        /// Waits a frame for new label texts to be set, then rebuilds the layout so the button fits
        /// them.
        /// </summary>
        public IEnumerator RefreshTextSizes()
        {
            // Waits one frame, so this only works when started as a coroutine; calling it directly
            // runs none of its body.
            yield return null;
            RectTransform rectTransform = RectTransform != null ? RectTransform : transform as RectTransform;
            LayoutRebuilder.ForceRebuildLayoutImmediate(rectTransform);
        }

        protected override void Awake()
        {
            base.Awake();
            // Without an assigned rect the button uses its own transform, which ChangeButtonSize
            // then treats as the same object.
            if (buttonRect == null)
            {
                buttonRect = transform as RectTransform;
            }

            // Colours load before anything is drawn; the setters below repeat their side effects
            // for the serialized values. KeybindAction keeps listening off, so the keybind stays
            // ignored until ListenToAssignedAction is set.
            UpdateColorProfile();
            IconCode = iconCode;
            KeybindAction = keybindAction;
            LabelVisibility = labelVisibility;
            ButtonTypeChanged();
        }

        protected virtual void OnDestroy()
        {
            // Removes the handler so the input action keeps no callback into the destroyed button,
            // and kills the sequence so no tween touches its graphics.
            ListenToAssignedAction = false;
            buttonAnimation?.Kill();
            buttonAnimation = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // A hidden button can't see the pointer leave, so it forgets the hover.
            MouseOnButton = false;
            // Completing jumps the running tint to its end colour, so the button does not show a
            // half-faded colour when shown again.
            buttonAnimation?.Complete(true);
        }

        /// <summary>
        /// Colours not overridden in the inspector follow the player's colour profile.
        /// </summary>
        protected virtual void UpdateColorProfile()
        {
            // In edit mode, or with no colour profile, the inspector colours stay as they are.
            if (!Application.isPlaying || Deps == null || Deps.Colors == null)
            {
                return;
            }

            if (!overrideDefaultColor)
            {
                defaultColor = Deps.Colors.ContentDefaultColor;
            }

            if (!overrideHighlightedColor)
            {
                highlightedColor = Deps.Colors.ContentHighlightColor;
            }

            if (!overridePressedColor)
            {
                pressedColor = Deps.Colors.ContentPressedColor;
                pressedHighlightedColor = Deps.Colors.ContentPressedHighlightColor;
            }

            if (!overrideDisabledColor)
            {
                disabledColor = Deps.Colors.ContentDisabledColor;
                // Both disabled states take the same profile colour, so a toggle that is on and
                // disabled looks like one that is off.
                disabledPressedColor = Deps.Colors.ContentDisabledColor;
            }
        }

        public virtual void ChangeDefaultColor(Color newDefaultColor)
        {
            overrideDefaultColor = true;
            defaultColor = newDefaultColor;
            // Rebuilds for the current state with notify false, so the new colour appears at once
            // if the button is at rest.
            ButtonStateChanged(ButtonState, false);
        }

        /// <summary>
        /// Shows the background that belongs to the button type and hides the others.
        /// </summary>
        protected virtual void ButtonTypeChanged()
        {
            // Flat shows two layers, its static background and the tinted one; Icon shows none of
            // these backgrounds.
            SetActive(solidButtonBackground, buttonType == NormalButtonType.Solid);
            SetActive(gameButtonBackground, buttonType == NormalButtonType.Game);
            SetActive(flatButtonStaticBackground, buttonType == NormalButtonType.Flat);
            SetActive(flatButtonBackground, buttonType == NormalButtonType.Flat);
            SetActive(checkboxBackground, buttonType == NormalButtonType.Checkbox);
        }

        private static void SetActive(Graphic graphic, bool active)
        {
            if (graphic != null)
            {
                graphic.gameObject.SetActive(active);
            }
        }

        /// <summary>
        /// Any value outside the six states falls back to the default colour.
        /// </summary>
        protected virtual Color GetButtonColorForState(CustomButtonState state)
        {
            return state switch
            {
                CustomButtonState.Disabled => disabledColor,
                CustomButtonState.DisabledPressed => disabledPressedColor,
                CustomButtonState.Default => defaultColor,
                CustomButtonState.Highlighted => highlightedColor,
                CustomButtonState.Pressed => pressedColor,
                CustomButtonState.PressedHighlighted => pressedHighlightedColor,
                _ => defaultColor
            };
        }

        /// <summary>
        /// Builds a fresh buttonAnimation tinting the visible parts; it is left unplayed so the
        /// subclass can append to it and play it.
        /// </summary>
        protected virtual void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            // The old sequence is completed before it is replaced, so the next tween starts from
            // its final colour, not from a midpoint.
            buttonAnimation?.Complete(true);
            buttonAnimation = DOTween.Sequence();

            Color color = GetButtonColorForState(ButtonState);
            // Example: a Game button entering Highlighted joins one tween moving
            // gameButtonBackground to highlightedColor over 0.1 s; a Flat button instead tints
            // flatButtonBackground and the icon text together.
            if (buttonType == NormalButtonType.Flat)
            {
                if (flatButtonBackground != null)
                {
                    buttonAnimation.Join(flatButtonBackground.DOColor(color, PressAnimationTime));
                }
                if (iconButtonText != null)
                {
                    buttonAnimation.Join(iconButtonText.DOColor(color, PressAnimationTime));
                }
            }
            else if (buttonType == NormalButtonType.Icon)
            {
                if (iconButtonText != null)
                {
                    buttonAnimation.Join(iconButtonText.DOColor(color, PressAnimationTime));
                }
            }
            else
            {
                Image background = buttonType switch
                {
                    NormalButtonType.Game => gameButtonBackground,
                    NormalButtonType.Checkbox => checkboxBackground,
                    _ => solidButtonBackground
                };
                if (background != null)
                {
                    buttonAnimation.Join(background.DOColor(color, PressAnimationTime));
                }
            }

            if (keybindIcon != null)
            {
                // The keybind icon gets the colour at once rather than through the tween.
                keybindIcon.KeybindButtonColor = color;
            }
        }

        /// <summary>
        /// Changes the state without raising OnClick; completing the animation shows the end look
        /// at once.
        /// </summary>
        public void SetStateWithoutNotify(CustomButtonState state, bool completeAnimation = false)
        {
            // Unlike the setter this has no equality check, so passing the current state still
            // rebuilds the animation.
            CustomButtonState oldState = buttonState;
            buttonState = state;
            ButtonStateChanged(oldState, false);
            if (completeAnimation)
            {
                buttonAnimation?.Complete(true);
            }
        }

        public void Highlight()
        {
            // Only a resting button lights up; pressed and disabled buttons ignore selection.
            if (ButtonState == CustomButtonState.Default)
            {
                ButtonState = CustomButtonState.Highlighted;
            }
        }

        public void ClearHighlight()
        {
            // The highlight stays while the pointer is over the button or while it is forced.
            if (ButtonState == CustomButtonState.Highlighted && !MouseOnButton && !KeepHighlighted)
            {
                ButtonState = CustomButtonState.Default;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            MouseOnButton = true;
            // Hover on a pressed toggle shows PressedHighlighted; a pressed non-toggle button
            // keeps its Pressed look.
            if (ButtonState == CustomButtonState.Default)
            {
                ButtonState = CustomButtonState.Highlighted;
            }
            else if (ButtonState == CustomButtonState.Pressed && isToggleButton)
            {
                ButtonState = CustomButtonState.PressedHighlighted;
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            MouseOnButton = false;
            // With a forced highlight the state stays, including PressedHighlighted on toggles.
            if (KeepHighlighted)
            {
                return;
            }

            if (ButtonState == CustomButtonState.Highlighted)
            {
                ButtonState = CustomButtonState.Default;
            }
            else if (ButtonState == CustomButtonState.PressedHighlighted && isToggleButton)
            {
                ButtonState = CustomButtonState.Pressed;
            }
        }

        /// <summary>
        /// Empty hooks for subclasses; pressing here comes only from completed clicks, not from
        /// pointer down.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }

        /// <summary>
        /// A click presses a resting button; a toggle that is on goes back to Default. The
        /// subclass's ButtonStateChanged raises OnClick for the change.
        /// </summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData is treated as a left click, which is how OnSubmit reuses this path;
            // right and middle clicks are ignored.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Example: a toggle at Highlighted becomes Pressed; a second click moves it to Default
            // even with the pointer over it. Disabled states match no case, so clicks on them do
            // nothing.
            switch (ButtonState)
            {
                case CustomButtonState.Default:
                case CustomButtonState.Highlighted:
                    ButtonState = CustomButtonState.Pressed;
                    break;
                case CustomButtonState.Pressed:
                case CustomButtonState.PressedHighlighted:
                    if (isToggleButton)
                    {
                        ButtonState = CustomButtonState.Default;
                    }
                    break;
            }
        }

        public virtual void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            // IsShown comes from the base view; a submit on a hidden or inactive button changes
            // nothing.
            if (!gameObject.activeInHierarchy || !IsShown())
            {
                return;
            }

            OnPointerClick(null);
        }

        public virtual void OnCancel(InputAction.CallbackContext callbackContext)
        {
            // Navigation cancel and deselect clear the highlight like pointer exit, but
            // MouseOnButton is left as it is.
            ClearHighlight();
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            Highlight();
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            ClearHighlight();
        }
    }
}
