/*
 * Placeable for a single context-action hint that carries its ContextAction and is never saved.
 */
using Game.Placeables.Items;

namespace Game.Hud.ContextActions
{
    public class ContextActionsHintPlaceable : AddressablePlaceable
    {
        public ContextAction Action
        {
            get;
            private set;
        }
        
        public override bool ShouldBeSaved => false;

        public ContextActionsHintPlaceable(ContextAction action) : base("Placeables/Context Actions Hint.prefab")
        {
            Action = action;
        }
    }
}
