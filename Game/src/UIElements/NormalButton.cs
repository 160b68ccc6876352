/*
 * A CustomButton that can pulse its backgrounds and icon text in a looping attention sequence. At
 * startup it normalises transient saved states. In edit mode Awake only reapplies the stored
 * state. In play mode, pressed states revert to Default and disabled-pressed reverts to Disabled.
 * The pulse is built in SetupAttentionAnimation and rebuilt whenever the event manager reports
 * that tweens were killed. ButtonStateChanged pauses the pulse when the button leaves Default,
 * then queues a callback that resumes it if the button animation ends back in Default.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace UIElements
{
	[ExecuteInEditMode]
	public class NormalButton : CustomButton
	{
		[SerializeField] private bool grabAttention;

		/// <summary>
		/// Auto-kill is turned off so this sequence can be paused, rewound and restarted
		/// repeatedly. OnKill sets the reference back to null.
		/// </summary>
		private Sequence attentionAnimation;

		/// <summary>
		/// Set when a state change interrupted the pulse. It lets a later assignment of the same
		/// value still pass through the setter and resume the pulse.
		/// </summary>
		protected bool grabAttentionPaused;

		public bool GrabAttention
		{
			get => grabAttention;
			set
			{
				// If grabAttention is true and not paused, assigning true does nothing. If it is
				// paused, assigning true goes on, clears the pause and restarts the pulse.
				if (value == grabAttention && !grabAttentionPaused)
					return;

				grabAttention = value;

				grabAttentionPaused = false;

				GrabAttentionChanged();
			}
		}

		protected override void Awake()
        {
            base.Awake();

            // ExecuteInEditMode makes Awake run in the editor too, where only the stored look is
            // applied.
            if (!Application.isPlaying)
            {
                ButtonStateChanged(ButtonState, false);
            }
            else
            {
                switch (ButtonState)
                {
                    case CustomButtonState.DisabledPressed:
                        ButtonState = CustomButtonState.Disabled;
                        break;

                    case CustomButtonState.Highlighted:
                        if (KeepHighlighted)
                            ButtonStateChanged(ButtonState, false);
                        else
                            ButtonState = CustomButtonState.Default;
                        break;

	                case CustomButtonState.PressedHighlighted:
	                case CustomButtonState.Pressed:
		                ButtonState = CustomButtonState.Default;
		                break;

	                default:
		                ButtonStateChanged(ButtonState, false);
		                break;
                }
            }

            // Completing jumps the startup state animation to its end, so the button appears in
            // its final look at once.
            buttonAnimation?.Complete();

			SetupAttentionAnimation();

			if (Application.isPlaying)
				Deps.EventManager.TweensKilled += SetupAttentionAnimation;
		}

		private void SetupAttentionAnimation()
		{
			// Each loop takes 1.5 seconds: 0.5 s fading all four graphics to highlightedColor, 0.5
			// s fading back, then a 0.5 s pause. SetLoops(-1) repeats it forever.
			attentionAnimation = DOTween.Sequence()
				.Join(solidButtonBackground.DOColor(highlightedColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(gameButtonBackground.DOColor(highlightedColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(flatButtonStaticBackground.DOColor(highlightedColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(iconButtonText.DOColor(highlightedColor, 0.5f).SetEase(Ease.InOutSine))

				.Append(solidButtonBackground.DOColor(DefaultColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(gameButtonBackground.DOColor(DefaultColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(flatButtonStaticBackground.DOColor(flatBackgroundColor, 0.5f).SetEase(Ease.InOutSine))
				.Join(iconButtonText.DOColor(DefaultColor, 0.5f).SetEase(Ease.InOutSine))
				.AppendInterval(0.5f)
				.SetLoops(-1)
				.OnKill(() => attentionAnimation = null)
				.SetAutoKill(false);

			// The pulse starts automatically only when attention is wanted and not paused by a
			// state change.
			if (GrabAttention && !grabAttentionPaused)
				attentionAnimation.Restart();
		}

		protected override void OnShow()
		{
			base.OnShow();
			// Reapplies the pulse setting each time the button is shown.
			GrabAttentionChanged();
		}

		protected override void OnDestroy()
		{
			attentionAnimation?.Kill();

			if (Application.isPlaying)
				Deps.EventManager.TweensKilled -= SetupAttentionAnimation;

			base.OnDestroy();
		}

		protected override void ButtonStateChanged(CustomButtonState oldState, bool notify = true)
        {
	        base.ButtonStateChanged(oldState, notify);

	        // Only leaving Default pauses the pulse. Setting the property first clears
	        // grabAttentionPaused inside the setter, so the flag has to be set afterwards.
	        if (GrabAttention && oldState == CustomButtonState.Default && oldState != ButtonState)
	        {
		        GrabAttention = false;
		        grabAttentionPaused = true;
	        }

	        // This callback runs when the button animation from the base finishes, and it resumes
	        // the pulse only if the button has returned to Default.
	        buttonAnimation.AppendCallback(() =>
	        {
		        if (ButtonState == CustomButtonState.Default && grabAttentionPaused)
			        GrabAttention = true;
	        });

			if (ButtonState == CustomButtonState.Pressed)
			{
				// After the press animation, the button goes to Highlighted if the mouse is over
				// it or KeepHighlighted is set, and to Default otherwise.
				buttonAnimation.AppendCallback(() => ButtonState = MouseOnButton || KeepHighlighted ? CustomButtonState.Highlighted : CustomButtonState.Default);

				// With notify false, a programmatic press animates but does not raise OnClick.
				if (notify)
					OnClick.Invoke();
			}

			buttonAnimation.Play();
        }

        private void GrabAttentionChanged()
        {
	        if (GrabAttention)
		        attentionAnimation.Restart(false);
	        else
	        {
		        // Pausing and then rewinding puts the graphics back at the sequence's starting
		        // colours.
		        attentionAnimation.Pause();
		        attentionAnimation.Rewind();
	        }
        }
    }
}
