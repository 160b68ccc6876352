/*
 * Shows a radial menu of actions for the placeable it is given. SetPlaceable casts the placeable
 * to IActionWheelPlaceable. Refresh then moves the wheel to an auto-placed position, binds one
 * segment per action in list order and hides the unused segments. Each segment reports hover, exit
 * and click back through the three private callbacks, which fill or hide the description and
 * balance panels or execute the action. Show and Hide toggle the whole object with a punch
 * animation and one-shot sounds.
 */
using DG.Tweening;
using FMODUnity;
using Game.Hud.ContextActions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UIElements.ActionWheel
{
    public class ActionWheel : Game.Placeables.Items.BoardPlaceable
    {
        [SerializeField] protected Game.Configuration.ColorsProfile DefaultColors;

        [SerializeField] protected Image Background;
        [SerializeField] protected GameObject Description;
        [SerializeField] protected GameObject BalanceChange;
        [SerializeField] protected Image DescriptionBackground;
        [SerializeField] protected Image BalanceChangeBackground;
        [SerializeField] protected TextMeshProUGUI DescriptionText;
        [SerializeField] protected TextMeshProUGUI BalanceChangeText;
        [SerializeField] protected ActionWheelSegment[] Segments;

        /// <summary>
        /// Set only by SetPlaceable. Refresh reads ConstructionActions from it without a null
        /// check, so it relies on SetPlaceable having run first.
        /// </summary>
        private IActionWheelPlaceable placeable;

        [SerializeField] private EventReference openSound;
        [SerializeField] private EventReference closeSound;

        protected void Awake()
        {
            // The panels and every segment start hidden; only Refresh turns segments on, and only
            // the hover callback turns panels on.
            Description.SetActive(false);
            BalanceChange.SetActive(false);

            foreach (ActionWheelSegment segment in Segments)
            {
                segment.gameObject.SetActiveWithCheck(false);
            }

            // Multiplying by (1,1,1,0.5) keeps the panel colour's RGB and halves its alpha (for
            // example, alpha 0.8 becomes 0.4), so the wheel backdrop is fainter than the two text
            // panels below.
            Background.color = Game.Context.Ctx.Deps.Colors.ContentPanelColor * new Color(1, 1, 1, 0.5f);
            DescriptionBackground.color = Game.Context.Ctx.Deps.Colors.ContentPanelColor;
            BalanceChangeBackground.color = Game.Context.Ctx.Deps.Colors.ContentPanelColor;
        }

        public override void SetPlaceable(Game.Placeables.IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // The cast throws InvalidCastException if the placeable does not implement
            // IActionWheelPlaceable.
            this.placeable = (IActionWheelPlaceable)placeable;
            Refresh();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Only auto-positioned placeables move the wheel. A PlacingPosition of exactly
            // Vector3.zero deactivates the wheel instead of showing it at the origin.
            if (placeable is Game.Placeables.IAutoPositionPlaceable surfacePlaceable)
            {
                if (transform != null)
                {
                    transform.position = surfacePlaceable.PlacingPosition;
                    gameObject.SetActiveWithCheck(!surfacePlaceable.PlacingPosition.Equals(Vector3.zero));
                }
            }

            // Actions fill segments from index 0 in list order. With three actions and five
            // segments, segments 0 to 2 get actions and the next loop turns off 3 and 4. The
            // action count must not exceed Segments.Length.
            int segmentCounter = 0;
            int count = placeable.ConstructionActions.Count;
            for (int i = 0; i < count; i++)
            {
                IExecutableAction action = placeable.ConstructionActions[i];
                Segments[segmentCounter].SetAction(action,
                        ClickCallback,
                        OnMouseEnterSegmentCallback,
                        OnMouseExitSegmentCallback);
                Segments[segmentCounter].gameObject.SetActiveWithCheck(true);
                segmentCounter++;
            }

            for (int i = segmentCounter; i < Segments.Length; i++)
            {
                Segments[i].gameObject.SetActiveWithCheck(false);
            }
        }

        private void ClickCallback(IExecutableAction constructionAction, ConstructionActionView view)
        {
            // Unity's overloaded equality reports a destroyed component as null, so a click that
            // arrives after the wheel was destroyed does nothing.
            if (this == null)
            {
                return;
            }

            Game.Building.ConstructionAction.ExecutionResult result = constructionAction.Execute();

            // A failed execution shakes the segment's view with the returned message; a successful
            // one gives no feedback here.
            if (!result.Executable && view != null)
            {
                view.ErrorAnimation(result.Message);
            }
        }

        private void OnMouseEnterSegmentCallback(IExecutableAction action)
        {
            if (action.ActionDescription != null)
            {
                action.FillActionDescription(s => DescriptionText.text = s);
                Description.gameObject.SetActive(true);
            }

            // No balance text is produced in editor mode, when the wallet economy is off, or for
            // an action bound to the primary input. Otherwise the action's eventual balance change
            // is formatted with colouring.
            var balanceChangeText = Game.Context.Ctx.Deps.CurrentMode == Game.Context.GameMode.Editor || !Game.Context.Ctx.Deps.GameControllers.Wallet.EconomyEnabled || action.InputAction == Game.Context.Ctx.Deps.InputActions.GameControls.PrimaryAction ? null : Utils.FormattingUtils.FormatBalanceChangeColored(action.EventualResult.BalanceChange);
            if (balanceChangeText != null)
            {
                BalanceChangeText.text = balanceChangeText;
                BalanceChange.gameObject.SetActive(true);
            }
        }

        private void OnMouseExitSegmentCallback()
        {
            // Hides both panels, whichever of them the enter callback showed.
            Description.gameObject.SetActive(false);
            BalanceChange.gameObject.SetActive(false);
        }

        public void Show()
        {
            // Returns early when already active, so repeated calls do not replay the punch or the
            // sound.
            if (gameObject.activeSelf) return;
            gameObject.SetActive(true);
            // Completing any running tween first returns the scale to rest, so the punch (0.1 per
            // axis, 0.15 s, vibrato 10, elasticity 1) does not stack on an unfinished one.
            transform.DOComplete();
            transform.DOPunchScale(new Vector3(.1f, .1f, .1f), 0.15f, 10, 1).Play();
            RuntimeManager.PlayOneShot(openSound, transform.position);
        }

        public void Hide()
        {
            if (!gameObject.activeSelf) return;
            gameObject.SetActive(false);
            RuntimeManager.PlayOneShot(closeSound, transform.position);
        }
    }
}
