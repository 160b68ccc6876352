/*
 * Shows one train's reporting number in a popup. Display activates the object, stores the train
 * and writes the number at once. After that, each UI update rewrites the text only when the stored
 * train differs from the one last written.
 */
using Game.Controller;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.StationPanel
{
    public class TrainPopup : AbstractUiView
    {
        public TextMeshProUGUI TrainReportingNumber;
        Train.Train train;
        Train.Train lastTrain;

        public void Display(Train.Train train)
        {
            UpdateInfo(train);
        }

        private void UpdateInfo(Train.Train train)
        {
            gameObject.SetActive(true);
            this.train = train;
            TrainReportingNumber.text = train.ReportingNumber;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();
            if (train == null || train.Equals(lastTrain))
            {
                return;
            }

            lastTrain = train;
            TrainReportingNumber.text = train.ReportingNumber;
        }
    }
}
