/*
 * Reports which automated contract manager settings are unlocked, reading the research controller
 * again on every access.
 */
using Game.Context;
using static Game.ResearchController;

namespace Game.Hud.InGame.ConfigurationPanel.Variants
{
    public class AutomatedContractsManagerPanelModel : ConfigurationPanelModel
    {
        public bool StructuralSettingsAvailable => Ctx.Deps.ResearchController.HasResearched(Research.AutoContractManagerStructural);
        /// <summary>
        /// Each recurrent or one-time contract flag needs the structural research as well as its
        /// own, so all four are false until structural research is done. Financial settings depend
        /// only on their own research.
        /// </summary>
        public bool RecurrentICAvailable => StructuralSettingsAvailable && Ctx.Deps.ResearchController.HasResearched(Research.IntercityContracts);
        public bool RecurrentUrbanAvailable => StructuralSettingsAvailable && Ctx.Deps.ResearchController.HasResearched(Research.UrbanContracts);
        public bool RecurrentRegionalAvailable => StructuralSettingsAvailable && Ctx.Deps.ResearchController.HasResearched(Research.RegionalContracts);
        public bool OneTimeFreightAvailable => StructuralSettingsAvailable && Ctx.Deps.ResearchController.HasResearched(Research.OneTimeContractsFr);
        public bool FinancialSettingsAvailable => Ctx.Deps.ResearchController.HasResearched(Research.AutoContractManagerFinancial);
    }
}
