namespace Game.Hud.InGame.ConfigurationPanel.Variants {
    using System.Collections.Generic;
    using Game.Context;

    /// <summary>
    /// Model for the contract windows configuration panel. Windows are available
    /// once researched, with expected delays enabled, in an economy-scored level.
    /// </summary>
    public class ContractWindowsPanelModel : ConfigurationPanelModel {
        public const int MaxWindows = 8;

        /// <summary>
        /// All three conditions must hold: the research is done, expected delays are on in the
        /// start settings, and the level scores by economy. A missing start setting or level counts
        /// as unavailable.
        /// </summary>
        public bool Available {
            get {
                if (Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.ContractWindows)) {
                    if (Ctx.Deps.LevelController.StartSettings?.ExpectDelaysEnabled ?? false) {
                        return Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.ScoringModel == Game.Level.ScoringModel.Economy;
                    }
                }
                return false;
            }
        }

        public IReadOnlyList<Game.Contract.ContractWindow> Windows => Ctx.Deps.ContractController.Windows;

        /// <summary>
        /// The count is read from the controller each time. An add that the server has not yet
        /// applied is not counted.
        /// </summary>
        public bool CanAddWindow => Available && Ctx.Deps.ContractController.Windows.Count < MaxWindows;
    }
}
