/*
 * Shows and hides a modal banner with DOTween, fading its canvas group while sliding it vertically
 * between y = -100 and endPosition, which is never assigned and so stays 0. Awake builds both
 * sequences and places the banner hidden. Show plays a new show sequence after an optional delay.
 * Hide finishes any running show and then replays the hide sequence, which calls the base Hide at
 * its end.
 */
using DG.Tweening;
using Game.Hud.Modals;
using UnityEngine;

namespace Game.Story
{
	public class EndOfDemoRushHourBanner : AbstractModal
	{
		[SerializeField] private RectTransform bannerRect;
		[SerializeField] private CanvasGroup bannerGroup;

		private readonly float effectTime = 1;
		private readonly float startPosition = -100;
		private readonly float endPosition;

		/// <summary>
		/// AutoKill is off for both sequences so they can be replayed; their OnKill callbacks reset
		/// these fields to null.
		/// </summary>
		private Sequence showSequence;
		private Sequence hideSequence;

		protected override void Awake()
		{
			base.Awake();

			CreateShowSequence();
			CreateHideSequence();

			// Starts the banner at the hidden position, fully transparent, so the first show
			// animates in from y = -100.
			bannerRect.anchoredPosition = new Vector2(bannerRect.anchoredPosition.x, startPosition);
			bannerGroup.alpha = 0;
		}

		private void OnDestroy()
		{
			showSequence?.Kill();
		}

		private void CreateShowSequence()
		{
			showSequence = DOTween.Sequence()
				.Join(bannerGroup.DOFade(1, effectTime))
				.Join(bannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.InOutCubic))
				.SetAutoKill(false).OnKill(() => showSequence = null);
		}

		private void CreateHideSequence()
		{
			hideSequence = DOTween.Sequence()
				.Join(bannerGroup.DOFade(0, effectTime))
				.Join(bannerRect.DOAnchorPosY(startPosition, effectTime))
				.AppendCallback(() => base.Hide())
				.SetAutoKill(false).OnKill(() => hideSequence = null);
		}

		public void Show(float showDelay = 0)
		{
			base.Show();

			// Builds a fresh sequence on each call, replacing the one built in Awake; the delay
			// applies to the whole sequence.
			showSequence = DOTween.Sequence()
				.Join(bannerGroup.DOFade(1, effectTime)).SetDelay(showDelay)
				.Join(bannerRect.DOAnchorPosY(endPosition, effectTime).SetEase(Ease.InOutCubic))
				.SetAutoKill(false).OnKill(() => showSequence = null).Play();
		}

		public override void Hide()
		{
			// Completing a running show first jumps the banner to its fully shown state before the
			// hide animation restarts.
			if (showSequence.IsPlaying())
			{
				showSequence.Complete();
			}

			// The base Hide runs only from this sequence's final callback, after the fade and
			// slide have finished.
			hideSequence.Restart();
		}
	}
}
