/*
 * Turns a button into one that fires OnClick only after being held for holdTime seconds. A pointer
 * press or submit input puts the button into the Pressed state. ButtonStateChanged then records
 * the start time and tweens both fill images towards full, while OnUiUpdate checks on each update
 * whether the hold has lasted long enough and, if so, fires the click and leaves the pressed
 * state. Releasing or moving the pointer off early fires holdCancelled and returns to Default or
 * Highlighted, which drains the fill images over holdResetTime. Only the Game button type is
 * accepted.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Sequence = DG.Tweening.Sequence;

namespace UIElements
{
    /// <summary>
    /// Button that has to be pressed for a certain amount of time to be interactable
    /// </summary>
    public class HoldButton : CustomButton
    {
        [Header("Hold Button - UI Elements")]
        [SerializeField] private Image holdImageKeybind;

        /// <summary>
        /// Both images are filled together and share holdFillColor.
        /// </summary>
        [SerializeField] private Image holdImageGameButton;

        [SerializeField] private UnityEvent holdStarted;

        [SerializeField] private UnityEvent holdCancelled;

        [SerializeField]
        private bool overrideHoldFillColor;

        /// <summary>
        /// Used only when overrideHoldFillColor is set; otherwise UpdateColorProfile replaces it
        /// with the content highlight color.
        /// </summary>
        [SerializeField]
        private Color holdFillColor;

        [Header("Hold Button - Configuration")]
        [SerializeField]
        private float holdTime = 1f;

        [SerializeField]
        private float holdResetTime = 0.1f;

        /// <summary>
        /// Time.time at which the button last entered Pressed.
        /// </summary>
        private double pressStartTime;

        /// <summary>
        /// Running fill or drain tween; it sets itself back to null once it completes.
        /// </summary>
        private Sequence holdAnimation;

        protected override void Awake()
        {
            base.Awake();
            // Plays in Edit Mode
            if (!Application.isPlaying)
            {
                ButtonStateChanged(ButtonState, false);
            }
            else if (ButtonState == CustomButtonState.DisabledPressed)
            {
                ButtonState = CustomButtonState.Disabled;
            }
            else if ((!KeepHighlighted && ButtonState == CustomButtonState.Highlighted) ||
                     ButtonState is CustomButtonState.Pressed or CustomButtonState.PressedHighlighted)
            {
                ButtonState = CustomButtonState.Default;
            }
            else
            {
                ButtonStateChanged(ButtonState, false);
            }

            // Completing jumps any running tween to its end values instead of animating them in.
            buttonAnimation?.Complete();
            holdAnimation?.Complete();
        }

        protected override void UpdateColorProfile()
        {
            base.UpdateColorProfile();

            if (!overrideHoldFillColor)
            {
                holdFillColor = Deps.Colors.ContentHighlightColor;
            }

            holdImageGameButton.color = holdImageKeybind.color = holdFillColor;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            // Check for hold time completion while button is pressed
            if ((ButtonState is CustomButtonState.Pressed or CustomButtonState.PressedHighlighted) &&
                Time.time - pressStartTime > holdTime)
            {
                OnClick.Invoke();
                // Killing stops the fill where it is; the state change below starts the drain
                // tween.
                holdAnimation?.Kill();

                ButtonState = (MouseOnButton || KeepHighlighted)
                    ? CustomButtonState.Highlighted
                    : CustomButtonState.Default;
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Fill is cleared at once, without a tween, so a re-enabled button starts empty.
            holdImageGameButton.fillAmount = 0f;
            holdImageKeybind.fillAmount = 0f;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            holdAnimation?.Kill();
            holdAnimation = null;
        }
        
        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            // Only the plain Pressed state is cancelled when the pointer leaves.
            if (ButtonState == CustomButtonState.Pressed)
            {
                OnPointerUp(null);
            }
        }

        /// <summary>
        /// The hold begins on press rather than on release, because OnPointerClick is emptied below
        /// and the base click handling is called here instead.
        /// </summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            // Not really a Click but allows usage of the Animation from CustomButton
            base.OnPointerClick(eventData);
        }

        public override void OnPointerUp(PointerEventData eventData)
        {
            // A release after the hold completed finds the state already changed by OnUiUpdate, so
            // holdCancelled fires only for an early release.
            if (ButtonState != CustomButtonState.Pressed)
            {
                return;
            }

            holdCancelled.Invoke();

            ButtonState = (MouseOnButton || KeepHighlighted)
                ? CustomButtonState.Highlighted
                : CustomButtonState.Default;
        }

        public override void OnPointerClick(PointerEventData eventData)
        {
            //During development pressing on the hold button with the virtual mouse will lead to errors in the HoldAction
            //So this is preempted by overriding onPointerClick, so that the event never exists
        }

        public override void OnSubmit(UnityEngine.InputSystem.InputAction.CallbackContext callbackContext)
        {
            // Submit input starts a hold the same way a pointer press does.
            if (!gameObject.activeInHierarchy || !IsShown())
            {
                return;
            }

            OnPointerDown(new PointerEventData(EventSystem.current));
        }

        protected override void ButtonTypeChanged()
        {
            // Any other type is logged and set back to Game, and returning skips the base
            // handling, which therefore runs only for Game.
            if (ButtonType != NormalButtonType.Game)
            {
                Debug.LogWarning("Button types other than 'Game' are not supported for Hold Button");
                ButtonType = NormalButtonType.Game;
                return;
            }

            base.ButtonTypeChanged();
        }

        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            base.ButtonStateChanged(oldState, notify);

            // Check for hold initiation
            if (ButtonState == CustomButtonState.Pressed)
            {
                // The tween starts from the current fill, so a press during a drain continues from
                // a partly filled image while the timer restarts from zero.
                pressStartTime = Time.time;

                // Animate hold images
                holdAnimation?.Kill();
                holdAnimation = DOTween.Sequence()
                    .Join(holdImageGameButton.DOFillAmount(1, holdTime))
                    .Join(holdImageKeybind.DOFillAmount(1, holdTime))
                    .OnComplete(() => holdAnimation = null)
                    .Play();

                // With notify false, as in Awake, the visuals update without firing holdStarted.
                if (notify)
                {
                    holdStarted.Invoke();
                }
            }
            else if (ButtonState is CustomButtonState.Default or CustomButtonState.Highlighted)
            {
                // Reset hold images
                holdAnimation?.Kill();
                holdAnimation = DOTween.Sequence()
                    .Join(holdImageGameButton.DOFillAmount(0, holdResetTime))
                    .Join(holdImageKeybind.DOFillAmount(0, holdResetTime))
                    .OnComplete(() => holdAnimation = null)
                    .Play();
            }

            buttonAnimation.Play();
        }

        protected override Color GetButtonColorForState(CustomButtonState buttonState)
        {
            // Pressed maps to DefaultColor, so the button body keeps its color while held and only
            // the fill images show progress.
            return buttonState switch
            {
                CustomButtonState.Disabled => disabledColor,
                CustomButtonState.DisabledPressed => disabledPressedColor,
                CustomButtonState.Default => DefaultColor,
                CustomButtonState.Highlighted => highlightedColor,
                CustomButtonState.Pressed => DefaultColor,
                CustomButtonState.PressedHighlighted => pressedHighlightedColor,
            };
        }
    }
}
