/*
 * Draws an auto block on the board as a chain of AutoBlockTrack pieces laid along its bending
 * line, with two end sprites, a mouse collider and a title tag. OnPlaced must run first, because
 * it builds the tracks list that Refresh, bounds, buy effects and build-mode speed lines all
 * iterate. Refresh walks the model's TrainInBlock list and colours the track piece with the same
 * index, so each train slot maps to one piece. The visual state chosen by the base class decides
 * elevation and colours. Pointer, configure and buy handling is layered on the shared
 * BoardConnection behaviour.
 */
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Context;
using Game.FocusViews;
using Game.Hud;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Board
{
    public class BoardAutoBlock : BoardConnection
    {
        // Maintenance overlay: a line along the auto block coloured by its condition.
        [SerializeField] private LineRenderer conditionIndicator;

        /// <summary>
        /// Does nothing when no indicator is assigned, so the overlay calls also work on prefabs
        /// without one.
        /// </summary>
        public void SetConditionIndicatorActive(bool active)
        {
            if (conditionIndicator == null) return;
            conditionIndicator.gameObject.SetActive(active);
        }

        /// <summary>
        /// Both ends get the same colour, so the whole line shows one condition with no gradient.
        /// </summary>
        public void SetConditionColor(Color color)
        {
            if (conditionIndicator == null) return;
            conditionIndicator.startColor = color;
            conditionIndicator.endColor = color;
        }

        public TitlePanel TagTitlePanel;

        public AutoBlockTrack AutoBlockTrack;

        public Tooltip Tooltip;

        public EventReference AutoSignalGreenSound;

        public SpriteRenderer autoblockFirstEndSprite;
        public SpriteRenderer autoblockSecondEndSprite;

        public AutoBlockCollider AutoBlockCollider;

        /// <summary>
        /// Track pieces indexed in step with AutoBlock.TrainInBlock; null until OnPlaced runs.
        /// </summary>
        List<AutoBlockTrack> tracks;

        /// <summary>
        /// Set only when a hover starts in the Normal state, so pointer exit refreshes only for
        /// those hovers.
        /// </summary>
        bool mouseOver;

        public override bool HasConfiguration => true;

        /// <summary>
        /// The model node cast to AutoBlock; it is null while no node is bound, which Refresh
        /// checks for.
        /// </summary>
        public AutoBlock AutoBlock => (AutoBlock) Node;

        public override Tag Tag => TagTitlePanel;

        [System.Obsolete("Done in RailroadNodePlaceable")]
        public void InitAutoBlock(Vector2 startPoint)
        {
            transform.position = GameBoard.ScalePoint(startPoint, 0);
            OnPlaced();
            PlayBuildDustEffect();
        }

        public override void OnPlaced()
        {
            // Needs at least two grid points: with one, the loop adds nothing and tracks.Last()
            // below throws on the empty list.
            tracks = new List<AutoBlockTrack>();

            var gridPoints = AutoBlock.BendingLine.AllGridPoints;
            var previous = gridPoints.First();
            // The piece for the first grid point is parented to this object but never added to
            // tracks, so loops over the list skip it.
            var go = CreateAutoBlockTrack(previous);
            foreach (var point in gridPoints.Skip(1))
            {
                // Each piece reaches from its own point toward the midpoint and stops 10 units
                // short, leaving a 20-unit gap there. For points (0,0) and (2,0), dif is (1,0):
                // the earlier piece ends at the scaled (1,0) minus (10,0,0), and the later piece
                // starts at minus the scaled (1,0) plus (10,0,0), measured from its own point.
                var dif = (point - previous) / 2;
                go.AddSecondSegment(GameBoard.ScalePoint(dif, 0) - 10 * (Vector3) dif.normalized);
                go = CreateAutoBlockTrack(point);
                go.AddFirstSegment(-GameBoard.ScalePoint(dif, 0) + 10 * (Vector3) dif.normalized);
                tracks.Add(go);
                previous = point;
            }

            // The piece for the last grid point is destroyed and taken out of the list.
            var lastTrack = tracks.Last();
            Destroy(lastTrack);
            tracks.Remove(lastTrack);

            AdjustAutoBlockEndPointsSprites();
            CreateColliders();
            // Runs after the pieces and colliders exist. Position is then overwritten with the
            // point halfway along the line, measured from the first bending grid point.
            base.OnPlaced();
            Position = GameBoard.ScalePoint2D(
                AutoBlock.BendingLine.GetGridPointEnRoute(AutoBlock.BendingGridPoints.First(),
                    AutoBlock.BendingLine.GridLength / 2));
        }

        void AdjustAutoBlockEndPointsSprites()
        {
            // 90 minus the azimuth turns the line direction into a z rotation: an azimuth of 0
            // gives 90 degrees and 90 gives 0. Only x and y are moved, so the sprite keeps its
            // prefab depth.
            autoblockFirstEndSprite.transform.rotation = Quaternion.Euler(0f, 0f,
                90f - AutoBlock.BendingLine.AzimuthAt(AutoBlock.EndPointGridPoints[0], false));
            var temp = autoblockFirstEndSprite.transform.position;
            autoblockFirstEndSprite.transform.position =
                GameBoard.ScalePoint(AutoBlock.EndPointGridPoints[0], temp.z);

            autoblockSecondEndSprite.transform.rotation = Quaternion.Euler(0f, 0f,
                90f - AutoBlock.BendingLine.AzimuthAt(AutoBlock.EndPointGridPoints[1], false));
            temp = autoblockSecondEndSprite.transform.position;
            autoblockSecondEndSprite.transform.position =
                GameBoard.ScalePoint(AutoBlock.EndPointGridPoints[1], temp.z);
        }

        AutoBlockTrack CreateAutoBlockTrack(Vector2 previous)
        {
            // Instantiated without a parent, so localPosition is a world position. SetParent then
            // keeps that world position by default. Every piece sits at z 3.
            var autoBlockTrack = Instantiate(AutoBlockTrack, null, false);
            autoBlockTrack.BoardAutoBlock = this;
            var position = GameBoard.ScalePoint(previous, 0);
            position.z = 3;
            autoBlockTrack.transform.localPosition = position;
            autoBlockTrack.transform.SetParent(transform);
            return autoBlockTrack;
        }

        void CreateColliders()
        {
            // Colliders are built once. This is skipped when some already exist, when the line has
            // at most one bending point, or while the block is a ghost or hidden.
            if (AutoBlockCollider.MouseColliders.Count > 0 || AutoBlock.BendingLine.BendingGridPoints.Count <= 1)
            {
                return;
            }

            var currentState = State;
            if (currentState == VisualState.Ghost || currentState == VisualState.Hidden)
            {
                return;
            }

            AutoBlockCollider.CreateColliders(this);
        }

        public override void Refresh()
        {
            if (AutoBlock == null)
            {
                return;
            }

            // The tag floats 48 units above Position, and only while it is active.
            if (TagTitlePanel != null && TagTitlePanel.gameObject.activeInHierarchy)
            {
                var position = Position;
                TagTitlePanel.transform.position =
                    new Vector3(position.x, position.y + 48f,
                        0);
            }

            // SetElevation sets z to minus the value. Ghost, hidden and buy states go to z -2,
            // inactive blocks to z 0.1, and active ones to z 0.
            var currentState = State;
            if (currentState == VisualState.Ghost
                || currentState == VisualState.Hidden
                || currentState == VisualState.PossibleToBuy
                || currentState == VisualState.HighlightedForBuy)
            {
                SetElevation(2f);
            }
            else if (!AutoBlock.Active)
            {
                SetElevation(-0.1f);
            }
            else
            {
                SetElevation(0);
            }

            // TrainInBlock is indexed in step with tracks, so it must not be longer than the list.
            for (int index = 0; index < AutoBlock.TrainInBlock.Count; index++)
            {
                var color = this.Colors.AllocatedColor;
                var direction = Railroad.Connection.Direction.None;

                var train = AutoBlock.TrainInBlock[index];

                // A train with a recorded direction turns the piece to the occupied colour, unless
                // the current colour is the highlight, possible or speed colour, which then stays.
                // With no train, the current colour is kept, except that the occupied colour falls
                // back to the allocated colour.
                if (train != null && AutoBlock.TrainDirections.ContainsKey(train))
                {
                    direction = AutoBlock.TrainDirections[train];
                    color = CurrentColor == this.Colors.HighlightedColor ||
                            CurrentColor == this.Colors.PossibleColor || CurrentColor == GetBySpeedColor()
                        ? CurrentColor
                        : this.Colors.OccupiedColor;
                }
                else if (CurrentColor != this.Colors.OccupiedColor)
                {
                    color = CurrentColor;
                }

                // The null-conditional only covers a Refresh that runs before OnPlaced has built
                // the list.
                tracks?[index].Refresh(color, direction);

                // The end sprites take the colours of the first and last train slots.
                if (index == 0)
                {
                    autoblockFirstEndSprite.color = color;
                }

                if (index == AutoBlock.TrainInBlock.Count - 1)
                {
                    autoblockSecondEndSprite.color = color;
                }
            }

            // The tooltip is shown only while the block is inactive.
            Tooltip.enabled = !AutoBlock.Active;
        }

        /// <summary>
        /// A piece that is not in the list gives 0, the same result as the first piece.
        /// </summary>
        public int GetTrackIndex(AutoBlockTrack autoBlockTrack)
        {
            for (var i = 0; i < tracks.Count; i++)
            {
                if (tracks[i] == autoBlockTrack)
                {
                    return i;
                }
            }

            return 0;
        }

        public AutoBlockTrack GetBlock(int index) => tracks[index];

        void SetElevation(float elevation)
        {
            var position = transform.position;
            position.z = -elevation;
            transform.position = position;
        }

        protected override void HighlightForBuy()
        {
            base.HighlightForBuy();
            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.Track.PlayHighlightedForBuyEffect(this);
            }
        }

        public override void PossibleToBuy()
        {
            base.PossibleToBuy();
            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.Track.PlayPossibleToBuyEffect(this);
            }
        }

        public override void PossibleToRouteTo()
        {
            base.PossibleToRouteTo();
            if (!AutoBlock.Active)
            {
                return;
            }

            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.Track.PlayPossibleRouteDestinationEffect(this);
            }
        }

        void PlayBuildDustEffect()
        {
            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.Track.PlayBuildDustEffect(this);
            }
        }

        /// <summary>
        /// Starts from an empty bound and adopts a track's bound while the running bound still has
        /// zero extents, then grows to enclose the rest. With no tracks it returns a zero-size
        /// bound at the origin.
        /// </summary>
        public override Bounds GetBounds()
        {
            var bounds = new Bounds();

            for (int i = 0; i < tracks.Count; i++)
            {
                var bound = tracks[i].Track.GetBounds();
                if (bounds.extents == Vector3.zero)
                {
                    bounds = new Bounds(bound.center, bound.size);
                }
                else
                {
                    bounds.Encapsulate(bound);
                }
            }

            return bounds;
        }

        public override void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
        {
            // Only hovers that start in the Normal state set mouseOver and refresh.
            if (State == VisualState.Normal)
            {
                mouseOver = true;
                Refresh();
            }

            base.OnPointerEnter(eventData);
        }

        public override void OnPointerExit(UnityEngine.EventSystems.PointerEventData eventData)
        {
            if (mouseOver)
            {
                mouseOver = false;
                Refresh();
            }

            base.OnPointerExit(eventData);
        }

        /// <summary>
        /// The tag click acts as a primary action on the first listed piece, so it needs a
        /// non-empty list.
        /// </summary>
        public void TagTitlePanelClicked() => GetBlock(0).OnPrimaryAction();

        /// <summary>
        /// Midpoint of the two end points: (0,0) and (4,2) give (2,1).
        /// </summary>
        public override Vector2 GetGridPoint() =>
            Vector2.Lerp(AutoBlock.EndPointGridPoints[0], AutoBlock.EndPointGridPoints[1], 0.5f);

        public void ActivateTrackSpeedLine()
        {
            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.SetSpeedIndicatorActive(true);
            }
        }

        public override void BuildModeOn()
        {
            base.BuildModeOn();
            // Speed lines appear only for active blocks, while BuildModeOff switches them off on
            // every piece.
            if (AutoBlock?.Active ?? false)
            {
                ActivateTrackSpeedLine();
            }
        }

        public override void BuildModeOff()
        {
            base.BuildModeOff();
            foreach (var autoBlockTrack in tracks)
            {
                autoBlockTrack.SetSpeedIndicatorActive(false);
            }
        }

        public override bool OnConfigureAction()
        {
            // Returning true reports the configure action as handled.
            Ctx.Deps.FocusViewController.ShowView<AutoBlock>(new AutoBlockConfigurationFocusView(), AutoBlock);
            return true;
        }
    }
}
