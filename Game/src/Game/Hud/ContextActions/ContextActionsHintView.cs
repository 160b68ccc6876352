/*
 * View for one context-action hint. When given its placeable, it shows the action's key binding
 * and localized description, then replays its fade-in.
 */
using DG.Tweening;
using Game.Context;
using TMPro;
using Game.Placeables;
using Game.Placeables.Items;
using UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Game.Hud.ContextActions
{
    public class ContextActionsHintView : BoardPlaceable
    {
        [Header("Context action icons & descriptions")]
        [SerializeField] private KeybindIcon keybindIcon;
        [SerializeField] private TextMeshProUGUI descriptionText;
        [SerializeField] private CanvasGroup canvasGroup;

        private ContextActionsHintPlaceable contextActionsHintPlaceable;
        private Sequence appearAnimation;
        
        private void Awake()
        {
            // Starts invisible. The 0.3 s fade-in is built once with AutoKill off so SetPlaceable
            // can restart it each time a placeable is set.
            canvasGroup.alpha = 0;
            appearAnimation = DOTween.Sequence().Append(canvasGroup.DOFade(1, 0.3f)).SetLink(gameObject).SetAutoKill(false).OnKill(() => appearAnimation = null);
        }
        
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
 
            contextActionsHintPlaceable = (ContextActionsHintPlaceable) placeable;

            keybindIcon.ShownInputAction = contextActionsHintPlaceable.Action.InputActionReference;

            // Fills the text once from the localized string; later changes to that string are not
            // tracked.
            contextActionsHintPlaceable.Action.ActionDescription.FillLocalizedStringOnce(s => descriptionText.text = s);
            
            appearAnimation.Restart(true);
        }
    }
}
