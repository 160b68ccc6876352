/*
 * Renders the happiness breakdown of transport demands every frame. OnEnable sets the status icons
 * for the four demand categories once. Update rewrites all counts, a localized fulfilled-of-total
 * status line, a fulfilled-demand slider and the position of the gem marker at the diamond
 * threshold. Every value is read from the transport demands controller on each call, and the
 * component keeps no state of its own. The slider and the marker share one scale: their x extents
 * are fractions of the demand total times the container width minus 50.
 */
using Game.TransportDemand;
using Utils;
using UnityEngine;
using TMPro;

namespace Game.Hud.Score {
    public class HappinessCycleReport : MonoBehaviour {
        [SerializeField]
        TextMeshProUGUI statusText = null;

        [SerializeField]
        RectTransform sliderContainer = null;
        [SerializeField]
        RectTransform slider = null;
        [SerializeField]
        TextMeshProUGUI sliderValue = null;

        [Space()]

        [SerializeField]
        TextMeshProUGUI happyNumber = null;
        [SerializeField]
        TransportDemandStatusIcon happyStatusIcon = null;
        [SerializeField]
        TextMeshProUGUI optimisticNumber = null;
        [SerializeField]
        TransportDemandStatusIcon optimisticStatusIcon = null;
        [SerializeField]
        TextMeshProUGUI unhappyNumber = null;
        [SerializeField]
        TransportDemandStatusIcon unhappyStatusIcon = null;
        [SerializeField]
        TextMeshProUGUI nonDisclosedNumber = null;
        [SerializeField]
        TransportDemandStatusIcon nonDisclosedStatusIcon = null;
        [SerializeField]
        TextMeshProUGUI totalPassengersNumber = null;

        [SerializeField]
        RectTransform gemIcon = null;
        [SerializeField]
        TextMeshProUGUI gemIconValue = null;

        [SerializeField]
        TextMeshProUGUI totalDemandsSliderValue = null;

        [SerializeField]
        CachedLocalizedString lsStatusText = null;

        /// <summary>
        /// Each row's icon is fixed, so setting it on enable is enough, while the numbers change
        /// and are refreshed each frame.
        /// </summary>
        private void OnEnable() {
            happyStatusIcon.SetStatus(TransportDemandStatus.Fulfilled);
            optimisticStatusIcon.SetStatus(TransportDemandStatus.FulfillingItineraryPlanned);
            unhappyStatusIcon.SetStatus(TransportDemandStatus.Unsatisfied);
            nonDisclosedStatusIcon.SetStatus(TransportDemandStatus.NonDisclosed);
        }

        private void Update() {
            UpdateNumbers();
        }

        private void UpdateNumbers() {
            float width = sliderContainer.sizeDelta.x - 50;
            int total = Context.Ctx.Deps.TransportDemandsController.TotalNumberOfDemands;
            int fulfilled = Context.Ctx.Deps.TransportDemandsController.TotalNumberOfDemands + (Context.Ctx.Deps.TransportDemandsController.NumberOfFulfilledDemands - Context.Ctx.Deps.TransportDemandsController.TotalNumberOfDemands);

            // The localized status receives two arguments, fulfilled first and then total.
            lsStatusText.FillLocalizedStringOnce((string s) => statusText.text = s, fulfilled, total);

            // Dividing by a zero total gives infinity or NaN in float math rather than throwing,
            // so the slider and gem position fall back to zero while there are no demands.
            slider.sizeDelta = new Vector2(total > 0 ? Context.Ctx.Deps.TransportDemandsController.NumberOfFulfilledDemands / (float)total * width : 0f, slider.sizeDelta.y);
            sliderValue.text = Context.Ctx.Deps.TransportDemandsController.NumberOfFulfilledDemands.ToString();

            int diamondThreshold = Context.Ctx.Deps.TransportDemandsController.DiamondThreshold;
            // Example: 40 demands, a threshold of 30 and a container 450 wide put the gem at
            // 30/40*400 = 300, while 20 fulfilled demands end the slider at 200.
            gemIcon.anchoredPosition = new Vector2(total > 0 ? diamondThreshold / (float)total * width : 0f, gemIcon.anchoredPosition.y);
            gemIconValue.text = diamondThreshold.ToString();

            happyNumber.text = Context.Ctx.Deps.TransportDemandsController.NumberOfFulfilledDemands.ToString();
            optimisticNumber.text = Context.Ctx.Deps.TransportDemandsController.NumberOfFulfillingItineraryPlannedDemands.ToString();
            unhappyNumber.text = Context.Ctx.Deps.TransportDemandsController.NumberOfUnsatisfiedDemands.ToString();
            nonDisclosedNumber.text = Context.Ctx.Deps.TransportDemandsController.NumberOfNonDisclosedDemands.ToString();
            // The same total is shown at the slider's end and in the table's total row.
            totalDemandsSliderValue.text = totalPassengersNumber.text = total.ToString();
        }
    }
}
