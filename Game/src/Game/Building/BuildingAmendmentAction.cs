/*
 * Base for single-stage construction actions that alter an item already built: subclasses supply
 * the amended item, and that item's name fills the parameter of the localized change description.
 */
using Game.Context;
using Utils;

namespace Game.Building
{
    /// <summary>
    /// Provides building an alteration to an existing item
    /// </summary>
    public abstract class BuildingAmendmentAction : ConstructionAction
    {
        public abstract IBuildingItem AmendsBuildingOf { get; }
        public abstract bool BuildingOnly { get; }

        public override Mode OperationMode => Mode.SingleStage;
        public override CachedLocalizedString ActionDescription => Ctx.Deps.LocalizationController.LsChange;

        public override CachedLocalizedString DescriptionParameter => AmendsBuildingOf.Name;
    }
}
