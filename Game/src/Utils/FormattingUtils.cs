/*
 * Formats money amounts and signed balance changes with group separators. It also wraps a balance
 * change in a rich-text color tag, chosen from the wallet's amount to pay.
 */
using Game.Context;
using static Game.Score.Wallet;
using UnityEngine;

namespace Utils
{
    public class FormattingUtils
    {
        public static string FormatMoneyAmount(long amount)
        {
            // The sections are positive;negative;zero, so 1234567 gives 1,234,567 with the current
            // culture's separator.
            return string.Format("{0:#,##0;-#,##0;0}", amount);
        }

        public static string FormatBalanceChange(int amount)
        {
            // The explicit plus sign makes 1500 give +1,500, while zero shows as a bare 0.
            return string.Format("{0:+#,##0;-#,##0;0}", amount);
        }

        public static string FormatBalanceChangeColored(BalanceChange balanceChange)
        {
            if (balanceChange == null)
            {
                return null;
            }

            var wallet = Ctx.Deps.GameControllers.Wallet;
            int amount = wallet.AmountToPay(balanceChange);

            if (amount == 0)
            {
                return null;
            }

            // The amount is shown negated: paying 30 shows -30 in orange, and a negative amount
            // shows as a plus value in green.
            Color color = amount > 0 ? Ctx.Deps.Colors.UiOrange : Ctx.Deps.Colors.UiGreen;
            return $"<color=#{ColorUtility.ToHtmlStringRGB(color)}>{FormatBalanceChange(-amount)}</color>";
        }
    }
}
