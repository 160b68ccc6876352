using System;

namespace Game.Maintenance
{
    /// <summary>
    /// Prices, refunds and upkeep of service locomotives. The first FreeLocoCount locos cost
    /// nothing; every further loco N (counted from the first billed one) adds an upkeep of
    /// BaseUpkeep * (1 + (N - 1) * UpkeepGrowthPerLoco).
    /// </summary>
    public static class LocoUpkeepCalculator
    {
        public static int GetGlobalLocoCount()
        {
            return MaintenanceDepot.GetGlobalServiceLocoCount();
        }

        /// <summary>
        /// Price of the next loco when existingCount service locos already exist.
        /// </summary>
        public static int GetLocoPurchasePrice(int existingCount, MaintenanceBalanceProfile profile)
        {
            return existingCount < profile.FreeLocoCount ? 0 : profile.LocoBasePurchasePrice;
        }

        /// <summary>
        /// Refund for selling one loco while count service locos exist (the sold one included): what
        /// that loco cost to buy, so a free loco refunds nothing.
        /// </summary>
        public static int GetLocoRefund(int count, MaintenanceBalanceProfile profile)
        {
            return count <= 0 ? 0 : GetLocoPurchasePrice(count - 1, profile);
        }

        /// <summary>
        /// Upkeep per cycle of count service locos.
        /// </summary>
        public static int CalculateBilledUpkeep(int count, MaintenanceBalanceProfile profile)
        {
            int billed = Math.Max(0, count - profile.FreeLocoCount);
            float total = 0;
            for (int n = 1; n <= billed; n++)
            {
                total += profile.BaseUpkeep * (1 + (n - 1) * profile.UpkeepGrowthPerLoco);
            }

            return (int)Math.Round(total);
        }

        /// <summary>
        /// The upkeep one more loco would add to count service locos.
        /// </summary>
        public static int CalculateNextLocoBilledUpkeep(int count, MaintenanceBalanceProfile profile)
        {
            return CalculateBilledUpkeep(count + 1, profile) - CalculateBilledUpkeep(count, profile);
        }
    }
}
