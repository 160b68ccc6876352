/*
 * Binds a button to a train: clicking it triggers the train's primary action, the TrainVisit
 * component receives the train, and the train's reporting number is shown as the button text.
 */
using System;
using JetBrains.Annotations;
using Game.Controller;
using Game.Hud.Detail.StationPanel;
using TMPro;


namespace Game.Hud
{
    [Obsolete("Old UI")]
    [UsedImplicitly]
    public class TrainButton : AbstractUiView
    {
        public TrainVisit TrainVisit;
        public TextMeshProUGUI ReportingNumberText;
        public UIElements.MultiTargetButton MultiTargetButton;


        public void SetupButton(Train.Train train)
        {
            MultiTargetButton.onClick.AddListener(() => { train.OnPrimaryAction(); });

            TrainVisit.Train = train;
            ReportingNumberText.text = train.ReportingNumber;
        }
    }
}
