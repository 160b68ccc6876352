/*
 * A toggle version of CustomButton whose on or off value is the button state itself, with the
 * pressed states meaning on. A state change runs the base animation, then appends a callback that
 * settles into the hover version of the state if the pointer is still over the button or
 * KeepHighlighted is set. It then decides whether the change counts as a user toggle and, if so,
 * raises OnClick. Awake applies the initial state without notification, and SetIsOnWithoutNotify
 * changes the value silently.
 */
using DG.Tweening;
using UnityEngine;

namespace UIElements
{
    [ExecuteInEditMode]
    public class ToggleButton : CustomButton
    {
        /// <summary>
        /// Pressed, PressedHighlighted and DisabledPressed read as on, and every other state reads
        /// as off; the setter always picks an enabled state without hover.
        /// </summary>
        public bool IsOn
        {
            get =>
                ButtonState switch
                {
                    CustomButtonState.Pressed => true,
                    CustomButtonState.PressedHighlighted => true,
                    CustomButtonState.Disabled => false,
                    CustomButtonState.DisabledPressed => true,
                    CustomButtonState.Default => false,
                    CustomButtonState.Highlighted => false,
                    _ => false
                };

            set => ButtonState = value ? CustomButtonState.Pressed : CustomButtonState.Default;
        }

        protected override bool isToggleButton => true;

        protected override void Awake()
        {
            base.Awake();
            
            // In the editor the state is only applied visually, with notify false, so OnClick
            // never fires.
            if (!Application.isPlaying)
            {
                ButtonStateChanged(ButtonState, false);
            }
            else
            {
                // Set Default instead of Highlighted etc. to prevent animations from playing
                // in Awake because of a state change
                switch (ButtonState)
                {
                    case CustomButtonState.Highlighted:
                        ButtonState = CustomButtonState.Default;
                        break;
                    case CustomButtonState.PressedHighlighted:
                        ButtonState = CustomButtonState.Pressed;
                        break;
                    default:
                        // Other states keep their value and only get their visuals applied, with
                        // no OnClick.
                        ButtonStateChanged(ButtonState, false);
                        break;
                }
            }
            // Completing any sequence built above snaps the visuals to their final state before
            // the first frame.
            buttonAnimation?.Complete();
        }

        /// <summary>
        /// Runs only the base class's state handling, so a subclass can skip the toggle callbacks
        /// and the OnClick logic below.
        /// </summary>
        protected void BaseButtonStateChanged(CustomButtonState oldState, bool notify)
        {
            base.ButtonStateChanged(oldState, notify);
        }

        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            // The base call must leave buttonAnimation set, because the callbacks below are
            // appended to it.
            base.ButtonStateChanged(oldState, notify);

            // Toggle is on and off as states in the conditions below
            // They use animations to visualize click events, enable disable and mouse actions
            if (ButtonState == CustomButtonState.Pressed)
            {
                // Runs after the press animation. For example, clicking while hovered goes from
                // Highlighted to Pressed, which fires OnClick, and then to PressedHighlighted,
                // which fires no second OnClick.
                buttonAnimation.AppendCallback(() =>
                {
                    ButtonState = MouseOnButton || KeepHighlighted
                        ? CustomButtonState.PressedHighlighted
                        : CustomButtonState.Pressed;
                });
            }
            else if (ButtonState == CustomButtonState.Default &&
                oldState == CustomButtonState.PressedHighlighted)
            {
                // Turning the toggle off while hovered ends in Highlighted: PressedHighlighted to
                // Default fires OnClick, and the later change to Highlighted does not.
                buttonAnimation.AppendCallback(() =>
                {
                    ButtonState = MouseOnButton || KeepHighlighted
                        ? CustomButtonState.Highlighted
                        : CustomButtonState.Default;
                });
            }

            // The sequence is started before the click check below runs.
            buttonAnimation.Play();
            
            HandleClickedCallbackOnStateChange(oldState, notify);
        }

        protected virtual void HandleClickedCallbackOnStateChange(CustomButtonState oldState, bool notify)
        {
            // notify user about value change via the OnClick
            if (notify)
            {
                // Off to on counts only from an enabled state that is not pressed. In the second
                // condition, && binds tighter than ||, so it covers three separate cases: on to
                // off from either pressed state, and a flip between the two disabled states in
                // either direction.
                if (ButtonState == CustomButtonState.Pressed && 
                    (oldState == CustomButtonState.Highlighted || oldState == CustomButtonState.Default))
                {
                    // Button was toggled via click
                    OnClick.Invoke();
                }
                else if (ButtonState == CustomButtonState.Default &&
                    (oldState == CustomButtonState.Pressed || oldState == CustomButtonState.PressedHighlighted) ||
                    ButtonState == CustomButtonState.Disabled && oldState == CustomButtonState.DisabledPressed ||
                    ButtonState == CustomButtonState.DisabledPressed && oldState == CustomButtonState.Disabled)
                {
                    // Button was toggled via click
                    OnClick.Invoke();
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            // If the value is already set, this returns at once and nothing is animated.
            if (IsOn == value)
            {
                return;
            }

            // The running animation is finished before the silent state change, so the new state
            // starts from settled visuals.
            buttonAnimation?.Complete();
            SetStateWithoutNotify(value ? CustomButtonState.Pressed : CustomButtonState.Default, true);
        }
    }
}
