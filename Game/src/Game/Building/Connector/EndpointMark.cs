/*
 * Draws the on-board marker for a construction endpoint by polling its EndpointMarkPlaceable every
 * frame. It shows or hides the mark, colours it by whether building is possible, moves it to the
 * endpoint's position and fills in the error text. Short moves glide, while long moves fade out,
 * snap to the new spot and fade back in. It also listens for construction actions and shakes the
 * mark when a build fails at an endpoint that cannot build. The event subscription made in Awake
 * is removed in OnDestroy.
 */
using DG.Tweening;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Building.Connector
{
    public class EndpointMark : BoardPlaceable
    {
        [SerializeField] private TextMeshPro buildingMessage;
        [SerializeField] private SpriteRenderer primaryMark;
        /// <summary>
        /// Scaled by 96 world units to give the distance below which moves glide rather than fade
        /// and snap.
        /// </summary>
        [SerializeField] private float flyingThreshold;
        
        public EndpointMarkPlaceable EndpointMarkPlaceable { get; private set; }

        /// <summary>
        /// Remembers which message has already been written, so the text is only refilled when the
        /// message changes.
        /// </summary>
        private CachedLocalizedString displayedErrorMessage;
        /// <summary>
        /// Null until the first update, which places the mark directly at its position without
        /// animating.
        /// </summary>
        private Vector3? movingTo;
        private Color displayedColor;
        private Sequence errorAnimation;

        private void Awake()
        {
            buildingMessage.gameObject.SetActiveWithCheck(false);

            Ctx.Deps.EventManager.ConstructionActionInitiated += OnConstructionActionInitiated;
        }
        private void OnDestroy()
        {
            Ctx.Deps.EventManager.ConstructionActionInitiated -= OnConstructionActionInitiated;
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            EndpointMarkPlaceable = (EndpointMarkPlaceable)placeable;
        }

        private void Update()
        {
            // Update does nothing until SetPlaceable has supplied the placeable.
            if (EndpointMarkPlaceable == null)
                return;
            
            // Once the endpoint is cleared, the placeable is destroyed and nothing else is
            // updated.
            if (EndpointMarkPlaceable.HasToBeDestroyed)
            {
                Placeable.Destroy();
                return;
            }

            // A hidden endpoint only turns the primary mark off, leaving position, colour and
            // message as they were.
            if (EndpointMarkPlaceable.IsHidden)
            {
                primaryMark.gameObject.SetActiveWithCheck(false);
                return;
            }

            primaryMark.gameObject.SetActiveWithCheck(EndpointMarkPlaceable.PrimaryMarkDisplayed);

            var color = EndpointMarkPlaceable.CanBuild ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.OccupiedColor;

            if (movingTo == null)
            {
                movingTo = EndpointMarkPlaceable.PlacingPosition;
                transform.position = movingTo.Value;
            }
            else if (movingTo.Value != EndpointMarkPlaceable.PlacingPosition)
            {
                // Example: with flyingThreshold at 2, moves shorter than 192 units glide over 0.1
                // seconds.
                if ((EndpointMarkPlaceable.PlacingPosition - movingTo.Value).magnitude < 96f * flyingThreshold)
                {
                    transform.DOMove(EndpointMarkPlaceable.PlacingPosition, 0.1f)
                      .SetLink(gameObject)
                      .SetEase(Ease.InOutSine)
                      .Play();
                }
                else
                {
                    var transparent = new Color(0f, 0f, 0f, 0f);

                    // displayedColor is set before the fade so the colour check further down does
                    // not overwrite the fading colour this frame.
                    displayedColor = color;
                    // The callback reads movingTo when it fires, after movingTo has been set to
                    // the new position below, so the mark snaps to the destination.
                    DOTween.Sequence()
                          .Join(primaryMark.DOColor(transparent, 0.15f))
                          .AppendCallback(() => transform.position = movingTo.Value)
                          .Append(primaryMark.DOColor(color, 0.15f))
                          .SetEase(Ease.InOutSine)
                          .SetLink(gameObject)
                          .Play();
                }

                movingTo = EndpointMarkPlaceable.PlacingPosition;
            }
            
            // The message is only written while building is impossible; it is set through a
            // callback once the localized string is available.
            if (!EndpointMarkPlaceable.CanBuild && displayedErrorMessage != EndpointMarkPlaceable.ErrorMessage)
            {
                EndpointMarkPlaceable.ErrorMessage.FillLocalizedStringOnce(s => buildingMessage.text = s);
                displayedErrorMessage = EndpointMarkPlaceable.ErrorMessage;
            }

            // The colour is assigned only when it differs from the one shown, which avoids
            // overwriting tweened colours every frame.
            if (color != displayedColor)
            {
                primaryMark.color = color;
                displayedColor = color;
            }
        }
        
        private void OnConstructionActionInitiated(Vector2 gridPoint, IConstructionWorker constructionWorker, 
            ConstructionAction constructionAction, ConstructionAction.ExecutionResult executionResult)
        {
            // Only failed build actions shake the mark, and only if the endpoint itself reports
            // that it cannot build.
            if (constructionAction.ActionType != ConstructionAction.Type.Build)
                return;

            if (executionResult.Executable)
                return;

            if (EndpointMarkPlaceable.CanBuild)
                return;
            
            // A shake that is still running is completed first, so two shakes never overlap.
            if (errorAnimation?.IsPlaying() ?? false)
                errorAnimation.Complete();

            // Shake and punch run together over 0.3 seconds, and the reference is cleared when the
            // sequence is killed.
            errorAnimation = DOTween.Sequence()
                                              .Join(primaryMark.transform.DOShakePosition(0.3f, 8f, 20))
                                              .Join(primaryMark.transform.DOPunchScale(
                                                  primaryMark.transform.localScale * 1.3f, 0.3f, 20, 0f))
                                              .SetAutoKill()
                                              .OnKill(() => errorAnimation = null)
                                              .SetLink(gameObject)
                                              .Play();
        }
    }
}
