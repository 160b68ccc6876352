/*
 * Draws and drives a railway signal on the board. It picks a sprite from the signal's type, acting
 * state and level of detail, and turns the object, with an animation when it can, to face the
 * track it acts from. It places a queue-length label in one of eight spots around the signal and
 * colours a glow by allocation state. Refresh rebuilds the visuals and runs after direction
 * changes, LOD changes and queue changes. Hovering places temporary route previews that are
 * destroyed on exit or click. A primary click allocates a route and a secondary click deallocates.
 */
using System;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Hud;
using Game.Hud.ContextActions;
using Game.Placeables;
using Game.Railroad;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Rendering.Universal;
using Utils;
using static Utils.MathUtils;

namespace Game.Board {
    [RequireComponent(typeof(BoxCollider2D))]
    public class BoardSemaphore : BoardPoint {
        // Maintenance overlay: a sprite over the element coloured by its condition.
        [SerializeField] private SpriteRenderer conditionTint;

        /// <summary>
        /// Does nothing when no tint sprite is assigned; otherwise it shows or hides the tint's
        /// whole GameObject.
        /// </summary>
        public void SetConditionTintActive(bool active)
        {
            if (conditionTint == null) return;
            conditionTint.gameObject.SetActive(active);
        }

        /// <summary>
        /// Has the same null guard and changes only the colour, leaving visibility to
        /// SetConditionTintActive.
        /// </summary>
        public void SetConditionTintColor(Color color)
        {
            if (conditionTint == null) return;
            conditionTint.color = color;
        }


        public SpriteRenderer Glow;
        public Light2D PointLight;

        /// <summary>
        /// Each sprite array is indexed by LOD level, and Lod2Sprite reads index 2, so every array
        /// needs at least three entries.
        /// </summary>
        public Sprite[] AutoSemaphoreSprite;
        public Sprite[] ShuntingSemaphoreSprite;
        public Sprite[] NotActingSemaphoreSprite;
        public Sprite[] ManualSemaphoreSprite;
        
        public TextMeshPro QueueLength;
        public GameObject ParticlesGameObject;
        public ParticleSystem NumberParticle;

        /// <summary>
        /// Holds one offset for the queue label and its particles for each 45-degree sector of
        /// azimuthFrom, indexed 0 to 7 by RefreshDirection.
        /// </summary>
        private static readonly Vector2[] labelPositions = {
            new(22.9f, 28f), new(-12.9f, 29.9f),
            new(-28.6f, 20.3f), new(-30.7f, -12.7f),
            new(-15f, -28f), new(15.3f, -29.7f),
            new(31f, -15.1f), new(37.59f, -3.3f)
        };

        public Tooltip Tooltip;

        public StudioEventEmitter PathCreatedSound;
        public EventReference ManualGreenSound;
        public EventReference AutoSelectSound;
        public EventReference AutoRedSound;
        public EventReference ManualRedSound;
        public EventReference QueueDownSound;

        /// <summary>
        /// Lod2Mat is used at LOD 2. At other levels NormalMaterial is used while the current
        /// colour equals the default colour, and ShineMaterial otherwise.
        /// </summary>
        public Material NormalMaterial, ShineMaterial, Lod2Mat;

        private Colors colors;

        public CachedLocalizedString LsWronglySetSwitch;
        public CachedLocalizedString LsOccupiedPath;

        public override Vector3 PlacingOffset => new(0, 0, -0.15f);
        public override bool HasConfiguration => true;

        private Vector3 ScaledPoint { get; set; }
        /// <summary>
        /// Holds the last queue value Refresh was run for, where -1 means a perpetual route target
        /// is set. It starts at 0, so an empty queue causes no extra refresh.
        /// </summary>
        private int displayedQueueLength;
        /// <summary>
        /// Holds the rotation in degrees written by GetRotatingQuaternion; RefreshDirection reuses
        /// it to choose the label sector.
        /// </summary>
        private float azimuthFrom;

        // Reference to the currently placed path to the destination. It is destroyed when the placeables are destroyed.
        private TrackPathPlaceable trackPathPlaceable;
        /// <summary>
        /// Decoration drawn along the hover preview path; it is created and destroyed together with
        /// trackPathPlaceable.
        /// </summary>
        private RepeatedPathDecorationPlaceable repeatedPathDecorationPlaceable;
        protected override bool CanBeSelectedForDetail => true;

        /// <summary>
        /// Registered while the pointer is over the signal and unregistered on exit.
        /// </summary>
        private ContextAction allocateRouteContextAction;

        /// <summary>
        /// Casts the base node, so a node of another type throws InvalidCastException, while a null
        /// node stays null.
        /// </summary>
        public Semaphore Semaphore => (Semaphore)Node;

        public override Sprite Lod2Sprite {
            get => GetSemaphoreSprite(2);
        }

        protected override void Awake() {
            base.Awake();
            // Cached for DetermineGlowColor.
            colors = Ctx.Deps.Colors;

            // Binds the primary game input action to the localized label key
            // context_action_allocate_route.
            allocateRouteContextAction = new ContextAction(
                InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction),
                new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference,
                    "context_action_allocate_route"));
        }

        public override void OnPlaced() {
            base.OnPlaced();
            // The direction depends on the node's connections, so it is recomputed after base
            // placement.
            RefreshDirection();
        }

        protected override void LodChanged(int newLevel) {
            base.LodChanged(newLevel);
            // The sprite, material, scale and glow all depend on LODLevel.
            Refresh();
        }

        protected override void OnUiUpdate() {
            base.OnUiUpdate();
            if (Semaphore == null) {
                return;
            }

            // Folds two states into one number: the queue count, or -1 when a perpetual target is
            // set. Switching modes therefore refreshes even if the count is unchanged. For
            // example, a queue of 2 with a perpetual target set gives -1.
            var autoRouteQueue = Semaphore.PerpetualAutoRouteTo == null ? Semaphore.AutoRouteQueue.Count : -1;
            if (displayedQueueLength == autoRouteQueue) {
                return;
            }

            Refresh();
            displayedQueueLength = autoRouteQueue;
        }

        public void RefreshDirection() {
            // Also sets azimuthFrom as a side effect, which the label placement further down
            // relies on.
            Quaternion rotation = GetRotatingQuaternion();

            // Editor and play mode each keep their own loaded flag; any other mode throws.
            var loaded = Ctx.Deps.CurrentMode switch {
                GameMode.Play => Ctx.Deps.GameController.Loaded,
                GameMode.Editor => Ctx.Deps.EditorController.Loaded,
                _ => throw new ArgumentOutOfRangeException()
            };
            // The rotation snaps without animation while the board is still loading, while a build
            // animation is playing, or when animations are suppressed.
            if (!loaded || ((BoardObjectAnimator.ActiveBuildAnimation != null &&
                             BoardObjectAnimator.ActiveBuildAnimation.IsPlaying()) ||
                            SuppressAnimations)) {
                BoardObjectAnimator.ObjectToAnimate.transform.rotation = rotation;
            } else {
                if (BoardObjectAnimator.ActiveRotationAnimation != null) {
                    // Finishing any running rotation and other tweens first leaves the transform
                    // at its final values, so the comparison below and the new sequence start from
                    // a settled state.
                    BoardObjectAnimator.ActiveRotationAnimation.Complete();
                }

                BoardObjectAnimator.ObjectToAnimate.transform.DOComplete();
                if (BoardObjectAnimator.ObjectToAnimate.transform.rotation != rotation) {
                    // Joined tweens run in parallel for 0.2 s: punch scale, punch upward, fade to
                    // 0.3, rotate, and move to the ghost Y and back. After that the particles
                    // play, the sprite fades back to full over 1 s, and a smaller punch scale
                    // follows.
                    BoardObjectAnimator.ActiveRotationAnimation =
                        DOTween.Sequence()
                            .Join(BoardObjectAnimator.ObjectToAnimate.transform
                                .DOPunchScale(
                                    BoardObjectAnimator.ObjectToAnimate.transform.localScale *
                                    0.4f, 0.2f, 2, 0f)
                                .SetEase(Ease.InOutSine))
                            .Join(
                                BoardObjectAnimator.ObjectToAnimate.transform
                                    .DOPunchPosition(Vector3.up * 20, 0.2f, 2, 0f, false)
                                    .SetEase(Ease.InOutSine))
                            .Join(this.SpriteRenderer.DOFade(0.3f, 0.2f))
                            .Join(BoardObjectAnimator.ObjectToAnimate.transform
                                .DORotate(rotation.eulerAngles, 0.2f))
                            .Join(BoardObjectAnimator.ObjectToAnimate.transform
                                .DOLocalMoveY(BoardObjectAnimator.GhostLocalPosition.y, 0.2f))
                            .Join(BoardObjectAnimator.ObjectToAnimate.transform
                                .DOLocalMoveY(BoardObjectAnimator.ObjectToAnimate.localPosition.y, 0.2f)
                                .SetEase(Ease.OutSine)
                            )
                            .AppendCallback(BoardObjectAnimator.BuildParticles.Play)
                            .Append(this.SpriteRenderer.DOFade(1f, 1f).SetEase(Ease.OutSine))
                            .Append(BoardObjectAnimator.ObjectToAnimate.transform
                                .DOPunchScale(
                                    new Vector3(
                                        BoardObjectAnimator.ObjectToAnimate.localScale.x * 0.2f,
                                        BoardObjectAnimator.ObjectToAnimate.localScale.y * 0.2f,
                                        BoardObjectAnimator.ObjectToAnimate.localScale.z * 0.2f),
                                    0.2f,
                                    2, 0f)
                                .SetEase(Ease.OutSine)).OnKill(() => {
                                // Clearing the reference on kill means later calls see no running
                                // rotation.
                                BoardObjectAnimator.ActiveRotationAnimation = null;
                            })
                            .Play();
                } else {
                    // When the rotation is already correct, only the particles play.
                    BoardObjectAnimator.BuildParticles.Play();
                }
            }


            var tf = Glow.transform;
            var tfPos = tf.localPosition;
            // The glow's X offset is -24.6 for Auto signals and -22.4 for every other type.
            tfPos = new Vector3(Semaphore.Type == Semaphore.SemaphoreType.Auto ? -24.6f : -22.4f, tfPos.y,
                tfPos.z);


            tf.localPosition = tfPos;
            // Maps the angle to a 45-degree sector 0 to 7. Adding 360 lifts negative angles. For
            // example, 100 gives 460/360*8 = 10.2, so the sector is 10 % 8 = 2. An angle of -90
            // gives 270/360*8 = 6.
            var key = ((int)(Math.Truncate(((azimuthFrom + 360) / 360) * 8) % 8));
            var labelPos = new Vector3(labelPositions[key].x, labelPositions[key].y, 0);
            QueueLength.transform.localPosition = labelPos;
            ParticlesGameObject.transform.localPosition = labelPos;
            // Labels in sectors 4 and 5 anchor bottom-left and all others bottom-right.
            QueueLength.alignment =
                key == 4 || key == 5
                    ? TextAlignmentOptions.BottomLeft
                    : TextAlignmentOptions.BottomRight;
            Refresh();
        }

        /// <summary>
        /// The angle comes first from the node the signal acts from (270 minus its azimuth).
        /// Otherwise it comes from the only connection (90 minus its azimuth). With no connections
        /// the current Z rotation is kept, and with two or more connections and no acting node it
        /// is 0. For example, an acting node at azimuth 180 gives 90 degrees.
        /// </summary>
        public Quaternion GetRotatingQuaternion() {
            azimuthFrom = 0;
            if (Semaphore.ActingFrom != null) {
                azimuthFrom = 270 - Semaphore.ActingFrom.AzimuthFrom(Semaphore);
            } else if (Semaphore.Connections.Count == 1) {
                var conn = Semaphore.Connections.SingleOrDefault();
                if (conn != null) azimuthFrom = 90 - conn.AzimuthFrom(Semaphore);
            } else if (Semaphore.Connections.Count == 0) {
                azimuthFrom = this.BoardObjectAnimator.ObjectToAnimate.transform.rotation.eulerAngles.z;
            }

            return Quaternion.Euler(new Vector3(0, 0, azimuthFrom));
        }

        /// <summary>
        /// Uses the same 270-minus convention as the acting node. It is skipped for cleared objects
        /// and only tweens when the rotation differs.
        /// </summary>
        public void RotateGhost(float azimuth) {
            if (IsCleared) return;
            var rotGhost = Quaternion.Euler(new Vector3(0, 0, 270 - azimuth));
            if (BoardObjectAnimator.ObjectToAnimate.transform.rotation != rotGhost)
                BoardObjectAnimator.ObjectToAnimate.transform.DORotateQuaternion(rotGhost, 0.2f).SetAutoKill().Play();
        }

        [Obsolete("Done in RailroadNodePlaceable")]
        public void InitSemaphore(Vector2 point) {
            // Scales the grid point with a 0.15 offset before placing.
            ScaledPoint = GameBoard.ScalePoint(point, 0.15f);
            transform.position = ScaledPoint;
            OnPlaced();
        }

        public override void Clear() {
            // The guard stops a second clear from appending the name suffix and clearing the base
            // twice.
            if (IsCleared) {
                return;
            }

            gameObject.name += "to delete";
            base.Clear();
        }

        public override void Deselect() {
            base.Deselect();
            // Also deselects the board object of the signal's perpetual circuit, if it has one.
            Semaphore.PerpetualCircuit?.BoardPerpetualCircuit.Deselect();
        }

        /// <summary>
        /// Non-acting signals use one sprite set whatever their type. Acting signals of any type
        /// other than Auto or Shunting use the manual set.
        /// </summary>
        private Sprite GetSemaphoreSprite(int lodLevel) {
            return Semaphore.IsActing ? Semaphore.Type switch {
                Semaphore.SemaphoreType.Auto => AutoSemaphoreSprite[lodLevel],
                Semaphore.SemaphoreType.Shunting => ShuntingSemaphoreSprite[lodLevel],
                _ => ManualSemaphoreSprite[lodLevel],
            } : NotActingSemaphoreSprite[lodLevel];
        }

        public override void Refresh() {
            base.Refresh();
            SpriteRenderer.enabled = true;
            SpriteRenderer.sharedMaterial =
                LODLevel == 2 ? Lod2Mat : CurrentColor == this.Colors.DefaultColor ? NormalMaterial : ShineMaterial;
            // Full scale at LOD 2 and halfScale at other levels.
            SpriteRenderer.transform.localScale = LODLevel == 2 ? Vector3.one : halfScale;
            // A ghost keeps the sprite family it already shows and only swaps in the current LOD's
            // sprite. If the current sprite is in none of these three arrays, it stays unchanged.
            if (State == VisualState.Ghost) {
                if (AutoSemaphoreSprite.Any(sprite => sprite == SpriteRenderer.sprite)) {
                    SpriteRenderer.sprite = AutoSemaphoreSprite[LODLevel];
                } else if (ManualSemaphoreSprite.Any(sprite => sprite == SpriteRenderer.sprite)) {
                    SpriteRenderer.sprite = ManualSemaphoreSprite[LODLevel];
                } else if (ShuntingSemaphoreSprite.Any(sprite => sprite == SpriteRenderer.sprite)) {
                    SpriteRenderer.sprite = ShuntingSemaphoreSprite[LODLevel];
                }
                
            } else {
                // At LOD 2 the colour is shifted by Lod2Adjustment.
                SpriteRenderer.color = LODLevel == 2 ? CurrentColor + this.Colors.Lod2Adjustment : CurrentColor;

                if (State == VisualState.Hidden || Semaphore == null) {
                    Glow.gameObject.SetActiveWithCheck(false);
                    QueueLength.gameObject.SetActiveWithCheck(false);
                } else {
                    // The glow shows only for a non-cleared, active, acting, non-shunting signal
                    // at LOD 0.
                    Glow.gameObject.SetActiveWithCheck(!IsCleared && Semaphore.Active &&
                                                       Semaphore.IsActing && LODLevel < 1 &&
                                                       Semaphore.Type != Semaphore.SemaphoreType.Shunting);
                    var newColor = DetermineGlowColor();
                    Glow.color = newColor;
                    PointLight.color = newColor;
                    // The tooltip is enabled only while the signal is not acting.
                    Tooltip.enabled = !Semaphore.IsActing;

                    SpriteRenderer.sprite = GetSemaphoreSprite(LODLevel);

                    if (Semaphore.PerpetualAutoRouteTo == null) {
                        // Shows counts 1 to 3 as digits and anything larger as "3+", and clears
                        // the text for an empty queue. For example, a count of 5 shows "3+".
                        QueueLength.text = Semaphore.AutoRouteQueue.Count switch {
                            0 => "",
                            1 or 2 or 3 => Semaphore.AutoRouteQueue.Count.ToString(),
                            _ => "3+"
                        };
                        
                        QueueLength.gameObject.SetActiveWithCheck(true);
                    } else {
                        QueueLength.gameObject.SetActiveWithCheck(false);
                    }

                    // Sets the same text and visibility again through SetQueueNumber, which uses
                    // plain SetActive.
                    SetQueueNumber();
                }
            }
        }

        /// <summary>
        /// Shared by Refresh and UpdateQueueNumber; a perpetual route target hides the count
        /// entirely.
        /// </summary>
        private void SetQueueNumber() {
            if (Semaphore.PerpetualAutoRouteTo == null) {
                QueueLength.text = Semaphore.AutoRouteQueue.Count switch {
                    0 => "",
                    1 or 2 or 3 => Semaphore.AutoRouteQueue.Count.ToString(),
                    _ => "3+"
                };
                
                QueueLength.gameObject.SetActive(true);
            } else {
                QueueLength.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Updates the label, then restarts the number particle burst.
        /// </summary>
        public void UpdateQueueNumber() {
            SetQueueNumber();
            LabelAnimation();
        }
        
        private void LabelAnimation() {
            // Stopping before playing restarts the burst from the beginning even if it is still
            // running.
            NumberParticle.Stop();
            NumberParticle.Play();
        }

        public override Bounds GetBounds() {
            // Returns an empty Bounds at the origin when there is no sprite renderer.
            return SpriteRenderer == null ? new Bounds() : SpriteRenderer.bounds;
        }

        private Color DetermineGlowColor() {
            // Allocated gives the allocated colour; every other state, including Free, gives the
            // occupied colour.
            return Semaphore.AllocationState == Railroad.Node.State.Allocated
                ? colors.AllocatedColor
                : colors.OccupiedColor;
        }

        public override void Select() {
            base.Select();

            // For non-manual, active signals with a perpetual circuit, holding the perpetual key
            // while selecting turns execution on. The |= means selecting never turns it off.
            if (Semaphore.Type != Semaphore.SemaphoreType.Manual) {
                if (Semaphore.PerpetualCircuit != null && Semaphore.Active) {
                    Semaphore.PerpetualCircuit.Executing |= Ctx.Deps.InputController.PerpetualKeyPressed();
                }
            }
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            base.OnPointerEnter(eventData);
            
            Ctx.Deps.ContextActionController.RegisterContextAction(allocateRouteContextAction);
            // Previews appear only when no selection is in progress and no focus view is open.
            if (!Ctx.Deps.SelectionController.SelectionActive && !Ctx.Deps.FocusViewController.IsFocusViewActive()) {
                // Show route to closest node if there is something in the queue.
                if (Semaphore.AutoRouteQueue.Count > 0 && State != VisualState.Selected) {
                    Connection dst = Semaphore.AutoRouteQueue.First();
                    // If routing returns no path, the preview gets a null route through the
                    // null-conditional.
                    trackPathPlaceable = new TrackPathPlaceable(
                        Ctx.Deps.RoutingController.GetPathToConnection(dst, Semaphore)?.Route, 70, 10);

                    Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable, dst.BoardNode.Position);
                    PlacePathDecoration();
                }
                else if (Ctx.Deps.CurrentMode != GameMode.Editor && Semaphore.Type == Semaphore.SemaphoreType.Manual
                         && Ctx.Deps.InterfaceController.ManualSignalRoutePreview && Semaphore.Active
                         && Semaphore.IsActing && Semaphore.AllocationState == Railroad.Node.State.Free) {
                    trackPathPlaceable =
                        new TrackPathPlaceable(
                            Ctx.Deps.GameControllers.ManualRoutingController.GetPreviewRoute(Semaphore)?.Route, 70, 10f);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(trackPathPlaceable,
                        GameBoard.ScalePoint(Semaphore.GridPoint));

                    if (Semaphore.AllocationState == Railroad.Node.State.Free) {
                        PlacePathDecoration();
                    }
                }
            }

            // The punch plays on every hover, whether or not a preview was placed.
            PunchScale();
        }

        /// <summary>
        /// Places the path decoration for <see cref="trackPathPlaceable"/> path placeable (expected preview route/path to destination).
        /// </summary>
        private void PlacePathDecoration() {
            // Connections may not exist
            if (trackPathPlaceable == null || trackPathPlaceable.ScaledGridPoints.Length <= 1) return;

            // Draws highlighted decoration along the preview's grid points, anchored at the
            // signal's grid point.
            repeatedPathDecorationPlaceable = new RepeatedPathDecorationPlaceable(
                trackPathPlaceable.GridPoints.ToList(), Ctx.Deps.Colors.HighlightedColor, 2, Semaphore.GridPoint);
            Ctx.Deps.PlaceableController.PlaceCoroutine(repeatedPathDecorationPlaceable,
                GameBoard.ScalePoint(Semaphore.GridPoint));
        }

        public override void OnPointerExit(PointerEventData eventData) {
            base.OnPointerExit(eventData);
            
            // Removes the context action and both previews. Nulling them lets the next hover start
            // fresh and keeps later Destroy calls from repeating.
            Ctx.Deps.ContextActionController.UnregisterContextAction(allocateRouteContextAction);
            
            trackPathPlaceable?.Destroy();
            trackPathPlaceable = null;
            repeatedPathDecorationPlaceable?.Destroy();
            repeatedPathDecorationPlaceable = null;
        }

        public override bool OnConfigureAction() {
            Ctx.Deps.FocusViewController.ShowView(new SemaphoreConfigurationFocusView(), Semaphore);
            return true;
        }

        public override bool OnPrimaryAction() {
            // Returns early for base handling, buying mode, the modifier key (which opens the
            // detail panel) and a selection click, in that order, before touching any route.
            if (base.OnPrimaryAction()) {
                return true;
            }
            
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying) {
                return true;
            }

            if (Ctx.Deps.InputController.SecondaryModifKeyPressed()) {
                Ctx.Deps.DetailPanelController.ShowDetailPanel(Semaphore);
                return true;
            }

            //use OnPrimaryAction to prevent multiple context actions being of different types - chosen with priority regardless of hierarchical level
            if (Ctx.Deps.SelectionController.CheckAndExecuteSelection(Semaphore)) {
                return false;
            }

            // The hover preview is removed before the route changes.
            trackPathPlaceable?.Destroy();
            trackPathPlaceable = null;
            repeatedPathDecorationPlaceable?.Destroy();
            repeatedPathDecorationPlaceable = null;

            // Captured before allocation so that NodeClicked reports the state the click started
            // from.
            Railroad.Node.State oldState = Semaphore.AllocationState;
            // Alocace the route
            if (Semaphore.Type == Semaphore.SemaphoreType.Manual) {
                Ctx.Deps.RoutingController.ClearSelection();
                // With signalling safety on, a free, acting manual signal refuses allocation when
                // the path to the next signal is unsafe, and node is the node that blocks it. A
                // non-free node shows the occupied-path text and a free switch shows the
                // wrong-switch text. Other cases only get the locked sound and punch.
                if (oldState == Railroad.Node.State.Free && Semaphore.IsActing && Ctx.Deps.InterfaceController.SignallingSafety && !Ctx.Deps.GameControllers.ManualRoutingController.IsSafePathToNextSemaphore(Semaphore, out var node)) {
                    // The text goes at the node's board position if it has one, else at the scaled
                    // grid point of a Point or the first end point of a Connection. Any other node
                    // type throws from the switch expression.
                    var pos = node.BoardNode is { } boardNode
                        ? boardNode.Position
                        : (Vector3)GameBoard.ScalePoint2D(node switch {
                            Point point => point.GridPoint,
                            Connection connection => connection.EndPointGridPoints.First(),
                        });
                    if (node.AllocationState != Railroad.Node.State.Free) {
                        ScrollText.ShowText(LsOccupiedPath, pos);
                    } else if (node is Switch) {
                        ScrollText.ShowText(LsWronglySetSwitch, pos);
                    }
                    FMODUnity.RuntimeManager.PlayOneShot(LockedClick, this.transform.position);
                    PunchScale();
                    return true;
                }

                Ctx.Deps.GameControllers.ManualRoutingController.AllocateSemaphore(Semaphore);
                ClickSound = ManualGreenSound;
            } else {
                // For automatic and shunting signals, an occupied signal does nothing, a Shunting
                // state throws, and any other state hands the signal to routing for route
                // selection.
                switch (Semaphore.AllocationState) {
                    case Railroad.Node.State.Occupied:
                        break;
                    case Railroad.Node.State.Shunting:
                        throw new NotImplementedException("Unsupported - semaphore in Shunting state");
                    default:
                        Ctx.Deps.RoutingController.NodeSelectedForRoute(Semaphore);
                        break;
                }

                ClickSound = AutoSelectSound;
            }

            // Raised for every allocation path but not for a refused manual click, which returns
            // before this.
            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, new object[] { Semaphore, oldState });
            return false;
        }

        /// <summary>
        /// Has the same early exits as the primary action, then returns the result of Deallocate.
        /// </summary>
        public override bool OnSecondaryAction() {
            if (base.OnSecondaryAction()) {
                return true;
            }
            
            if (Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Buying) {
                return true;
            }

            if (Ctx.Deps.InputController.SecondaryModifKeyPressed()) {
                Ctx.Deps.DetailPanelController.ShowDetailPanel(Semaphore);
                return true;
            }

            return Semaphore.Deallocate();
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        protected override bool OnSecondaryActionInBuilding() {
            return false;
        }

        public void AutoRouteDone(Connection destination) {
            // Only plays the path-created sound.
            PathCreatedSound.Play();
        }
    }
}
