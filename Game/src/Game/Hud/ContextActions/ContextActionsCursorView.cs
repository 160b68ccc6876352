/*
 * Displays the context-action cursor: a panel kept at the interaction position, with a placed hint
 * view for each action the cursor placeable holds. Update tracks pointer movement. Actions marked
 * to hide on movement show only after the pointer has rested over a second, and Refresh runs
 * whenever the hidden count changes. Refresh syncs placedContextActions with the placeable, places
 * new hints, orders them once placed, and fades the panel in or out. The show and hide sequences
 * are reused and rebuilt whenever tweens are killed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using DG.Tweening;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using Utils;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Hud.ContextActions
{
    using Time = UnityEngine.Time;

    public class ContextActionsCursorView : BoardPlaceable
    {
        [SerializeField] private GameObject actionsHolder;
        [SerializeField] private CanvasGroup actionsGroup;
        [SerializeField] private RectTransform cursorLockedRect;
        [SerializeField] private ScaleWithZoom scaleWithZoom;

        /// <summary>
        /// Hints already placed under actionsHolder, keyed like the placeable's ContextActions, so
        /// Refresh places only new entries.
        /// </summary>
        private readonly Dictionary<ContextAction, ContextActionsHintPlaceable> placedContextActions = new();
        private ContextActionsCursorPlaceable contextActionsCursorPlaceable;
        private Sequence showSequence;
        private Sequence hideSequence;
        private Vector2 lastInteractionPosition;
        /// <summary>
        /// Time.time of the last pointer move; the gap to the current time decides whether
        /// movement-hidden actions show.
        /// </summary>
        private double lastInteractionPositionChange;
        /// <summary>
        /// Count of movement-hidden actions in the latest Update. Comparing it between frames tells
        /// when to Refresh, and comparing it to the placed count tells when the panel is
        /// effectively empty.
        /// </summary>
        private int hiddenActions;

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            // Clearing first removes hints and holder children left from an earlier placeable.
            Clear();
            
            contextActionsCursorPlaceable = (ContextActionsCursorPlaceable) placeable;
            actionsGroup.alpha = 0;
            SetupAnimations();
            // Removed again in Destroy; rebuilding the sequences after a global tween kill keeps
            // showSequence and hideSequence usable.
            Ctx.Deps.EventManager.TweensKilled += SetupAnimations;
            Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted);
        }

        private void OnLevelStarted(object[] _)
        {
            scaleWithZoom.EnableScaling();
        }

        private void SetupAnimations()
        {
            // Show resets alpha to 0, waits 1 s, then fades in over 0.3 s; hide fades out in 0.1
            // s. Turning AutoKill off lets Restart replay them, SetLink ties them to this object,
            // and OnKill nulls the fields.
            showSequence = DOTween.Sequence().PrependCallback(() => actionsGroup.alpha = 0).AppendInterval(1f).Append(actionsGroup.DOFade(1f, 0.3f)).SetLink(gameObject).SetAutoKill(false).OnKill(() => showSequence = null);
            hideSequence = DOTween.Sequence().Append(actionsGroup.DOFade(0f, 0.1f)).SetLink(gameObject).SetAutoKill(false).OnKill(() => hideSequence = null);
        }

        private void Clear()
        {
            foreach (ContextActionsHintPlaceable actionsHintPlaceable in placedContextActions.Values)
            {
                actionsHintPlaceable.Destroy();
            }
            placedContextActions.Clear();
            
            actionsHolder.transform.DestroyChildren();
        }

        private void Update()
        {
            cursorLockedRect.anchoredPosition = contextActionsCursorPlaceable.CurrentPosition;
            
            Vector2 currentPosition = Ctx.Deps.InputActions.UIEvents.CurrentInteractionPosition.ReadValue<Vector2>();
            // Moves of 0.01 units or less count as still, so tiny jitter does not reset the timer.
            if (Vector2.Distance(currentPosition, lastInteractionPosition) > 0.01f)
            {
                lastInteractionPositionChange = Time.time;
            }
            lastInteractionPosition = currentPosition;

            // For example, with the last move at 3.0 s, the actions stay hidden at 3.5 s and show
            // once the time passes 4.0 s.
            bool shouldBeActive = Time.time - lastInteractionPositionChange > 1f;
            int lastHiddenActions = hiddenActions;
            hiddenActions = 0;
            
            foreach (KeyValuePair<ContextAction, ContextActionsHintPlaceable> pair in placedContextActions)
            {
                if (!pair.Key.HideOnCursorMovement)
                    continue;

                // Hints whose object is not instantiated yet are skipped and not counted as
                // hidden.
                if (pair.Value.GameObject == null)
                    continue;

                pair.Value.GameObject.SetActiveWithCheck(shouldBeActive);
                if (!shouldBeActive)
                {
                    hiddenActions++;
                }
            }

            // Refreshes only when the hidden count changes rather than every frame, since Refresh
            // can restart the fades.
            if (hiddenActions != lastHiddenActions)
            {
                Refresh();
            }
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.TweensKilled -= SetupAnimations;
            Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, OnLevelStarted);
            
            base.Destroy();
        }

        public override void Refresh()
        {
            base.Refresh();

            // Forgets entries the placeable no longer holds; UnregisterContextAction on the
            // placeable already destroyed those hints.
            placedContextActions.Where(action => !contextActionsCursorPlaceable.ContextActions.Keys.Contains(action.Key)).Select(contextAction => contextAction.Key).ToList().ForEach(remove => placedContextActions.Remove(remove));
            
            List<Task<GameObject>> placeTasks = new List<Task<GameObject>>();
            
            contextActionsCursorPlaceable.ContextActions.ForEach(contextAction =>
            {
                if (placedContextActions.Keys.Contains(contextAction.Key))
                    return;
                
                // Placement is asynchronous, so the entry is recorded now and a Refresh before
                // completion won't place it twice.
                placeTasks.Add(Ctx.Deps.PlaceableController.PlaceTask(contextAction.Value, Vector3.zero, actionsHolder));
                placedContextActions.Add(contextAction.Key, contextAction.Value);
            });

            // Ordering waits until every newly placed hint exists.
            Task.WhenAll(placeTasks).ContinueWith(_ => Task.Run(UpdateActionOrder));
            
            // Hide when nothing is placed or every placed action is hidden by movement, provided
            // the panel is visible or showing and hide is not already playing. Completing the show
            // fade first stops the two from fighting over alpha, and returning skips the show
            // branch below.
            if (placedContextActions.Keys.Count == 0 ||
                placedContextActions.Keys.Count == hiddenActions)
            {
                if (actionsGroup.alpha > 0 || showSequence.IsPlaying())
                {
                    //hide
                    if (!hideSequence.IsPlaying())
                    {
                        showSequence.Complete(true);
                        hideSequence.Restart(true);
                        return;
                    }
                }
            }

            // Show when any action is placed and the panel is not fully opaque or is fading out,
            // unless the show fade is already running.
            if (placedContextActions.Keys.Count > 0)
            {
                if (actionsGroup.alpha < 1 || hideSequence.IsPlaying())
                {
                    if (!showSequence.IsPlaying())
                    {
                        hideSequence.Complete(true);
                        showSequence.Restart(true);
                    }
                }
            }
        }

        /// <summary>
        /// After the frame ends, primary-action hints move to the top and secondary ones follow
        /// them. For example, with one primary hint, a secondary hint goes to sibling index 1.
        /// </summary>
        private async Task UpdateActionOrder()
        {
            //set display order
            await new WaitForEndOfFrame();
            var primaryActions = placedContextActions.Where(action => action.Key.IsPrimaryAction && action.Value.GameObject != null);
            primaryActions.ForEach(item => item.Value.GameObject.transform.SetAsFirstSibling());

            placedContextActions.Where(action => action.Key.IsSecondaryAction && action.Value.GameObject != null).ForEach(item => item.Value.GameObject.transform.SetSiblingIndex(primaryActions.Count()));
        }
}
}
