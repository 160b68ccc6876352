/*
 * Placeable for the context-action cursor, positioned at the current interaction point, that owns
 * one hint placeable per registered context action. Registering creates the matching hint, and
 * unregistering destroys it; either one then calls Refresh so the view resyncs. Duplicate
 * registrations and unknown removals are ignored. Destroy tears down every hint before the cursor
 * itself.
 */
using System.Collections.Generic;
using Game.Context;
using Game.Placeables;
using UnityEngine;

namespace Game.Hud.ContextActions
{
    public class ContextActionsCursorPlaceable : Placeables.Items.AddressablePlaceable, IAutoPositionPlaceable
    {
        /// <summary>
        /// Read afresh on each access, so the cursor follows input without storing a position.
        /// </summary>
        public override Vector3 CurrentPosition => Ctx.Deps.InputController.GetInteractionPositionInWorldPoint();
        public Vector3 PlacingPosition => CurrentPosition;
        
        public Dictionary<ContextAction, ContextActionsHintPlaceable> ContextActions { get; private set; } = new(); 

        public ContextActionsCursorPlaceable() : base("Placeables/Context Actions Cursor.prefab")
        {
            
        }

        public override void Destroy()
        {
            ContextActions.Values.ForEach(placeable => placeable.Destroy());
            ContextActions.Clear();
            
            base.Destroy();
        }

        public void RegisterContextAction( ContextAction contextAction )
        {
            if (ContextActions.ContainsKey(contextAction))
                return;

            ContextActions.Add(contextAction, new ContextActionsHintPlaceable(contextAction));
            Refresh();
        }

        public void UnregisterContextAction( ContextAction contextAction )
        {
            if (!ContextActions.ContainsKey(contextAction))
                return;
            
            ContextActions[contextAction].Destroy();
            ContextActions.Remove(contextAction);
            
            Refresh();
        }
    }
}
