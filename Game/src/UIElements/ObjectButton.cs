/*
 * A CustomButtonSimple that shows its state by tinting an image and sliding its rect vertically.
 * Each state change completes the previous sequence and builds a new one from a colour tween and a
 * move tween, both lasting PressAnimationTime. It then hands over to the base implementation.
 * Start only logs warnings for missing references.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements
{
	public class ObjectButton : CustomButtonSimple
	{
		[Header("UI Elements")]
		[SerializeField] private RectTransform buttonRect;

		[SerializeField] private Image buttonImage;

		[Header("Configuration")]
		[SerializeField] private float pressOffset = 10;
		[SerializeField] private float hoverOffset = 8;

		protected override void Start()
		{
			base.Start();

			if (buttonRect == null)
				Debug.LogWarning("buttonRect not assigned to Object Button: " + gameObject.name);

			if (buttonImage == null)
				Debug.LogWarning("buttonImage not assigned to Object Button: " + gameObject.name);
		}

		protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
		{
			// Unity's overloaded equality makes this true after destruction, so late callbacks
			// stop here.
			if (gameObject == null)
				return;

			// Completing with callbacks lets any callbacks queued on the old sequence still run
			// before it is replaced.
			buttonAnimation?.Complete(true);
			buttonAnimation = DOTween.Sequence();

			Color color = defaultColor;
			// A state that matches no case keeps the current height.
			float yCoordinate = buttonRect.localPosition.y;

			switch (ButtonState)
			{
				case CustomButtonState.Disabled:
					color = disabledColor;
					// Raised states use pressOffset, highlighted uses hoverOffset, and pressed
					// states sit at zero.
					yCoordinate = pressOffset;
					break;

				case CustomButtonState.DisabledPressed:
					color = disabledPressedColor;
					yCoordinate = 0;
					break;

				case CustomButtonState.Default:
					keepHighlighted = false;
					color = defaultColor;
					yCoordinate = pressOffset;
					break;

				case CustomButtonState.Highlighted:
					color = highlightedColor;
					yCoordinate = hoverOffset;
					break;

				case CustomButtonState.Pressed:
					color = pressedColor;
					yCoordinate = 0;
					break;

				case CustomButtonState.PressedHighlighted:
					color = pressedHighlightedColor;
					yCoordinate = 0;
					break;
			}

			if (!alignOnPressedPosition)
				yCoordinate -= pressOffset;

			buttonAnimation
				.Join(buttonImage?.DOColor(color, PressAnimationTime));

			// Setting either offset to zero turns off movement entirely and leaves only the colour
			// tween.
			if (pressOffset != 0 && hoverOffset != 0)
			{
				if (moveFromLocalPosition)
					buttonAnimation.Join(buttonRect.DOLocalMoveY(yCoordinate, PressAnimationTime));
				else
					buttonAnimation.Join(buttonRect.DOAnchorPosY(yCoordinate, PressAnimationTime));
			}

			base.ButtonStateChanged(oldState, notify);
		}

		public override void ChangeDefaultColor(Color newDefaultColor)
		{
			base.ChangeDefaultColor(newDefaultColor);

			// Other states keep their colour, and the new default shows the next time Default is
			// applied.
			if (ButtonState == CustomButtonState.Default)
				buttonImage.color = defaultColor;
		}
	}
}
