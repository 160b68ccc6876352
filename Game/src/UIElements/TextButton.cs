/*
 * A text-only button that animates its label's colour and vertical offset for each button state.
 * ButtonStateChanged completes any running sequence, builds a new one with a colour tween and,
 * when both offsets are non-zero, a move tween, and then hands over to the base class. Colours,
 * timing, the sequence field and the alignment flags come from the base class.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
    public class TextButton : CustomButtonSimple
    {
        [Header("UI Elements")]
        [SerializeField] private RectTransform textRect;
        [SerializeField] private TextMeshProUGUI text;

        /// <summary>
        /// The offsets are Y targets: resting and disabled states sit at pressOffset, hover sits at
        /// hoverOffset, and pressed states sit at 0.
        /// </summary>
        [Header("Configuration")]
        [SerializeField] private float pressOffset = 4f;
        [SerializeField] private float hoverOffset = 2f;
        
        protected override void Start()
        {
            base.Start();

            if (textRect == null)
                Debug.LogWarning("textRect not assigned to Text Button: " + name);

            if (text == null)
                Debug.LogWarning("text not assigned to Text Button: " + name);
        }

        protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
            // Manage current animations
            if (buttonAnimation != null)
            {
                // Complete(true) snaps the previous animation to its end before a new sequence
                // replaces the field.
                buttonAnimation.Complete(true);
            }
            buttonAnimation = DOTween.Sequence();

            // States not listed below keep the current colour and Y, so their tweens do not move
            // anything.
            var targetColor = text.color;
            var targetPositionY = textRect.localPosition.y;        
            switch (ButtonState)
            {
                case CustomButtonState.Disabled:
                    targetColor = disabledColor;
                    targetPositionY = pressOffset;
                    break;
                case CustomButtonState.DisabledPressed:
                    targetColor = disabledPressedColor;
                    targetPositionY = 0;
                    break;
                case CustomButtonState.Default:
                    // Returning to Default also clears keepHighlighted.
                    keepHighlighted = false;
                    targetColor = defaultColor;
                    targetPositionY = pressOffset;
                    break;
                case CustomButtonState.Highlighted:
                    targetColor = highlightedColor;
                    targetPositionY = hoverOffset;
                    break;
                case CustomButtonState.Pressed:
                    targetColor = pressedColor;
                    targetPositionY = 0;
                    break;
                case CustomButtonState.PressedHighlighted:
                    targetColor = pressedHighlightedColor;
                    targetPositionY = 0;
                    break;
            }

            // Shifts every target down by pressOffset so that rest sits at 0; with the default
            // offsets, rest goes from 4 to 0, hover from 2 to -2 and pressed from 0 to -4.
            if (!alignOnPressedPosition)
            {
                targetPositionY -= pressOffset;
            }
            
            buttonAnimation.Join(text.DOColor(targetColor, PressAnimationTime));
            // Setting either offset to 0 disables movement entirely and leaves only the colour
            // tween.
            if (pressOffset != 0 && hoverOffset != 0)
            {
                // The base flag chooses between tweening the local position and tweening the
                // anchored position.
                if (moveFromLocalPosition)
                {
                    buttonAnimation.Join(textRect.DOLocalMoveY(targetPositionY, PressAnimationTime));
                }
                else
                {
                    buttonAnimation.Join(textRect.DOAnchorPosY(targetPositionY, PressAnimationTime));
                }
            }
            
            // The base class runs last, after this class has added its tweens to the new sequence.
            base.ButtonStateChanged(oldState, notify);
        }

        public override void ChangeDefaultColor(Color newDefaultColor)
        {
            base.ChangeDefaultColor(newDefaultColor);

            // The new colour is applied instantly only in Default; other states pick it up the
            // next time they change to Default.
            if (ButtonState == CustomButtonState.Default)
            {
                text.color = defaultColor;
            }
        }
    }
}
