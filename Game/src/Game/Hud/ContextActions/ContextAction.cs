/*
 * Value describing one context hint: the input to show, its localized description and whether it
 * hides while the cursor moves. It is used as a dictionary key, so two instances with equal fields
 * count as the same action.
 */
using Game.Context;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Hud.ContextActions
{
    public struct ContextAction
    {
        public readonly InputActionReference InputActionReference;
        public readonly CachedLocalizedString ActionDescription;
        public readonly bool HideOnCursorMovement;
        /// <summary>
        /// Both checks compare the referenced action's id against the game's primary or secondary
        /// input, and require InputActionReference to be set.
        /// </summary>
        public readonly bool IsPrimaryAction => InputActionReference.action.id == Ctx.Deps.InputActions.GameControls.PrimaryAction.id;
        public readonly bool IsSecondaryAction => InputActionReference.action.id == Ctx.Deps.InputActions.GameControls.SecondaryAction.id;

        public ContextAction(InputActionReference inputActionReference, CachedLocalizedString actionDescription, bool hideOnCursorMovement = false)
        {
            InputActionReference = inputActionReference;
            ActionDescription = actionDescription;
            HideOnCursorMovement = hideOnCursorMovement;
        }
    }
}
