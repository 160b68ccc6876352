/*
 * Shows one research type's experience points and a per-cycle progress bar, and opens the matching
 * upgrades menu when clicked. SetNumber forwards the number to the TrainWithNumber component and
 * then fills the bar from the wallet's current cycle balance for green or red. PointsClicked opens
 * the system upgrades menu and then switches it to the tab of the shown type.
 */
using Game.Score;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud.Score {
    [RequireComponent(typeof(TrainWithNumber))]
    public class ExperiencePointsScore : MonoBehaviour {
        [SerializeField]
        TrainWithNumber trainWithNumber = null;
        [SerializeField]
        Image progressBar = null;

        public void SetNumber(int number, bool hideZeros = true) {
            // Blue skips the train number; the bar also stays untouched for Blue because the
            // switch below has no Blue case.
            if (trainWithNumber.ShownResearchType != ResearchController.ResearchType.Blue) {
                trainWithNumber.SetNumber(number, hideZeros, true);
            }

            // If the wallet is null, this returns before the bar update, after the number has
            // already been forwarded.
            if (currencyWallet == null)
                return;

            switch (trainWithNumber.ShownResearchType) {
                case ResearchController.ResearchType.Green:
                    // When the current potential maximum is null, ?? falls back to the best
                    // per-cycle value reached so far as the divisor. .Value throws if
                    // PrimaryPoints is null.
                    progressBar.fillAmount = currencyWallet.PrimaryPointsPerCycleReachedMax != 0 ? currencyWallet.CurrentCycleBalance.PrimaryPoints.Value / ((float?)(currencyWallet.CurrentCycleBalance.PrimaryPointsPotentialMax)
                        ?? currencyWallet.PrimaryPointsPerCycleReachedMax) : 0;
                    break;
                // Mirrors the green case with secondary values: e.g. 30 points against a potential
                // maximum of 120 fills 0.25; with no potential maximum and a best of 60, it fills
                // 0.5.
                case ResearchController.ResearchType.Red:
                    progressBar.fillAmount = currencyWallet.SecondaryPointsPerCycleReachedMax != 0 ? currencyWallet.CurrentCycleBalance.SecondaryPoints.Value / ((float?)(currencyWallet.CurrentCycleBalance.SecondaryPointsPotentialMax)
                        ?? currencyWallet.SecondaryPointsPerCycleReachedMax) : 0;
                    break;
            }
        }

        public void PointsClicked()
        {
            Context.Ctx.Deps.MenuController.ShowSystemUpgrades();

            switch (trainWithNumber.ShownResearchType)
            {
                case ResearchController.ResearchType.Blue:
                    Context.Ctx.Deps.MenuController.SystemUpgradesMenu.ShowBlueUpgrades();

                    break;

                case ResearchController.ResearchType.Green: 
                    Context.Ctx.Deps.MenuController.SystemUpgradesMenu.ShowGreenUpgrades();
                    break;

                case ResearchController.ResearchType.Red:
                    Context.Ctx.Deps.MenuController.SystemUpgradesMenu.ShowRedUpgrades();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Cast once and cached. The cast throws InvalidCastException if the wallet is another
        /// type, and once the cache is non-null it is never re-read, so a later change of wallet is
        /// not seen.
        /// </summary>
        private CryptoCurrencyWallet cachedWallet = null;
        private CryptoCurrencyWallet currencyWallet {
            get {
                if (cachedWallet == null) {
                    cachedWallet = (CryptoCurrencyWallet)Context.Ctx.Deps.GameControllers.Wallet;
                }

                return cachedWallet;
            }
        }
    }
}
