/*
 * Shows one track on the game board. It turns the track's bending grid points into board-space
 * points for a BoardTrackLine renderer and for per-segment mouse colliders built by TrackCollider,
 * and it places a title panel above the track's position. Refresh maps the visual state to line
 * visibility, collider depth, line and speed colours, and a punch-and-blink when a highlight
 * colour is first applied. A primary click is handled by buying, configuration, selection and
 * route allocation, in that order. Clearing and rebuilding points also remove this track from
 * other tracks' conflict lists, which link both ways.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.FocusViews;
using Game.Hud;
using Game.Hud.ContextActions;
using Game.Railroad;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Utils;

#nullable enable

namespace Game.Board
{
    [SelectionBase]
    public class BoardTrack : BoardConnection, ILineDecorated
    {
        public static readonly Vector2 FocusExtends = new(70, 80);

        public BoardTrackLine       BoardTrackLine;
        public TrackCollider        TrackCollider;
        public EventReference       AutoSignalGreenSound;
        public EventReference       AutoSignalGreenPerpetualSound;
        public TitlePanel           TagTitlePanel;

        /// <summary>
        /// Board-space copy of the bending points; null until RefreshTrackPoints runs, and
        /// CreateColliders and Overlay read it.
        /// </summary>
        public List<Vector3>? TrackPoints;
        /// <summary>
        /// Set back to null by its OnKill callback, so a non-null value means the punch is still
        /// playing.
        /// </summary>
        Tweener? highlightTween;
        BoardObjectAnimator boardObjectAnimator { get; set; }

        ContextAction allocatePathContextActtion;

        public Track Track => (Track)Node;

        /// <summary>
        /// Exposes the board-space points for line decoration.
        /// </summary>
        public List<Vector3> PointsToDecorate => TrackPoints;
        public override Tag  Tag              => TagTitlePanel;

        protected override bool CanBeSelectedForDetail => true;
        public override    bool HasConfiguration       => true;

        #region lifecycle
        protected override void Awake()
        {
            base.Awake();

            // The animator stays disabled until ShowAsGhost first needs it.
            boardObjectAnimator            = GetComponent<BoardObjectAnimator>();
            boardObjectAnimator.enabled    = false;

            Ctx.Deps.EventManager.SettingsChanged += OnSettingsChanged;

            allocatePathContextActtion = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction), new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "context_action_allocate_route"), false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            highlightTween?.Kill();

            Ctx.Deps.EventManager.SettingsChanged -= OnSettingsChanged;
        }

        /// <summary>
        /// The speed colour depends on settings, so it is reapplied after every settings change.
        /// </summary>
        private void OnSettingsChanged()
        {
            BoardTrackLine.SetSpeedColor(GetBySpeedColor());
        }

        #endregion

        #region public methods
        public void InitTrack()
        {
            // Anchors the transform at the first bending point, then OnPlaced rebuilds the points.
            transform.position = GameBoard.ScalePoint(Track.BendingGridPoints.First(), 0);
            OnPlaced();
        }

        public void PlayBuildDustEffect()
        {
            BoardTrackLine.PlayBuildDustEffect(this);
        }

        /// <summary>
        /// Scales the grid points to board space and sends them to the line. It drops the colliders
        /// so the next Refresh rebuilds them for the new shape, then sets Position. Conflict links
        /// are removed both ways: each conflicting track first forgets this one, then this track's
        /// own list is emptied.
        /// </summary>
        public void RefreshTrackPoints(List<Vector2> trackPoints)
        {
            TrackPoints = trackPoints.Select(gridPoint => GameBoard.ScalePoint(gridPoint)).ToList();
            if (Track != null)
                foreach (var c in Track.ConflictingTracks)
                    c.ConflictingTracks.Remove(Track);
            Track?.ConflictingTracks.Clear();
            BoardTrackLine.SetPositions(TrackPoints.ToArray());

            ClearColliders();
            // No points gives the origin and one point gives that unscaled grid point. More points
            // take the last point of the overlay from 0 to half the track length, so a track of
            // length 10 gives the point 5 units along it.
            Position = trackPoints.Count switch
            {
                0    => Vector3.zero,
                1    => trackPoints.First(),
                > 1  => Overlay(0f, (Track?.Length ?? 0) / 2).Last(),
            };
        }

        public override void OnPlaced()
        {
            base.OnPlaced();

            RefreshTrackPoints(Track.BendingGridPoints);
        }

        protected override void HighlightForBuy()
        {
            base.HighlightForBuy();
            BoardTrackLine.PlayHighlightedForBuyEffect(this);
        }

        public override void PossibleToBuy()
        {
            // A track assigned as a platform also marks the platform's board node, keeping both in
            // step; Deselect does the same.
            if (Track.IsAssignedAsPlatform)
                Track.Platform.BoardNode.PossibleToBuy();

            base.PossibleToBuy();
            BoardTrackLine.PlayPossibleToBuyEffect(this);
        }

        public override void PossibleToRouteTo()
        {
            base.PossibleToRouteTo();
            // The destination effect plays only for active tracks.
            if(Track.Active)
                BoardTrackLine.PlayPossibleRouteDestinationEffect(this);
        }

        public override void Deselect()
        {
            if (Track.IsAssignedAsPlatform)
                Track.Platform.BoardNode.Deselect();

            base.Deselect();
        }

        public override void Refresh()
        {
            base.Refresh();

            // With no title panel, Refresh stops here, so the line, colour and collider updates
            // below are skipped too.
            if (TagTitlePanel == null || TagTitlePanel.gameObject == null)
                return;

            if (TagTitlePanel.gameObject.activeInHierarchy)
            {
                var point = Position;
                // The panel is placed 48 units above Position, and only while it is shown.
                TagTitlePanel.transform.position = new Vector3(point.x, point.y + 48, 0);
            }

            // Buy and route states push colliders to z -5; ghost and hidden states hide the line;
            // other states put inactive tracks at z 0.1 and active ones at 0.
            switch (State)
            {
                case VisualState.PossibleRouteDestination:
                case VisualState.PossibleToBuy:
                case VisualState.HighlightedForRouteDestination:
                case VisualState.HighlightedForBuy:
                    BoardTrackLine.gameObject.SetActiveWithCheck(true);
                    SetColliderElevation(5f);
                    break;

                case VisualState.Ghost:
                case VisualState.Hidden:
                    BoardTrackLine.gameObject.SetActiveWithCheck(false);
                    break;

                default:
                    BoardTrackLine.gameObject.SetActiveWithCheck(true);
                    if (Track?.Active == false)
                        SetColliderElevation(-0.1f);
                    else
                        SetColliderElevation(0);

                    break;
            }

            // The highlight animation runs only when the line colour is about to change, so
            // repeated Refresh calls in the same highlight state do not trigger it again.
            if (BoardTrackLine.LineRenderer.startColor != CurrentColor)
            {
                switch (State)
                {
                    case VisualState.HighlightedForBuy:
                    case VisualState.HighlightedForRouteDestination:
                        HighlightedAnimation();
                        break;
                }
            }

            BoardTrackLine.SetSpeedColor(GetBySpeedColor());
            BoardTrackLine.SetColor(CurrentColor);
            BoardTrackLine.UpdateSortingOrderForRouting(State == VisualState.PossibleRouteDestination);

            CreateColliders();
        }

        void HighlightedAnimation()
        {
            // The previous punch is completed first so that scale offsets don't pile up.
            highlightTween?.Complete();
            highlightTween = BoardTrackLine.transform.DOPunchScale(new Vector3(0.03f, 0.03f, 0.03f), 0.15f, 3, 1).SetAutoKill(true).OnKill(() => { highlightTween = null; }).Play();
            BoardTrackLine.Blink();
        }

        /// <summary>
        /// Colliders are built once. It skips when some already exist, when there are fewer than
        /// two points, or in the ghost or hidden state; ClearColliders empties them so they can be
        /// rebuilt.
        /// </summary>
        void CreateColliders()
        {
            if (TrackCollider.MouseColliders.Count > 0 || TrackPoints.Count <= 1)
                return;

            switch (State)
            {
                case VisualState.Ghost:
                case VisualState.Hidden:
                    return;
            }

            TrackCollider.CreateColliders(this);
            RefreshCollidersSize();
        }

        private void SetColliderElevation(float elevation)
        {
            foreach (var trackPointsMouseCollider in TrackCollider.MouseColliders)
            {
                var position = trackPointsMouseCollider.transform.position;
                // The stored z is the negated elevation, so elevation 5 puts colliders at z -5.
                position.z = -elevation;
                trackPointsMouseCollider.transform.position = position;
            }
        }

        public override void Clear()
        {
            // The IsCleared guard lets repeat calls do nothing.
            if (IsCleared)
                return;

            ClearColliders();

            if (Track != null)
            {
                foreach (var c in Track.ConflictingTracks)
                    c.ConflictingTracks.Remove(Track);

                Track.ConflictingTracks.Clear();
            }

            base.Clear();
        }

        void ClearColliders()
        {
            TrackCollider.ClearColliders();
        }
        
        public override Bounds GetBounds()
        {
            var b = BoardTrackLine.GetBounds();
            return new Bounds(b.center, b.size);
        }

        List<Vector3> Overlay(float offset, float length) => Overlay(TrackPoints, offset, length);

        /// <summary>
        /// Midpoint of the first and last bending points, not along the path: (0,0) and (4,2) give
        /// (2,1) even if the track bends; GetGridPoint returns the same value.
        /// </summary>
        public Vector2 MiddleGridPoint()
        {
            return Vector2.Lerp(Track.BendingGridPoints.First(), Track.BendingGridPoints.Last(), 0.5f);
        }

        #region colliders size
        protected override void RefreshCollidersSize()
        {
            if (!TrackCollider.CollidersCreated)
                return;

            base.RefreshCollidersSize();
        }

        protected override void SmallSizeColliders()
        {
            foreach (var col in TrackCollider.MouseColliders)
                col.size = new Vector2(col.size.x, 25f);
        }

        protected override void DefaultSizeColliders()
        {
            foreach (var col in TrackCollider.MouseColliders)
                col.size = new Vector2(col.size.x, 96);
        }
        #endregion

        public override Vector2 GetGridPoint () => Vector2.Lerp(Track.BendingGridPoints.First(), Track.BendingGridPoints.Last(), 0.5f);

        /// <summary>
        /// Sums twice the span of each segment between consecutive bend points. It uses the y span
        /// when the x span is zero, otherwise the x span, and truncates to int. For example,
        /// (0,0)→(3,0)→(3,2) gives 3·2 + 2·2 = 10. Fewer than two points gives 0.
        /// </summary>
        public int GetGridTracksCount()
        {
            if (Track.BendingGridPoints.Count <= 1)
                return 0;
            
            var first = Track.BendingGridPoints.First();
            var points = Track.BendingGridPoints.Skip(1);
            int count = 0;
            foreach (var point in points)
            {
                var dist = point - first;
                
                var distX = (int)Math.Abs(Math.Abs(dist.x - 0f) < float.Epsilon ? dist.y : dist.x);

                count += distX * 2;
                first = point;
            }

            return count;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();
            // Build mode thins collider height to 25 and shows the speed indicator on active
            // tracks; BuildModeOff restores 96 and hides it.
            SmallSizeColliders();
            if (Track is { Active: true })
                BoardTrackLine.SetSpeedIndicatorActive(true);
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();
            DefaultSizeColliders(); 
            BoardTrackLine.SetSpeedIndicatorActive(false);
        }
        #endregion

        #region event handlers
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            // The allocate-route hint is offered only while the track is highlighted as a route
            // destination; exit always unregisters it.
            if (State == VisualState.HighlightedForRouteDestination)
                Ctx.Deps.ContextActionController.RegisterContextAction(allocatePathContextActtion);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            Ctx.Deps.ContextActionController.UnregisterContextAction(allocatePathContextActtion);
        }

        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new TrackConfigurationFocusView(), Track);
            return true;
        }

        public override bool OnPrimaryAction()
        {
            if (base.OnPrimaryAction())
                return true;

            // In buying mode the click only buys the track and reports the action as unhandled.
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
            {
                Ctx.Deps.GameControllers.BuyController.BuyNode(Track!);
                return false;
            }

            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
                return OnConfigureAction();

            if (Ctx.Deps.SelectionController.CheckAndExecuteSelection(Track!))
                return false;

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, Track);
            // Queried before the node is submitted, so the sound matches the routing state at the
            // time of the click.
            var isPerpetual = Ctx.Deps.RoutingController.HasToCreatePerpetualRoute();
            if (Ctx.Deps.RoutingController.NodeSelectedForRoute(Track!))
            {
                RuntimeManager.PlayOneShot(isPerpetual ? AutoSignalGreenPerpetualSound : AutoSignalGreenSound, transform.position);
                return true;
            }

            return false;
        }

        public override void ShowAsGhost(Vector2 currentGridPosition, bool buildingPossible)
        {
            boardObjectAnimator.enabled = true;

            // A hidden track is first moved to the cursor's grid position so that the ghost
            // appears there.
            if (State == VisualState.Hidden)
                boardObjectAnimator.transform.position = GameBoard.ScalePoint(currentGridPosition);

            boardObjectAnimator.ShowAsGhost(currentGridPosition, buildingPossible);
        }

        public override void HideGhost(Vector2? currentGridPosition, bool hasToFadeInstantly)
        {
            boardObjectAnimator.HideGhost(currentGridPosition, hasToFadeInstantly);
        }

        public override bool ShouldStickTo()
        {
            // Snapping is offered only to buy or route-destination candidates.
            return State == VisualState.PossibleToBuy || State == VisualState.PossibleRouteDestination;
        }
        #endregion

    }
}
