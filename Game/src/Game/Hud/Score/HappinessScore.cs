/*
 * Shows fulfilled over total transport demands as text and as a fill bar, polling the controller
 * each frame but redrawing only when either count changes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Game.Hud.Score {
    public class HappinessScore : MonoBehaviour {
        [SerializeField]
        TextMeshProUGUI number = null;
        [SerializeField]
        Image progressBar = null;

        /// <summary>
        /// Starting at -1 makes the first Update draw for any non-negative counts.
        /// </summary>
        private int shownNumber = -1;
        private int shownTotalNumber = -1;

        private Tween incrementAnimation = null;

        private void Update() {
            SetNumber(Context.Ctx.Deps.TransportDemandsController.NumberOfFulfilledDemands, Context.Ctx.Deps.TransportDemandsController.TotalNumberOfDemands);
        }

        private void SetNumber(int number, int totalNumber) {
            if (number == shownNumber && shownTotalNumber == totalNumber)
                return;

            shownNumber = number;
            shownTotalNumber = totalNumber;

            this.number.text = string.Format("{0}/{1}", shownNumber, shownTotalNumber);

            // With no demands the bar is full; otherwise, e.g. 3 of 4 fills 0.75.
            progressBar.fillAmount = shownTotalNumber > 0 ? shownNumber / (float)shownTotalNumber : 1;
        }
    }
}
