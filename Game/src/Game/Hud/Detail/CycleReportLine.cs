/*
 * Fills one row of a cycle report with two balances and the percentage change between them,
 * formatting each as money or as score. The caller's onlyPrevious flag decides whether the older
 * balance and the change columns are shown at all. When ColorBySign is set, each text is then
 * tinted by its leading character.
 */
using TMPro;
using UnityEngine;
using Utils;
using Ctx = Game.Context.Ctx;

namespace Game.Hud.Detail
{
    public class CycleReportLine : MonoBehaviour
    {
        public TextMeshProUGUI PreviousBalance;
        public TextMeshProUGUI PrePreviousBalance;
        public TextMeshProUGUI Change;

        public bool ColorBySign;
        
        public void UpdateValues(int previous, int prePrevious, bool onlyPrevious, bool money = true)
        {
            PrePreviousBalance.gameObject.SetActive(!onlyPrevious);
            Change.gameObject.SetActive(!onlyPrevious);

            PreviousBalance.text = money ? previous.MoneyDelta() : previous.Score();
            PrePreviousBalance.text = money ? prePrevious.MoneyDelta() : prePrevious.Score();
            // The change text is written even while hidden by onlyPrevious, so it holds the latest
            // values if the row is shown again later.
            Change.text = StringUtils.PercentualDelta(prePrevious, previous);

            if (!ColorBySign) return;

            //color
            SetColorBySign(PreviousBalance);
            SetColorBySign(PrePreviousBalance);
            SetColorBySign(Change);
        }

        private void SetColorBySign(TextMeshProUGUI text)
        {
            // Empty or whitespace text keeps its current color; this check also guards the text[0]
            // read below.
            if (text.text.IsNullEmptyOrWhiteSpace())
                return;
            
            text.color = text.text[0] switch
            {
                '+' => Ctx.Deps.Colors.UiGreen,
                '-' => Ctx.Deps.Colors.OccupiedColor,
                _ => Color.white
            };
        }
    }
}
