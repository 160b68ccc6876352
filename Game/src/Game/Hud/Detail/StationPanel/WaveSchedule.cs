/*
 * Shows one list row for a train: its contract's destinations, a "handled / total" count over
 * trainsWithSchedule, and one button per train in that list. The count is refreshed on SetItem and
 * again on every UI update once an item is set, while the buttons are rebuilt only in SetItem.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Hud.LeftPanel;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.Detail.StationPanel
{
    [System.Obsolete("Old UI, might need refactoring for contract based wave info instead of trains")]
    public class WaveSchedule : AbstractListPanelItem<Train.Train>
    {
        [SerializeField]
        private TextMeshProUGUI scheduleAmountText;

        [SerializeField]
        private WaveDestinations waveDestinations;

        [SerializeField]
        private RectTransform buttonsHolder;

        [SerializeField]
        private TrainButton trainButtonPrefab;

        /// <summary>
        /// Assigned from outside and read on every refresh, so it has to be set before an item is
        /// given.
        /// </summary>
        [HideInInspector]
        public List<Train.Train> trainsWithSchedule;

        public override void SetItem(Train.Train train, bool even)
        {
            base.SetItem(train, even);
            Show();

            // The count is computed from trainsWithSchedule, which WaveSchedules fills before
            // calling the base SetItem.
            UpdateTrainsHandled();
            
            // Reads ContractLeg.Contract directly, so the train needs a contract leg.
            waveDestinations.DisplayContract(train.ContractLeg.Contract);

            // Removes the previous item's buttons first, so reusing the row does not stack
            // buttons.
            ObjectUtils.DestroyChildren(buttonsHolder);
            trainsWithSchedule.ForEach(scheduledTrain => Instantiate(trainButtonPrefab, buttonsHolder).SetupButton(scheduledTrain));
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            // Until SetItem runs, the count is left untouched.
            if (Item == null)
            {
                return;
            }
            UpdateTrainsHandled();
        }

        void UpdateTrainsHandled()
        {
            // A train counts as handled once it has finished its schedule or made its first visit;
            // for example, 3 of 5 shows "3 / 5".
            var completedTrains = trainsWithSchedule.Where(train => train.FinishedSchedule || train.FirstVisited != null).ToList();
            scheduleAmountText.text = $"{completedTrains.Count} / {trainsWithSchedule.Count}";
        }
    }
}
