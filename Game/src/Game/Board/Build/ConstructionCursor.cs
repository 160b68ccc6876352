/*
 * Mirrors a ConstructionCursorPlaceable model onto the on-board cursor once per frame: cursor
 * sprite and visibility, a highlight on the focused object, a ghost preview, a selection
 * highlight, the tweened position, the top and bottom texts, and either the action wheel or the
 * hint panel. Nothing happens until SetPlaceable has supplied the model. The fields wasFocused,
 * ghost, highlighted, movingTo and displayedColor hold the last values applied, so each change is
 * acted on only when the model's value differs from them. ShakeText is called from outside to
 * flash and shake the top text.
 */
using DG.Tweening;
using Game.Building;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.ContextActions;
using Game.Placeables;
using Game.Placeables.Items;
using UIElements.ActionWheel;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Board.Build
{
    public class ConstructionCursor : BoardPlaceable
    {
        [SerializeField]
        private SpriteRenderer cursor;
        
        [SerializeField]
        private TMPro.TextMeshPro topText;
        
        [SerializeField]
        private TMPro.TextMeshPro bottomText;
        
        [SerializeField]
        private ConstructionActionsView constructionActions;
        
        [SerializeField]
        private ActionWheel actionWheel;
        
        [SerializeField]
        private Sprite bulldozeCursorSprite;
        [SerializeField]
        private Sprite normalCursorSprite;

        /// <summary>
        /// The same object as Placeable, cast to its concrete type; it stays null until
        /// SetPlaceable runs, and Update returns early until then.
        /// </summary>
        private ConstructionCursorPlaceable constructionCursorPlaceable;
        private ConstructionActionWheelPlaceable actionWheelPlaceable;

        /// <summary>
        /// Last target position sent to the tween; it is null before the first Update, which places
        /// the cursor there without animation.
        /// </summary>
        private Vector3? movingTo;
        private Color displayedColor;

        /// <summary>
        /// The running shake sequence, or null once it has completed.
        /// </summary>
        private DG.Tweening.Sequence shakeTween;

        private IFocusable wasFocused = null;
        /// <summary>
        /// Handle returned by HighlightController for wasFocused; it is cleared when the focus
        /// changes and again in OnDestroy.
        /// </summary>
        private Highlighter highlighter = null;

        IBoardObject ghost;
        IBoardObject highlighted;
        IBoardObject gridPoint;

        private void Awake()
        {
            // The wheel starts inactive, so Update's activeSelf check calls Show the first time
            // ActionWheelActive becomes true.
            actionWheelPlaceable = new ConstructionActionWheelPlaceable(actionWheel);
            actionWheel.gameObject.SetActive(false);
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // A direct cast throws InvalidCastException if another placeable type is passed in.
            constructionCursorPlaceable = (ConstructionCursorPlaceable) placeable;
        }

        private void Update()
        {
            if (constructionCursorPlaceable == null)
            {
                return;
            }

            var toFocus = constructionCursorPlaceable.ToFocus;

            cursor.sprite = (constructionCursorPlaceable.BulldozeActive) ? bulldozeCursorSprite : normalCursorSprite;
            cursor.gameObject.SetActiveWithCheck(constructionCursorPlaceable.BuildingActive || constructionCursorPlaceable.BulldozeActive);

            if (!Equals(wasFocused, toFocus))
            {
                if (highlighter != null) highlighter.Clear();

                if (toFocus != null)
                {
                    highlighter = Ctx.Deps.HighlightController.Highlight(toFocus);
                }

                wasFocused = toFocus;
            }

            var newColor = constructionCursorPlaceable.IsActionPossible ? Ctx.Deps.Colors.DefaultColor : Ctx.Deps.Colors.UiRed;

            topText.color = newColor;
            bottomText.color = newColor;

            // The old ghost is hidden at the current grid point before the switch, unless it has
            // already been cleared.
            if (ghost != constructionCursorPlaceable.Ghost)
            {
                if (ghost?.IsCleared == false) ghost.HideGhost(constructionCursorPlaceable.GridPoint, false);
                ghost = constructionCursorPlaceable.Ghost;
                RefreshGhost();
            }

            if (highlighted != constructionCursorPlaceable.ToHighlight)
            {
                ClearHighlight();
                highlighted = constructionCursorPlaceable.ToHighlight;
                if (highlighted != null)
                    ((Highlightable)highlighted).HighlightForSelection();
            }

            var newPosition = constructionCursorPlaceable.PlacingPosition;

            // On the first frame the cursor is placed without a tween, and the ghost is drawn at
            // once.
            if (movingTo == null)
            {
                movingTo = newPosition;
                transform.position = Placeable.CurrentPosition = movingTo.Value;

                RefreshGhost();
            }
            else if (movingTo.Value != newPosition)
            {
                displayedColor = newColor;

                // Finishes any move still running, so the new tween starts from the previous
                // target and not from a midpoint.
                transform.DOComplete();

                var distance = newPosition - transform.position;

                // A move of one 96-unit cell takes 0.15 s; a jump of, say, 288 units exceeds 192
                // and lands in the same frame.
                var duration = distance.magnitude > 192f ? 0 : 0.15f;

                transform.DOMove(newPosition, duration)
                    .SetLink(gameObject)
                    .Play();

                // CurrentPosition takes the target right away, not when the tween ends.
                movingTo = Placeable.CurrentPosition = newPosition;

                RefreshGhost();
            }

            // The ghost is redrawn on a colour change, because ShowAsGhost is given
            // IsActionPossible, which is also what picks the colour.
            if (newColor != displayedColor)
            {
                topText.color = newColor;
                bottomText.color = newColor;

                displayedColor = newColor;

                RefreshGhost();
            }

            // Raw text wins over a localized message; with neither set, the text object is
            // deactivated.
            if (constructionCursorPlaceable.TopText != null) {
                ShowTopText(constructionCursorPlaceable.TopText);
            } else if (constructionCursorPlaceable.TopMessage != null) {
                constructionCursorPlaceable.TopMessage.FillLocalizedStringOnce(ShowTopText);
            } else { 
                HideTopText();
            }

            if (constructionCursorPlaceable.BottomText != null) {
                ShowBottomText(constructionCursorPlaceable.BottomText);
            } else if (constructionCursorPlaceable.BottomMessage != null) {
                constructionCursorPlaceable.BottomMessage.FillLocalizedStringOnce(ShowBottomText);
            } else { 
                HideBottomText();
            }

            constructionActions.ConstructionActions = constructionCursorPlaceable.ConstructionActions;

            // The wheel is shown only when it changes from inactive to active. The hint panel is
            // hidden while the wheel is open, and otherwise follows the player's hint setting
            // every frame.
            if (!actionWheel.gameObject.activeSelf && constructionCursorPlaceable.ActionWheelActive)
            {
                actionWheel.Show();
                constructionActions.gameObject.SetActiveWithCheck(false);
                actionWheelPlaceable.ConstructionActions = constructionCursorPlaceable.ConstructionActions;

            }
            else if (!constructionCursorPlaceable.ActionWheelActive)
            {
                actionWheel.Hide();

                constructionActions.gameObject.SetActiveWithCheck(PlayerSettings.GetCursorHintsEnabled());
            }
        }

        public void ClearHighlight()
        {
            // Deselect is skipped for objects that report IsCleared.
            if (highlighted?.IsCleared == false)
            {
                ((Highlightable)highlighted).Deselect();
            }
            highlighted = null;
        }

        void RefreshGhost()
        {
            // A ghost needs GridPoint to have a value, since .Value is read here.
            ghost?.ShowAsGhost(constructionCursorPlaceable.GridPoint.Value, constructionCursorPlaceable.IsActionPossible);
        }

        private void OnDestroy()
        {
            // Kills the shake and releases the focus highlight, so neither outlives the cursor.
            shakeTween?.Kill();

            Game.Context.Ctx.Deps.HighlightController.ClearHighlight(highlighter);
        }

        private void ShowTopText(string text)
        {
            topText.gameObject.SetActiveWithCheck(true);
            topText.text = text;
        }

        private void ShowBottomText(string text)
        {
            bottomText.gameObject.SetActiveWithCheck(true);
            bottomText.text = text;
        }

        private void HideTopText()
        {
            topText.gameObject.SetActiveWithCheck(false);
        }

        private void HideBottomText()
        {
            bottomText.gameObject.SetActiveWithCheck(false);
        }

        public void ShakeText()
        {
            if (topText == null)
            {
                return;
            }

            // Completing the previous sequence snaps it to its end state before a new one starts,
            // so repeated calls do not stack.
            shakeTween?.Complete();

            // Every tween is joined, so all start together. The text turns red at half alpha,
            // fades back to full over 0.5 s, shifts toward UiLight over 1.5 s, and shakes for 0.4
            // s.
            shakeTween = DOTween.Sequence()
                .Join(topText.DOColor(Game.Context.Ctx.Deps.Colors.UiRed, 0))
                .Join(topText.DOFade(0.5f, 0))
                .Join(topText.DOFade(1, 0.5f))
                .Join(topText.DOColor(Game.Context.Ctx.Deps.Colors.UiLight, 1.5f))
                .Join(topText.transform.DOShakePosition(.4f, new Vector3(10, 4, 0), 40,90))
            .OnComplete(() => shakeTween = null)
            .SetAutoKill().Play();
        }

    }
}
