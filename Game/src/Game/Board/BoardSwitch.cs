/*
 * Draws and drives a railroad switch on the game board. It shows a clickable circle, a short
 * two-segment track line through the switch point, and a cover sprite when the switch is a
 * crossing. On placement it takes the piece of each connected track next to the switch and joins
 * the two at their shared point into one polyline for BoardTrackLine. Refresh sets sprite
 * visibility and colour from build mode, focus-view state and the switch's flags; focus-view
 * changes arrive through an event subscribed in Awake and removed in OnDestroy. Primary and
 * secondary actions step the connection forward or backward, then raise NodeClicked with the
 * allocation state from before the click.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using Game.Context;
using Game.FocusViews;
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
    public class BoardSwitch : BoardPoint
    {
        // Maintenance overlay: a sprite over the element coloured by its condition.
        [SerializeField] private SpriteRenderer conditionBacking;

        /// <summary>
        /// Does nothing when no overlay sprite is assigned; SetConditionBackingColor guards the
        /// same way.
        /// </summary>
        public void SetConditionBackingActive(bool active)
        {
            if (conditionBacking == null) return;
            conditionBacking.gameObject.SetActive(active);
        }

        public void SetConditionBackingColor(Color color)
        {
            if (conditionBacking == null) return;
            conditionBacking.color = color;
        }

        public BoardTrackLine      BoardTrackLine;
        public SpriteRenderer      Circle;
        public SpriteRenderer      CrossingCover;
        public SpriteRenderer      SwitchCircle;

        /// <summary>
        /// Punch-scale tween started on pointer enter; its OnKill callback sets the field back to
        /// null, so a non-null value means it is still alive.
        /// </summary>
        private Tweener     hoverTween;
        private Color       circleColor;
        /// <summary>
        /// Hover colour tween to black; auto-kill is off so OnPointerExit can rewind it to the
        /// starting colour before killing it.
        /// </summary>
        private TweenerCore<Color, Color, ColorOptions> colorTween;
        /// <summary>
        /// Last value received from the focus-view event; while true, RefreshCollidersSize hides
        /// the circle and Refresh hides the track line of a non-crossing switch.
        /// </summary>
        private bool        focusViewActive;

        ContextAction setSwitchContextAction;

        /// <summary>
        /// Two-point segments on each connected track, relative to this switch's position; set by
        /// UpdateConnections and checked by Refresh before it changes any visuals.
        /// </summary>
        private List<Vector3> pointsConnected0 = new();
        private List<Vector3> pointsConnected1 = new();

        public override Vector3 PlacingOffset => new(0f, 0f, -2.3f);

        /// <summary>
        /// Casts the underlying node, so the node must be a Switch.
        /// </summary>
        public Switch Switch => (Switch)Node;

        protected override bool CanBeSelectedForDetail => true;

        #region lifecycle
        /// <summary>
        /// SwitchCircle starts hidden, and Refresh decides later when to show it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            setSwitchContextAction = new ContextAction(InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction), new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "context_action_set_switch"), false);

            SwitchCircle.gameObject.SetActiveWithCheck(false);

            circleColor = Circle.color;
            Ctx.Deps.EventManager.FocusViewStateChanged += FocusViewStateChanged;
        }

        /// <summary>
        /// Rebuilds the connection polyline every time the switch is placed.
        /// </summary>
        public override void OnPlaced()
        {
            base.OnPlaced();
            UpdateConnections();
        }

        /// <summary>
        /// Unsubscribes and kills both tweens so that no callback runs against a destroyed object.
        /// </summary>
        void OnDestroy()
        {
            Ctx.Deps.EventManager.FocusViewStateChanged -= FocusViewStateChanged;
            colorTween?.Kill();
            hoverTween?.Kill();
        }
        #endregion
        private void FocusViewStateChanged(bool focusviewactive)
        {
            focusViewActive = focusviewactive;
            Refresh();
        }
        protected override void RefreshCollidersSize()
        {
            // Unity's overloaded bool check stops the resize once the object has been destroyed.
            if (!this)
                return;

            base.RefreshCollidersSize();
            // The circle shows only for a non-crossing switch outside precision mode with no focus
            // view open; Switch?.Crossing == false is also false when Switch is null.
            if (IsPrecisionRequired)
                Circle.gameObject.SetActiveWithCheck(false);
            else
                Circle.gameObject.SetActiveWithCheck(Switch?.Crossing == false && !focusViewActive);
        }

        #region user actions
        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new SwitchConfigurationFocusView(), Switch);
            return true;
        }

        /// <summary>
        /// The base class may consume the action first; otherwise a click steps the connection
        /// forward.
        /// </summary>
        public override bool OnPrimaryAction()
        {
            if (base.OnPrimaryAction())
                return true;

            return OnClick();
        }

        /// <summary>
        /// First tries to clear a path allocated through the switch; only when there is none does
        /// it step the connection backward.
        /// </summary>
        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction())
                return true;

            if (Switch.TryClearAllocatedPath())
                return true;

            return OnClick(false);
        }

        /// <summary>
        /// Returns true without changing anything in build or buying mode, and opens configuration
        /// when the secondary modifier is held; otherwise it returns false after the change and
        /// event.
        /// </summary>
        bool OnClick(bool forward = true)
        {
            if (InBuildMode || Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying)
                return true;

            // Captured before the change so that NodeClicked reports the state from before the
            // click.
            var oldState = Switch.AllocationState;

            if (Ctx.Deps.InputController.SecondaryModifKeyPressed())
                return OnConfigureAction();

            var changeConnection = forward ? (Func<bool>)Switch.ChangeConnectionForward : Switch.ChangeConnectionBackward;
            // The || short-circuits, so a crossing is never asked to change and always clicks; on
            // a switch, a refused change plays the locked feedback instead.
            if (Switch.Crossing || changeConnection())
                PlayClickSound();
            else
                Locked();

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, Switch, oldState);

            return false;
        }
        #endregion

        #region public methods
        void SetTrackLinesVisibility(bool visible)
        {
            BoardTrackLine.gameObject.SetActiveWithCheck(visible);
        }

        [Obsolete("Done in RailroadNodePlaceable")]
        public void InitSwitch(Vector2 point)
        {
            Position = GameBoard.ScalePoint(point, 1.3f);
            transform.localPosition = Position;
            OnPlaced();
        }

        /// <summary>
        /// Showing is done through Deselect, which turns the track line back on.
        /// </summary>
        public void Show()
        {
            Deselect();
        }

        public override void Hide()
        {
            SetTrackLinesVisibility(false);
            base.Hide();
        }

        #region colliders size
        /// <summary>
        /// Small mode halves the square collider from 96 to 48 units.
        /// </summary>
        protected override void SmallSizeColliders()
        {
            Collider.size = new Vector2(48f, 48f);
        }
        
        protected override void DefaultSizeColliders()
        {
            Collider.size = new Vector2(96f, 96f);
        }
        #endregion

        public override void Deselect()
        {
            SetTrackLinesVisibility(true);
            base.Deselect();
        }

        public override void Refresh()
        {
            base.Refresh();
            // Skips every visual update while the first connection segment is empty, meaning that
            // track was missing or the switch point was not found on it.
            if (pointsConnected0.Count == 0 || pointsConnected0.Count == 0)
                return;

            // The small switch circle shows in build mode and for incomplete or trivial switches.
            SwitchCircle.gameObject.SetActiveWithCheck(InBuildMode || Switch.Incomplete || Switch.Trivial);

            if (Switch.Crossing && !Switch.Incomplete)
            {
                BoardTrackLine.gameObject.SetActiveWithCheck(false);

                CrossingCover.gameObject.SetActiveWithCheck(true);
                // A crossing whose first connection leaves at 45 modulo 90 degrees (45, 135, …) is
                // diagonal, so the cover turns 45 degrees; an azimuth of 90 gives 0 and no
                // rotation.
                var isCrossingRotated = Switch.Connections.First().AzimuthFrom(Switch) % 90 == 45; 
                CrossingCover.transform.rotation = Quaternion.Euler(new Vector3(0, 0, isCrossingRotated ? 45 : 0 ));
                // While highlighted for selection outside precision mode, the colours are left
                // unchanged so the highlight is not overwritten.
                if (State == VisualState.HighlightedForSelection && !IsPrecisionRequired)
                    return;

                BoardTrackLine.SetColor(CurrentColor);
                CrossingCover.color  = CurrentColor;
                SwitchCircle.color   = CurrentColor;
            }
            else
            {
                CrossingCover.gameObject.SetActiveWithCheck(false);
                // For a normal switch, the line is hidden in precision mode and while a focus view
                // is open.
                BoardTrackLine.gameObject.SetActiveWithCheck(!IsPrecisionRequired && !focusViewActive);

                BoardTrackLine.SetColor(CurrentColor);
                SwitchCircle.color   = CurrentColor;
            }
        }

        /// <summary>
        /// Orients the two segments so that the first ends at the shared switch point and the
        /// second starts there, then joins them without repeating that point. For example, [S,D0]
        /// and [D1,S] become [D0,S] and [S,D1], giving [D0,S,D1]. Single throws unless the segments
        /// share exactly one point.
        /// </summary>
        public void UpdateConnections()
        {
            pointsConnected0 = AddSegment(Switch.Connected[0]);
            pointsConnected1 = AddSegment(Switch.Connected[1]);
            if (pointsConnected0.Count == 0 || pointsConnected1.Count == 0)
                return;

            var commonPoint = pointsConnected0.Intersect(pointsConnected1).Single();
            if (pointsConnected0.Last() != commonPoint)
                pointsConnected0.Reverse();

            if (pointsConnected1.First() != commonPoint)
                pointsConnected1.Reverse();

            var result = new List<Vector3>();
            result.AddRange(pointsConnected0);
            result.AddRange(pointsConnected1.GetRange(1, pointsConnected1.Count - 1));

            BoardTrackLine.SetPositions(result.ToArray());
        }

        /// <summary>
        /// Only the circle sprite gives the bounds, not the track line.
        /// </summary>
        public override Bounds GetBounds()
        {
            return Circle.bounds;
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();
            // Re-enables the collider so the switch stays clickable in build mode.
            Collider.enabled = true;
            Refresh();
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();
            Refresh();
        }
        #endregion
        #region private methods
        /// <summary>
        /// Returns a two-point segment along the connected track. It starts at the switch's grid
        /// point and runs up to 40 units toward the neighbouring bend point, in coordinates
        /// relative to this switch. Point order follows the track: the switch point comes first if
        /// it is the track's first bend point, otherwise last. A null node or a track that lacks
        /// the switch point gives an empty list.
        /// </summary>
        private List<Vector3> AddSegment(Node connectionNode)
        {
            var result = new List<Vector3>();

            if (connectionNode is not null)
            {
                // find switch point location on the connected track
                var connectionPoints = connectionNode switch
                {
                    AutoBlock track => track.BendingGridPoints,
                    Track track     => track.BendingGridPoints,
                };

                var index = connectionPoints.IndexOf(Point.GridPoint);
                if (index == -1)
                {
                    Debug.LogWarning("Cannot find switch point on the connected track");
                    return result;
                }

                // calculate current position and direction from the connection
                var currentPosition   = transform.position;
                var directionPosition = GameBoard.ScalePoint(connectionPoints[index], 0) - currentPosition;
                // The neighbour is the next bend point when the switch sits at the track's start,
                // otherwise the previous one.
                var depart            = GameBoard.ScalePoint(connectionPoints[index == 0 ? index + 1 : index - 1], 0) - currentPosition;
                // MoveTowards stops at depart if it is nearer than 40 units, so the segment never
                // passes the neighbouring bend point.
                var destination       = Vector3.MoveTowards(directionPosition, depart, 40);
                if (index == 0)
                {
                    result.Add(directionPosition);
                    result.Add(destination);
                }
                else
                {
                    result.Add(destination);
                    result.Add(directionPosition);
                }
            }

            return result;
        }
        #endregion

        #region event handlers
        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);

            Ctx.Deps.ContextActionController.RegisterContextAction(setSwitchContextAction);

            // Kept alive without auto-kill so exit can rewind it; OnKill clears the field.
            colorTween = Circle.DOColor(Color.black, 0.1f).SetAutoKill(false).OnKill(() => { colorTween = null; }).Play();

            // A short punch of 0.09 scale over 0.1 s with vibrato 10 and elasticity 1; it
            // auto-kills when done.
            hoverTween = Circle.transform.DOPunchScale(new Vector3(0.09f, 0.09f, 0.09f), 0.1f, 10, 1).SetAutoKill(true).OnKill(() => { hoverTween = null; }).Play();
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            base.OnPointerExit(eventData);

            Ctx.Deps.ContextActionController.UnregisterContextAction(setSwitchContextAction);

            // Completes the circle's tweens without callbacks, then rewinds the colour tween to
            // its starting colour before killing it; the punch jumps to its end.
            Circle.DOComplete(false);
            colorTween?.Rewind();
            colorTween?.Kill();
            hoverTween?.Complete();
        }
        #endregion
    }
}
