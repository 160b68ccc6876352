/*
 * Shows one construction action as a key-bind icon, font icon and description, and forwards
 * presses of the action's input to a callback. Assigning an action through SetAction does several
 * things: it moves the input subscription to the new action, activates or deactivates the object
 * and refreshes the text. OnEnable and OnDisable keep the performed handler attached only while
 * the component is enabled. Outside the editor, with the economy on, the description gets the
 * balance change appended. ErrorAnimation briefly swaps in a message, shakes and fades it, then
 * restores the normal description.
 */
using DG.Tweening;
using TMPro;
using UIElements.ActionWheel;
using UIElements;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Components;
using UnityEngine.UI;
using Utils;
using Game.Building;
using Game.Context;

namespace Game.Hud.ContextActions
{
    public class ConstructionActionView : MonoBehaviour
    {
        /// <summary>
        /// Receives both the action and this view, so the owner can play the error animation on the
        /// view that fired.
        /// </summary>
        public delegate void ConstructionActionCallback(
            IExecutableAction action,
            ConstructionActionView view
        );
        
        [Header("Context action icons & descs")]
        [SerializeField] private KeybindIcon keyBindIcon;
        [SerializeField] private TextMeshPro iconText;
        [SerializeField] private TextMeshPro descriptionText;
        private ConstructionActionCallback executeCallback;

        private IExecutableAction constructionAction;

        private Sequence errorAnimation;
        
        public IExecutableAction ConstructionAction
        {
            get => constructionAction;
            private set
            {
                // Reassigning the same action returns early, which also avoids adding the
                // performed handler a second time.
                if (constructionAction == value)
                    return;
                
                // Detaches from the old action first; otherwise its input would keep calling
                // Execute after being replaced.
                if (constructionAction != null && constructionAction.InputAction != null)
                {
                    constructionAction.InputAction.performed -= Execute;
                }
                
                constructionAction = value;

                bool shouldBeActive = constructionAction != null;
                
                // Forces any running error animation to its end and drops the reference before the
                // new action is shown.
                errorAnimation?.Complete();
                errorAnimation = null;
                    
                // Captured before activation. If the object was already enabled, OnEnable won't
                // run again, so the handler is added below. If it was inactive, activating it runs
                // OnEnable, which subscribes instead, and adding it below too would
                // double-subscribe.
                bool wasEnabled = isActiveAndEnabled;
                // Deactivating for a null action runs OnDisable, which finds no action; the old
                // handler was already removed above.
                gameObject.SetActiveWithCheck(shouldBeActive);

                if (constructionAction == null)
                    return;
                
                {                    
                    CachedLocalizedString description = constructionAction.ActionDescription;
                    if (descriptionText != null && description != null)
                    {
                        UpdateDescription();
                    }
                }

                if (iconText != null)
                {
                    iconText.gameObject.SetActiveWithCheck(constructionAction != null);

                    if (constructionAction.FontIcon != null)
                    {
                        iconText.text = constructionAction.FontIcon;
                    }
                }

                if (constructionAction?.InputAction == null)
                    return;
                
                if (wasEnabled)
                    constructionAction.InputAction.performed += Execute;
                // InputActionReference.Create wraps the live input action so the key-bind icon can
                // display its binding.
                keyBindIcon.ShownInputAction = InputActionReference.Create(constructionAction.InputAction);
            }
        }

        private void OnEnable()
        {
            if (constructionAction?.InputAction == null)
                return;
                
            constructionAction.InputAction.performed += Execute;
        }

        private void OnDisable()
        {
            if (constructionAction?.InputAction == null)
                return;
                
            constructionAction.InputAction.performed -= Execute;
        }

        public void SetAction(IExecutableAction action, ConstructionActionCallback callback)
        {
            ConstructionAction = action;

            executeCallback = callback;
        }

        /// <summary>
        /// Builds the suffix only when the mode is not Editor and the economy is enabled. The
        /// primary action gets one only when it is a BuildingAmendmentAction, while every other
        /// action gets one. For example, description D with formatted change C yields "D (C)".
        /// </summary>
        private void UpdateDescription()
        {
            string balanceChange = "";
            
            if (Ctx.Deps.CurrentMode != GameMode.Editor && Ctx.Deps.GameControllers.Wallet.EconomyEnabled)                                               
            {
                if (constructionAction.InputAction != Ctx.Deps.InputActions.GameControls.PrimaryAction ||
                    constructionAction is BuildingAmendmentAction)
                {
                    string change = FormattingUtils.FormatBalanceChangeColored(constructionAction.EventualResult.BalanceChange);
                    // A null formatted change leaves the suffix empty, so only the description is
                    // shown.
                    if (change != null)
                    {
                        balanceChange =  $" ({change})";
                    }
                }
            }
                
            // The text is set inside the callback, with the suffix computed above captured in the
            // closure.
            constructionAction.FillActionDescription(s => descriptionText.text = (s + balanceChange));
        }
        
        private void Execute(InputAction.CallbackContext a)
        {
            Debug.Log($"[Construction] at={Ctx.Deps.ConstructionController.GridPoint} executed action={constructionAction}");

            executeCallback?.Invoke(constructionAction, this);
        }
        
        /// <summary>
        /// Does nothing without a text field or a message. The order of steps is: turn red over 0.1
        /// s, shake for 1 s, hold 1 s, fade out over 0.2 s, restore the normal description and
        /// default colour, fade back in over 0.2 s. At the end the field is cleared so later calls
        /// skip completing a finished sequence.
        /// </summary>
        public void ErrorAnimation(CachedLocalizedString message)
        {
            if (descriptionText == null || message == null)
                return;

            // Shows the message once; the UpdateDescription callback in the sequence later puts
            // the normal text back.
            message.FillLocalizedStringOnce(s => descriptionText.text = s);
            
            // Completing a still-running animation first keeps two sequences from tweening the
            // same text.
            errorAnimation?.Complete();
            errorAnimation = DOTween.Sequence()
                .Join(descriptionText.DOColor(Ctx.Deps.Colors.UiRed, 0.1f))
                .Append(descriptionText.transform.DOShakePosition(1, 5, 10))
                .AppendInterval(1f)
                .Append(descriptionText.DOFade(0, 0.2f))
                .AppendCallback(UpdateDescription)
                .Join(descriptionText.DOColor(Ctx.Deps.Colors.DefaultColor, 0.2f))
                .Append(descriptionText.DOFade(1, 0.2f))
                .AppendCallback(() => errorAnimation = null)
                .SetAutoKill()
                .Play();
        }
    }
}
