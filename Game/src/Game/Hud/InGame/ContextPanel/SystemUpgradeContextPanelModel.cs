/*
 * Wraps one research item for the context panel and reports whether it is researched and whether
 * it can be researched now.
 */
using Game.Context;

namespace Game.Hud.InGame.ContextPanel
{
    /// <summary>
    /// Context panel model for one system upgrade.
    /// </summary>
    public class SystemUpgradeContextPanelModel : ContextPanelModel
    {
        public ResearchController.ResearchItem ResearchItem { get; }

        public SystemUpgradeContextPanelModel(ResearchController.ResearchItem researchItem)
        {
            ResearchItem = researchItem;
        }

        public bool Researched => ResearchItem.Researched;

        /// <summary>
        /// All three conditions must hold: the item is not locked, the research controller reports
        /// it available, and none of its prerequisites is locked.
        /// </summary>
        public bool Available => !ResearchItem.Locked && Ctx.Deps.ResearchController.IsAvailable(ResearchItem) &&
                                 !Ctx.Deps.ResearchController.HasPrerequisiteLocked(ResearchItem);
    }
}
