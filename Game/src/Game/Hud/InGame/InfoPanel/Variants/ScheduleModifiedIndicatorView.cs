/*
 * Shows the payment figures of a ScheduleModifiedIndicatorModel. The original payment is written
 * once in Init, because the model fixes it at construction. The actual payment and the change are
 * refreshed on every UI update, formatted by StringUtils.Money and MoneyDelta. The revert button
 * forwards to the model's Revert.
 */
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ScheduleModifiedIndicatorView : InfoPanelView
    {
        [SerializeField] private TextMeshProUGUI paymentPerInstanceOriginal;
        [SerializeField] private TextMeshProUGUI paymentPerInstanceActual;
        [SerializeField] private TextMeshProUGUI paymentPerInstanceChange;

        private ScheduleModifiedIndicatorModel scheduleModifiedIndicatorModel;

        public override void Init(InfoPanelModel model)
        {
            base.Init(model);
            scheduleModifiedIndicatorModel = (ScheduleModifiedIndicatorModel) model;
            paymentPerInstanceOriginal.text = StringUtils.Money(scheduleModifiedIndicatorModel.PaymentPerInstanceOriginal);
        }

        protected override void OnUiUpdate()
        {
            // Updates that arrive before Init has assigned the model are skipped.
            if (scheduleModifiedIndicatorModel == null)
            {
                return;
            }
            paymentPerInstanceActual.text = StringUtils.Money(scheduleModifiedIndicatorModel.PaymentPerInstanceActual);       
            paymentPerInstanceChange.text = StringUtils.MoneyDelta(scheduleModifiedIndicatorModel.PaymentPerInstanceChange);
        }

        public void RevertClicked()
        {
            scheduleModifiedIndicatorModel.Revert();
        }
    }
}
