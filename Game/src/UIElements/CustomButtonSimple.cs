/*
 * Runs a small state machine for a clickable UI element: pointer, submit and selection events move
 * it between Default, Highlighted and Pressed, and Interactable switches the disabled states.
 * Every change goes through ButtonStateChanged, where subclasses append their tweens to the shared
 * buttonAnimation sequence before calling base. Base then adds a callback that moves a press back
 * to rest once those tweens end, and plays the sequence. OnClick fires as the press begins, not
 * when its animation ends.
 */
using DG.Tweening;
using Game.Controller;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

namespace UIElements
{
    /// <summary>
    /// Lighter button base for text and object buttons: the same CustomButtonState machine as
    /// CustomButton, but the subclass fills buttonAnimation and calls base last, which plays it
    /// and settles a press back to its resting state.
    /// </summary>
    public class CustomButtonSimple : AbstractUiView, INavigationItem, IPointerEnterHandler, IPointerExitHandler,
        IPointerClickHandler
    {
        protected const float PressAnimationTime = 0.1f;

        [Header("Button state")]
        [SerializeField] private CustomButtonState buttonState = CustomButtonState.Default;
        /// <summary>
        /// Keeps Highlighted through pointer exit, ClearHighlight and Start, and makes a finished
        /// press settle to Highlighted even without the pointer.
        /// </summary>
        [SerializeField] protected bool keepHighlighted;
        [SerializeField] protected bool alignOnPressedPosition;
        [SerializeField] protected bool moveFromLocalPosition;

        [Header("Colors")]
        [SerializeField] protected bool overrideDefaultColor;
        [SerializeField] protected bool overrideHighlightedColor;
        [SerializeField] protected Color defaultColor = Color.white;
        [SerializeField] protected Color highlightedColor = Color.white;
        [SerializeField] protected Color pressedColor = Color.white;
        [SerializeField] protected Color pressedHighlightedColor = Color.white;
        [SerializeField] protected Color disabledColor = Color.gray;
        [SerializeField] protected Color disabledPressedColor = Color.gray;

        public UnityEvent OnClick = new UnityEvent();

        /// <summary>
        /// Created on the first state change and killed in OnDestroy; subclasses append to it
        /// before base.ButtonStateChanged plays it.
        /// </summary>
        protected Sequence buttonAnimation;

        public bool MouseOnButton { get; private set; }

        public CustomButtonState ButtonState
        {
            get => buttonState;
            set
            {
                // Setting the current state again is a no-op, so it plays no animation and raises
                // no OnClick.
                if (buttonState == value)
                {
                    return;
                }

                CustomButtonState oldState = buttonState;
                buttonState = value;
                ButtonStateChanged(oldState);
            }
        }

        public bool Interactable
        {
            get => ButtonState != CustomButtonState.Disabled && ButtonState != CustomButtonState.DisabledPressed;
            set
            {
                if (value == Interactable)
                {
                    return;
                }

                CustomButtonState oldState = buttonState;
                // Writes the field directly with notify false, so OnClick never fires from here.
                // Any enabled state becomes Disabled and either disabled state becomes Default;
                // for example, Pressed set to false gives Disabled, not DisabledPressed.
                buttonState = value ? CustomButtonState.Default : CustomButtonState.Disabled;
                ButtonStateChanged(oldState, false);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Outside play mode or without Deps the serialized colors stay.
            if (Application.isPlaying && Deps != null && Deps.Colors != null)
            {
                if (!overrideDefaultColor)
                {
                    defaultColor = Deps.Colors.ContentDefaultColor;
                }

                if (!overrideHighlightedColor)
                {
                    highlightedColor = Deps.Colors.ContentHighlightColor;
                }
            }
        }

        /// <summary>
        /// A pressed or hovered state saved in the scene starts at rest; the look is applied
        /// without animation.
        /// </summary>
        protected virtual void Start()
        {
            if (buttonState == CustomButtonState.Pressed || buttonState == CustomButtonState.PressedHighlighted ||
                (buttonState == CustomButtonState.Highlighted && !keepHighlighted))
            {
                buttonState = CustomButtonState.Default;
            }

            ButtonStateChanged(buttonState, false);
            // Completes the tweens at once and runs their callbacks, so the first frame shows the
            // final look.
            buttonAnimation?.Complete(true);
        }

        protected virtual void OnDestroy()
        {
            buttonAnimation?.Kill();
            buttonAnimation = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            MouseOnButton = false;
            // Finishes a running press, including its settle callback, so the button is not left
            // Pressed while inactive.
            buttonAnimation?.Complete(true);
        }

        public virtual void ChangeDefaultColor(Color newDefaultColor)
        {
            overrideDefaultColor = true;
            defaultColor = newDefaultColor;
        }

        /// <summary>
        /// Plays the sequence the subclass built. A press settles to Highlighted while hovered or
        /// kept highlighted, otherwise to Default, and raises OnClick when notifying.
        /// </summary>
        protected virtual void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            if (buttonAnimation == null)
            {
                buttonAnimation = DOTween.Sequence();
            }

            if (ButtonState == CustomButtonState.Pressed)
            {
                // Appended after the subclass tweens, so it runs when they end; setting
                // ButtonState re-enters this method. For example, a hovered click goes from
                // Highlighted to Pressed and raises OnClick, and after the press tweens the state
                // becomes Highlighted.
                buttonAnimation.AppendCallback(() =>
                    ButtonState = MouseOnButton || keepHighlighted ? CustomButtonState.Highlighted : CustomButtonState.Default);

                if (notify)
                {
                    OnClick.Invoke();
                }
            }

            buttonAnimation.Play();
        }

        public void Highlight()
        {
            if (ButtonState == CustomButtonState.Default)
            {
                ButtonState = CustomButtonState.Highlighted;
            }
        }

        public void ClearHighlight()
        {
            // Hover or keepHighlighted keeps the highlight, so deselecting a hovered button leaves
            // it Highlighted.
            if (ButtonState == CustomButtonState.Highlighted && !MouseOnButton && !keepHighlighted)
            {
                ButtonState = CustomButtonState.Default;
            }
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            MouseOnButton = true;
            if (ButtonState == CustomButtonState.Default)
            {
                ButtonState = CustomButtonState.Highlighted;
            }
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            MouseOnButton = false;
            if (ButtonState == CustomButtonState.Highlighted && !keepHighlighted)
            {
                ButtonState = CustomButtonState.Default;
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // A null eventData comes from OnSubmit, so a submit counts as a left click; right and
            // middle clicks are ignored.
            if (eventData != null && eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // Disabled states and a press that is still settling ignore clicks, so repeated clicks
            // during the press animation raise OnClick once.
            if (ButtonState == CustomButtonState.Default || ButtonState == CustomButtonState.Highlighted)
            {
                ButtonState = CustomButtonState.Pressed;
            }
        }

        public virtual void OnSubmit(InputAction.CallbackContext callbackContext)
        {
            // A submit reaching a button that is inactive in the hierarchy does nothing.
            if (!gameObject.activeInHierarchy)
            {
                return;
            }

            OnPointerClick(null);
        }

        public virtual void OnCancel(InputAction.CallbackContext callbackContext)
        {
            ClearHighlight();
        }

        /// <summary>
        /// Navigation selection mirrors pointer hover through Highlight and ClearHighlight, but
        /// does not set MouseOnButton.
        /// </summary>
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
