using UnityEngine.Serialization;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;
using Utils;
using UnityEngine;

namespace Game.Hud.InGame.InfoPanel.Variants
{
	/// <summary>
	///  This is a visual element that displays the amount of money a contractor will be paid vs how much it
	///  is able to collect on a contract.
	///  
	///  To use, call the Refresh() method with the appropriate ContractSatisfactionBarModel instance, which will
	///  cause a datapoint of value satisfactionRatio (float, normally from 0-1 inclusive) to be displayed to the player.
	/// </summary>
	public class ContractSatisfactionBarView : MonoBehaviour
    {

		[SerializeField] private RectMask2D satisfactionBar;
		[SerializeField] private TextMeshProUGUI backgroundSatisfactionRatio;
		[SerializeField] private TextMeshProUGUI foregroundSatisfactionRatio;

		private Tweener satisfactionBarChangeAnimation;

        protected void Awake()
        {
			// The 9999 right padding hides the bar completely until the first refresh measures the
			// real width.
			this.satisfactionBar.padding = new Vector4(
				this.satisfactionBar.padding.x,
				this.satisfactionBar.padding.y,
				9999f,
				this.satisfactionBar.padding.w
				);
		}

        public void Refresh(ContractSatisfactionBarModel barModel)
        {
			this.gameObject.SetActiveWithCheck(barModel.SatisfactionDisplayed);
			if (!barModel.SatisfactionDisplayed)
				return;

			this.StartCoroutine(this.RefreshSatisfactionBar(barModel.SatisfactionRatio));
			this.backgroundSatisfactionRatio.text = this.foregroundSatisfactionRatio.text = $"{barModel.PaymentPerInstanceActual.Money()} / {barModel.PaymentPerTrainMaximum.Money()}";
		}

		private IEnumerator RefreshSatisfactionBar(float satisfactionRatio)
		{
			// Waits one frame so the layout has set the rect width before it is read.
			yield return new WaitForEndOfFrame();

			var localBarWidth = this.satisfactionBar.rectTransform.rect.width * this.transform.localScale.x;
			// Right padding hides the unfilled part: a 200-wide bar at ratio 0.75 gets 50 padding.
			var desiredTransformRightPadding = localBarWidth * (1 - satisfactionRatio);
			// On the first refresh the hide value is replaced with the full width, so the bar
			// grows from empty instead of shrinking from 9999.
			if (this.satisfactionBar.padding.z == 9999f)
			{
				this.satisfactionBar.padding = new Vector4(
					this.satisfactionBar.padding.x,
					this.satisfactionBar.padding.y,
					localBarWidth,
					this.satisfactionBar.padding.w
					);
			}
			// Finishing the previous tween first means the new tween starts from a settled padding
			// value.
			this.satisfactionBarChangeAnimation?.Complete();	// Makes sure the previous animation is complete
			this.satisfactionBarChangeAnimation = DOTween.To(
					() => this.satisfactionBar.padding.z,
					rightPadding => this.satisfactionBar.padding = new Vector4(
						this.satisfactionBar.padding.x,
						this.satisfactionBar.padding.y,
						rightPadding,
						this.satisfactionBar.padding.w
					),
					desiredTransformRightPadding, 0.6f)
				.SetEase(Ease.InOutSine)
				.SetAutoKill()
				.SetLink(this.gameObject)
				.OnKill(() => this.satisfactionBarChangeAnimation = null)
				.Play();}
	}
}
