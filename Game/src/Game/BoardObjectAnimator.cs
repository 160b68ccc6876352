/*
 * Animates one board object through its visual states with DOTween: a hovering ghost that follows
 * the cursor during placement, a drop-in build effect, a bulldoze effect that spins, shrinks and
 * sinks it, and a grab effect that lifts and fades it. ShowAsGhost and HideGhost drive the ghost
 * state by moving this whole GameObject to a scaled grid point and fading the sprite, ghost text
 * and text background. ResetToPrefabState restores the position and sorting captured in Awake.
 * OnBulldozingFinished kills every stored tween except the one that is finishing, then clears the
 * board object. A static grab sequence is shared by all instances, so a ghost shown right after a
 * grab waits for that grab before moving.
 */
using System.Collections;
using DG.Tweening;
using Game.Board;
using Game.Building;
using Game.Building.Track;
using Game.Context;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Utils;

namespace Game {
    public class BoardObjectAnimator : MonoBehaviour {
        public Transform ObjectToAnimate;
        public ParticleSystem BuildParticles;
        [FormerlySerializedAs("ghostText")]
        public TextMeshPro GhostText;
        [SerializeField] private SpriteRenderer ghostTextBackground;
        /// <summary>
        /// Looping bob; while non-null it counts as running, so PlayGhostJumpingAnimation never
        /// starts a second loop.
        /// </summary>
        private Sequence ghostJumpAnimation;
        private Sequence ghostFadeInOutAnimation;
        /// <summary>
        /// Shared by every animator: set by ActiveGrabAnimation, waited on by ShowAsGhostCoroutine,
        /// and cleared after that wait or in OnBulldozingFinished.
        /// </summary>
        private static Sequence globalGrabAnimation;

        [SerializeField] private SpriteRenderer spriteRenderer;
        private IBoardObject boardObject;
        /// <summary>
        /// Set by ShowAsGhost and read by UpdateGhostColor to choose between the highlighted and
        /// critical colours.
        /// </summary>
        private bool buildingPossible;

        /// <summary>
        /// Captured in Awake and written back by ResetToPrefabState after a ghost has moved the
        /// object and changed its sorting.
        /// </summary>
        private Vector3 originalLocalPosition;
        private string originalSortingLayerName;
        private int originalSortingOrder;

        /// <summary>
        /// Set in Awake to 40 units above the original local position, so an original y of 10 gives
        /// a ghost y of 50.
        /// </summary>
        public Vector2 GhostLocalPosition { get; set; }
        public Sequence ActiveRotationAnimation { get; set; }
        
        /// <summary>
        /// True while the build or grab sequence is playing.
        /// </summary>
        public bool IsDestroying => activeBuildAnimation?.IsPlaying() == true ||
                                    activeGrabAnimation?.IsPlaying() == true;

        /// <summary>
        /// Built lazily and cached until OnBulldozingFinished clears the field, so repeated reads
        /// return the same sequence; null when there is no ObjectToAnimate.
        /// </summary>
        public Sequence ActiveBuildAnimation {
            get {
                if (ObjectToAnimate == null) {
                    return null;
                }

                if (activeBuildAnimation != null) {
                    return activeBuildAnimation;
                }

                var componentTransform = ObjectToAnimate.transform;
                var localScale = ObjectToAnimate.localScale;
                // The first two joined tweens have zero duration and snap the object to ghost
                // height with opaque text. The drop then returns to the local y read while the
                // sequence is being built, before that snap. Particles play next, then a punch of
                // 20% of the current scale (a scale of 1 punches by 0.2) over 0.2 s with 2
                // vibrations.
                activeBuildAnimation = DOTween.Sequence()
                    .Join(ObjectToAnimate.transform.DOLocalMoveY(GhostLocalPosition.y, 0).SetLink(gameObject))
                    .Join(GhostText?.DOFade(1, 0))
                    .Append(ObjectToAnimate.transform.DOLocalMoveY(componentTransform.localPosition.y, 0.1f)
                        .SetEase(Ease.OutSine))
                    .AppendCallback(BuildParticles.Play)
                    .Append(ObjectToAnimate.transform.DOPunchScale(new Vector3(localScale.x * 0.2f, localScale.y * 0.2f,
                        localScale.z * 0.2f), 0.2f, 2).SetEase(Ease.InOutSine).SetLink(gameObject))
                    .SetLink(gameObject)
                    .SetAutoKill();

                return activeBuildAnimation;
            }
        }
        
        /// <summary>
        /// Unlike the build getter, every read builds a new sequence and overwrites the field.
        /// Completion or kill passes this sequence to OnBulldozingFinished, so the finishing tween
        /// is not killed again from its own callback.
        /// </summary>
        private Sequence ActiveBulldozeAnimation {
            get {
                if (ObjectToAnimate == null) {
                    return null;
                }

                var componentTransform = ObjectToAnimate.transform;
                var localScale = ObjectToAnimate.localScale;
                
                if (GhostText == null) {
                    GhostText = ObjectToAnimate.transform.GetComponentInChildren<TextMeshPro>();
                }

                // The opening callback hides every DottedLineRenderer under the animated object's
                // parent. The joined tweens then punch, rotate 45 degrees about the forward axis,
                // halve the scale after 0.1 s, and drop 100 world units, all within 0.3 s.
                activeBulldozeAnimation = DOTween.Sequence()
                    .AppendCallback(() => ObjectToAnimate.parent.GetComponentsInChildren<DottedLineRenderer>().
                        ForEach(lineRenderer => lineRenderer.SetVisibility(false)))
                    .Join(componentTransform
                        .DOPunchScale(new Vector3(localScale.x * 0.2f, localScale.y * 0.2f, localScale.z * 0.2f), 0.2f,
                            2).SetEase(Ease.OutQuint))
                    .Join(componentTransform
                        .DORotate(componentTransform.eulerAngles + componentTransform.forward * 45, 0.3f)
                        .SetEase(Ease.InSine))
                    .Join(componentTransform.DOScale(localScale / 2, 0.3f).SetEase(Ease.InSine).SetDelay(0.1f))
                    .Join(componentTransform.DOMoveY(componentTransform.position.y - 100, 0.3f)
                        .SetEase(Ease.InOutSine)).OnComplete(() => OnBulldozingFinished(activeBulldozeAnimation))
                    .SetLink(gameObject).OnKill(() => OnBulldozingFinished(activeBulldozeAnimation));

                // These fades are joined after construction and still start with the other joined
                // tweens, because the only appended step is the zero-length callback.
                if (spriteRenderer != null) {
                    activeBulldozeAnimation.Join(spriteRenderer.DOFade(0f, 0.3f).SetEase(Ease.InSine));
                }

                if (GhostText != null) {
                    activeBulldozeAnimation.Join(GhostText.DOFade(0f, 0.3f).SetEase(Ease.InSine));
                }

                if (ghostTextBackground != null) {
                    activeBulldozeAnimation.Join(ghostTextBackground.DOFade(0f, 0.3f).SetEase(Ease.InSine));
                }

                return activeBulldozeAnimation;
            }
        }
        
        /// <summary>
        /// Each read highlights the board object for selection, lifts it to ghost height over 0.1 s
        /// while fading it out, and publishes the sequence as the shared grab animation.
        /// </summary>
        private Sequence ActiveGrabAnimation {
            get {
                if (ObjectToAnimate == null) {
                    return null;
                }
                
                boardObject.HighlightForSelection();

                if (GhostText == null) {
                    GhostText = ObjectToAnimate.transform.GetComponentInChildren<TextMeshPro>();
                }

                activeGrabAnimation = DOTween.Sequence()
                    .AppendCallback(() => ObjectToAnimate.parent.GetComponentsInChildren<DottedLineRenderer>().
                        ForEach(lineRenderer => lineRenderer.SetVisibility(false)))
                    .Join(ObjectToAnimate.transform.DOLocalMoveY(GhostLocalPosition.y, 0.1f)
                        .SetEase(Ease.InSine))
                    .OnComplete(() => OnBulldozingFinished(activeBulldozeAnimation))
                    .SetLink(gameObject).OnKill(() => OnBulldozingFinished(activeBulldozeAnimation));

                if (spriteRenderer != null) {
                    activeGrabAnimation.Join(spriteRenderer.DOFade(0f, 0.1f).SetEase(Ease.InSine));
                }

                if (GhostText != null) {
                    activeGrabAnimation.Join(GhostText.DOFade(0f, 0.1f).SetEase(Ease.InSine));
                }

                if (ghostTextBackground != null) {
                    activeGrabAnimation.Join(ghostTextBackground.DOFade(0f, 0.1f).SetEase(Ease.InSine));
                }
                
                // ShowAsGhostCoroutine on any instance waits on this before moving its ghost.
                globalGrabAnimation = activeGrabAnimation;

                return activeGrabAnimation;
            }
        }

        private Sequence activeBuildAnimation;
        private Sequence activeBulldozeAnimation;
        private Sequence activeGrabAnimation;
        private Tween ghostMoveToCellTween;
        private Vector2 cursorGridPoint;
        private bool moveInstantly = true;
        private int lodLevel = 1;
        
        /// <summary>
        /// When the object is a BoardPoint with its own sprite renderer, that renderer replaces the
        /// serialized one before the original sorting is captured below. The LOD subscription made
        /// here is removed in OnDestroy.
        /// </summary>
        private void Awake() {
            boardObject = GetComponent<IBoardObject>();
            if (boardObject is BoardPoint boardPoint && boardPoint.SpriteRenderer != null) {
                spriteRenderer = boardPoint.SpriteRenderer;
            }

            if (ObjectToAnimate != null) {
                GhostLocalPosition = ObjectToAnimate.transform.localPosition + Vector3.up * 40;
                originalLocalPosition = ObjectToAnimate.transform.localPosition;
            }
            
            if (spriteRenderer != null) {
                originalSortingLayerName = spriteRenderer.sortingLayerName;
                originalSortingOrder = spriteRenderer.sortingOrder;
            }

            Ctx.Deps.EventManager.LodChanged += LodChanged;
        }

        /// <summary>
        /// Only ghosts that have a sprite are recoloured; normal or hidden objects keep their
        /// colour.
        /// </summary>
        private void LodChanged(int newLevel) {
            if (spriteRenderer == null) { return; }
            if (boardObject?.State != VisualState.Ghost) { return; }
            UpdateGhostColor(newLevel);
        }

        /// <summary>
        /// Remembers the level so that ShowAsGhost reuses the last known level. At level 2 the
        /// Lod2Adjustment colour is added to the base colour; other levels use the base colour
        /// unchanged.
        /// </summary>
        private void UpdateGhostColor(int lodLevel) {
            this.lodLevel = lodLevel;
            var color = buildingPossible ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.ContentCriticalColor;
            if (boardObject is BoardTrack) {
                // Requires the construction controller's current item to be a TrackItem whenever
                // this object is a BoardTrack. Its speed index picks from SpeedColors only when
                // building is possible; otherwise the critical colour stays.
                var speedIdx = ((TrackItem)Ctx.Deps.ConstructionController.BuildingItem).TrackSpeedIdx;
                if (buildingPossible) { color = Ctx.Deps.Colors.SpeedColors[speedIdx]; }
            }
            spriteRenderer.color = lodLevel == 2 ? color + Ctx.Deps.Colors.Lod2Adjustment : color;
        }

        public void PlayBuildingAnimation() {
            // Completing the rotation first jumps it to its end state, so the build starts from
            // the final orientation.
            ActiveRotationAnimation?.Complete();
            ActiveBuildAnimation?.Play();
        }

        public void PlayBulldozingAnimation() {
            ActiveBulldozeAnimation?.Play();
        }
        
        public void PlayGrabbingAnimation() {
            ActiveGrabAnimation?.Play();
        }

        /// <summary>
        /// Dips the sprite to transparent in 0.2 s, then raises it to 0.6 alpha over 1 s after a
        /// 0.3 s delay. A pulse already running is completed first. OnKill nulls the field, and
        /// ShowAsGhost reads that field to tell whether a pulse is active.
        /// </summary>
        public void PlayGhostFadeInOutAnimation() {
            if (spriteRenderer != null) {
                ghostFadeInOutAnimation?.Complete();
                ghostFadeInOutAnimation = DOTween.Sequence()
                    .Join(spriteRenderer.DOFade(0f, 0.2f))
                    .Append(spriteRenderer.DOFade(0.6f, 1f).SetDelay(0.3f).SetEase(Ease.OutSine))
                    .SetAutoKill()
                    .OnKill(() => {
                        ghostFadeInOutAnimation = null;
                    })
                    .SetLink(gameObject)
                    .Play();

                // Without a background, the text only fades out here and is not faded back in by
                // this pulse.
                if (GhostText != null && ghostTextBackground == null) {
                    GhostText?.DOFade(0, 0.2f).SetLink(gameObject).Play();
                }
            } else if (GhostText != null && ghostTextBackground != null) {
                    ghostFadeInOutAnimation?.Complete();
                    ghostFadeInOutAnimation = DOTween.Sequence()
                        .Join(GhostText.DOFade(0, 0.2f))
                        .Join(ghostTextBackground.DOFade(0, 0.2f))
                        .Append(GhostText.DOFade(0.6f, 1f).SetDelay(0.3f).SetEase(Ease.OutSine))
                        .Append(ghostTextBackground.DOFade(0.6f, 1f).SetDelay(0.3f).SetEase(Ease.OutSine))
                        .SetAutoKill()
                        .OnKill(() => {
                            ghostFadeInOutAnimation = null;
                        })
                        .SetLink(gameObject)
                        .Play();
            }
        }

        /// <summary>
        /// Snaps to ghost height on every call but creates the loop only once. The loop moves 5
        /// units down and back in 0.5 s steps, yoyos forever, and is not auto-killed, so it lasts
        /// until HideGhost or OnBulldozingFinished kills it.
        /// </summary>
        private void PlayGhostJumpingAnimation() {
            ObjectToAnimate.transform.localPosition = GhostLocalPosition;
            if (ghostJumpAnimation != null) {
                return;
            }
            ghostJumpAnimation = DOTween.Sequence()
                .Join(ObjectToAnimate.transform.DOLocalMoveY(GhostLocalPosition.y - 5, 0.5f).SetEase(Ease.InSine))
                .Append(ObjectToAnimate.transform.DOLocalMoveY(GhostLocalPosition.y, 0.5f).SetEase(Ease.OutSine))
                .SetLink(gameObject)
                .SetAutoKill(false)
                .SetLoops(-1, LoopType.Yoyo)
                .Play();
        }

        /// <summary>
        /// The state is set to Ghost before Refresh, and the colour is applied after Refresh, so
        /// the ghost colour is the last one written.
        /// </summary>
        public void ShowAsGhost(Vector2 currentGridPosition, bool buildingPossible) {
            this.buildingPossible = buildingPossible;
            ObjectToAnimate.gameObject.SetActive(true);
            PlayGhostJumpingAnimation();

            boardObject.State = VisualState.Ghost;

            if (spriteRenderer != null) {
                // Draws the ghost above other sprites; ResetToPrefabState restores the captured
                // layer and order.
                spriteRenderer.sortingLayerName = "Over";
                spriteRenderer.sortingOrder = 300;
                spriteRenderer.enabled = true;
            }
            
            // FadeGhost kills the pulse, so the fade to 0.6 is skipped while a pulse is active.
            if (ghostFadeInOutAnimation?.IsActive() != true) {
                FadeGhost(0.6f);
            }
            
            boardObject.Refresh();

            if (spriteRenderer != null) {
                UpdateGhostColor(lodLevel);
            } else if (GhostText != null) {
                GhostText.color = buildingPossible ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.ContentCriticalColor;
            }

            // Stored in a field because the coroutine reads it only after its wait; a later call
            // during that wait replaces the target.
            cursorGridPoint = currentGridPosition;
            StartCoroutine(ShowAsGhostCoroutine());
        }

        public void ResetToPrefabState() {
            if (!ObjectToAnimate.NotNull()) {
                return;
            }
            boardObject.State = VisualState.Normal;
            ObjectToAnimate.transform.localPosition = originalLocalPosition;
            ObjectToAnimate.gameObject.SetActive(true);
            if (spriteRenderer != null) {
                spriteRenderer.sortingLayerName = originalSortingLayerName;
                spriteRenderer.sortingOrder = originalSortingOrder;
            }
        }

        /// <summary>
        /// Waits until the shared grab is null or complete, with 0.5 passed as the limit. The first
        /// move after a hide uses duration 0, so the ghost appears at the cursor instantly; later
        /// moves take 0.2 s.
        /// </summary>
        private IEnumerator ShowAsGhostCoroutine() {
            yield return new WaitUntilWithTimeout(() => globalGrabAnimation == null || globalGrabAnimation.IsComplete(), 0.5f);
            globalGrabAnimation = null;
            var animationDuration = moveInstantly ? 0f : 0.2f;
            PlayGhostMoveAnimation(cursorGridPoint, animationDuration);
            moveInstantly = false;
        }

        /// <summary>
        /// The fades started by FadeGhost deactivate ObjectToAnimate only if the board object's
        /// state is Hidden when they finish. Resetting moveInstantly makes the next ShowAsGhost
        /// snap into place.
        /// </summary>
        public void HideGhost(Vector2? currentGridPosition, bool hasToFadeInstantly = false) {
            boardObject.Hide();

            if (currentGridPosition != null) {
                PlayGhostMoveAnimation(currentGridPosition.Value, 0.2f);
            }

            ghostJumpAnimation?.Kill(false);
            ghostJumpAnimation = null;
            FadeGhost(0, hasToFadeInstantly);
            moveInstantly = true;

            boardObject.Refresh();
        }

        /// <summary>
        /// Moves this GameObject's transform, not ObjectToAnimate, to the scaled grid point. The
        /// previous tween is killed without completing, so the new move starts from the current
        /// position.
        /// </summary>
        private void PlayGhostMoveAnimation(Vector2 destination, float duration) {
            ghostMoveToCellTween?.Kill(false);
            ghostMoveToCellTween = transform.DOMove(GameBoard.ScalePoint(destination), duration)
                .SetEase(Ease.OutSine)
                .SetAutoKill(false)
                .SetLink(gameObject)
                .Play();
        }
        
        /// <summary>
        /// Kills any running pulse so it cannot fight this fade. Each started fade checks for the
        /// Hidden state on completion. The background fades only when ghost text exists; a duration
        /// of 0 applies the end value at once.
        /// </summary>
        private void FadeGhost(float endValue, bool hasToFadeInstantly = false) {
            ghostFadeInOutAnimation?.Kill(false);
            var duration = hasToFadeInstantly ? 0 : 0.2f;
            if (GhostText == null) {
                GhostText = ObjectToAnimate.transform.GetComponentInChildren<TextMeshPro>();
            }
            if (spriteRenderer != null) {
                spriteRenderer.DOFade(endValue, duration)
                    .OnComplete(() => {
                        if (boardObject.State == VisualState.Hidden) {
                            ObjectToAnimate.gameObject.SetActive(false);
                        }
                    })
                    .SetLink(gameObject)
                    .SetAutoKill()
                    .Play();
            }

            if (GhostText != null) {
                GhostText.DOFade(endValue, duration)
                    .OnComplete(() => {
                        if (boardObject.State == VisualState.Hidden) {
                            ObjectToAnimate.gameObject.SetActive(false);
                        }
                    })
                    .SetLink(gameObject)
                    .SetAutoKill()
                    .Play();

                if (ghostTextBackground != null) {
                    ghostTextBackground.DOFade(endValue, duration)
                        .OnComplete(() => {
                            if (boardObject.State == VisualState.Hidden) {
                                ObjectToAnimate.gameObject.SetActive(false);
                            }
                        })
                        .SetLink(gameObject)
                        .SetAutoKill()
                        .Play();
                }
            }
        }

        /// <summary>
        /// notKilled is the tween whose callback invoked this method, and skipping it avoids
        /// killing a tween from inside its own completion or kill callback. Every field is nulled,
        /// including the shared grab reference, so later getters build fresh sequences before the
        /// board object is cleared.
        /// </summary>
        private void OnBulldozingFinished(Tween notKilled) {
            void KillAnimation(Tween animation) {
                if (notKilled == animation) {
                    return;
                }
                animation?.Kill(false);
            }

            KillAnimation(activeBuildAnimation);
            activeBuildAnimation = null;
            KillAnimation(activeBulldozeAnimation);
            activeBulldozeAnimation = null;
            KillAnimation(activeGrabAnimation);
            activeGrabAnimation = null;
            KillAnimation(ghostJumpAnimation);
            ghostJumpAnimation = null;
            KillAnimation(ghostMoveToCellTween);
            ghostMoveToCellTween = null;
            KillAnimation(ghostFadeInOutAnimation);
            ghostFadeInOutAnimation = null;
            KillAnimation(ActiveRotationAnimation);
            ActiveRotationAnimation = null;
            globalGrabAnimation = null;
            
            boardObject.Clear();
        }

        /// <summary>
        /// Removes the LOD handler added in Awake.
        /// </summary>
        private void OnDestroy() {
            Ctx.Deps.EventManager.LodChanged -= LodChanged;
        }
    }
}
