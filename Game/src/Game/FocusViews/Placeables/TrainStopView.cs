/*
 * Train stop view that widens its station sign to fit the time text.
 */
using System.Collections;
using Game.Hud;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
namespace Game.FocusViews.Placeables {
	public class TrainStopView : BoardPlaceable {
		[SerializeField]
		private TextMeshProUGUI time;

		[SerializeField]
		private StationSignUi stationSign;

		public override void Refresh() {
			base.Refresh();
			StartCoroutine(RefreshSize());
		}

		/// <summary>
		/// Waits until the end of the frame before reading the text width, then passes that width
		/// plus 30 to the sign.
		/// </summary>
		private IEnumerator RefreshSize() {
			yield return new WaitForEndOfFrame();
			stationSign.SetWidthIfBigger(time.rectTransform.sizeDelta.x + 30f);
		}

	}
}
