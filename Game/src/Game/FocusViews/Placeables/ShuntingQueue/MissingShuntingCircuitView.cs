/*
 * View for a shunting circuit marker: copies colour, rotation and tooltip state from its placeable
 * when the placeable is bound.
 */
using Game.Context;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.ShuntingQueue
{
    public class MissingShuntingCircuitView : BoardPlaceable
    {
        [SerializeField] private SpriteRenderer spriteRenderer = default!;
        [SerializeField] private Tooltip tooltip = default!;
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws if any other placeable type is bound to this view.
            var shuntingCircuitPlaceable = (ShuntingCircuitPlaceable) placeable;
            spriteRenderer.color = shuntingCircuitPlaceable.Color;
            spriteRenderer.transform.rotation = shuntingCircuitPlaceable.Rotation;
            // The tooltip only reacts when the placeable was created as a warning.
            tooltip.enabled = shuntingCircuitPlaceable.ShowMissingTooltip;
        }
    }
}
