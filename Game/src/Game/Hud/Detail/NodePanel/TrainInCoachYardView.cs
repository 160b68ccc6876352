/*
 * Builds one row of a coach yard list. It shows a train's reporting number and forwards label and
 * dispatch clicks to callbacks supplied by the owner. It also offers a toggle for dispatching the
 * train's next contract leg reversed. SetTrain must run before any click handler, since each
 * handler reads the stored train.
 */
using Game.Context;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.NodePanel
{
    public class TrainInCoachYardView : MonoBehaviour
    {
        [SerializeField] public TextMeshProUGUI label;
        [SerializeField] public Tooltip dispatchTooltip;
        
        [SerializeField] private UIElements.ToggleButton dispatchNextLegReversedToggle;
        [SerializeField] public Tooltip dispatchNextLegReversedTooltip;
        
        private Train.Train train;
        private System.Action<Train.Train> onTrainLabelClicked;
        private System.Action<Train.Train> onDispatchClicked;

        public void SetTrain(Train.Train train, System.Action<Train.Train> onTrainLabelClicked, System.Action<Train.Train> onDispatchClicked)
        {
            this.train = train;

            label.text = this.train.ReportingNumber;
            dispatchTooltip.LocalizationParameters = new[] { this.train.ReportingNumber };

            this.onTrainLabelClicked = onTrainLabelClicked;
            this.onDispatchClicked = onDispatchClicked;

            // The toggle appears only when the train has a contract leg whose next leg holds a
            // DispatchReversed value. When shown, it starts in that value without raising its
            // change event.
            var preferedReversed = train.ContractLeg?.Next?.DispatchReversed;
            dispatchNextLegReversedToggle.gameObject.SetActive(preferedReversed != null);
            if (preferedReversed != null)
            {
                dispatchNextLegReversedToggle.SetIsOnWithoutNotify(preferedReversed.Value);
                // The reversed tooltip is parameterized with the reporting number of the train on
                // the next leg, not this train.
                dispatchNextLegReversedTooltip.LocalizationParameters = new[] { train.NextLegTrain.ReportingNumber };
            }
        }

        public void OnTrainLabelClicked()
        {
            onTrainLabelClicked?.Invoke(train);
        }

        public void OnDispatchButtonClicked()
        {
            onDispatchClicked?.Invoke(train);
        }
        public void ReversedClicked()
        {
            // The toggle's state is written directly into the next contract leg's
            // DispatchReversed.
            this.train.ContractLeg.Next.DispatchReversed = dispatchNextLegReversedToggle.IsOn;
        }
    }
}
