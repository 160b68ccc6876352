/*
 * Plays a diamond-reward celebration when the panel is initialized: it plays a sound, shows the
 * unlock threshold held by the model, then runs one tween sequence that fades the panel in and
 * reveals the achieved diamond before hiding the placeholder and starting the particles. The two
 * button handlers only forward to the model, which removes the panel.
 */
using System.Linq;
using DG.Tweening;
using Game.Contract;
using Game.Context;
using Game.Score;
using Game.Train;
using Game.TransportDemand;
using TMPro;
using UnityEngine;
using Utils;
using UnityEngine.UI;
using UnityEngine.Localization;
using FMODUnity;

namespace Game.Hud.InGame.InfoPanel.Variants
{
	public class DiamondRewardInfoPanelView : InfoPanelView
	{
		[SerializeField] private EventReference diamondSound = default;
		[SerializeField] private TransportDemandStatusIcon happyStatusIcon = default;
		
		[Space]
		[SerializeField] private CanvasGroup diamondRewardGroup = default;
		[SerializeField] private TextMeshProUGUI diamondUnlockThreshold = default;
		
		[Space]
		[SerializeField] private GameObject nonAchievedDiamond = default;
		[SerializeField] private RectTransform achievedDiamondRect = default;
		[SerializeField] private CanvasGroup achievedDiamondGroup = default;
		[SerializeField] private ParticleSystem diamondParticles = default;
		[SerializeField] private ParticleSystem completedParticles = default;

		private DiamondRewardInfoPanelModel diamondRewardInfoPanelModel;

		public override void Init(InfoPanelModel model)
		{
			Sequence diamondUnlockAnimation;
			base.Init(model);

			// The model must be a DiamondRewardInfoPanelModel; any other type leaves this null and
			// the threshold read below throws.
			this.diamondRewardInfoPanelModel = model as DiamondRewardInfoPanelModel;

			// The sound plays once every time Init runs.
			RuntimeManager.PlayOneShot(this.diamondSound);
			
			this.happyStatusIcon.SetStatus(TransportDemandStatus.Fulfilled);
			this.diamondUnlockThreshold.text = this.diamondRewardInfoPanelModel.UnlockThreshold.ToString();

			this.diamondRewardGroup.alpha = 0;
			
			this.nonAchievedDiamond.SetActive(true);
			// The achieved diamond starts invisible and scaled to zero, so the sequence can fade
			// it in and bounce it up to full size.
			this.achievedDiamondRect.localScale = Vector3.zero;
			this.achievedDiamondGroup.alpha = 0;

			// Timing: the panel fades in from 0 to 0.5s, the diamond fade and bounce scale both
			// start at 0.5s, the scale ends at 1.0s, and the callback then runs at 1.0s.
			diamondUnlockAnimation = DOTween.Sequence()
				.Join(this.diamondRewardGroup.DOFade(1, 0.5f))
				.Append(this.achievedDiamondGroup.DOFade(1, 0.3f).SetEase(Ease.InSine))
				.Join(this.achievedDiamondRect.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBounce, overshoot: 2))
				.AppendCallback(() =>
				{
					// The placeholder diamond is hidden and the particles start only once the
					// achieved diamond has reached full size.
					this.nonAchievedDiamond.SetActive(false);
					this.diamondParticles.Play();
					this.completedParticles.Play();
				})
				.SetLink(gameObject)
				.OnKill(() => diamondUnlockAnimation = null)
				.Play();
		}

		public void ViewDetailsClicked()
		{
			// The model opens the victory screen and then removes this panel.
			this.diamondRewardInfoPanelModel.ViewDetails();
		}

		public void ClosePanelClicked()
		{
			this.diamondRewardInfoPanelModel.ClosePanel();
		}
	}
}
