/*
 * Keeps a demand icon's on-screen state in step with its DemandIconPlaceable, which SetPlaceable
 * supplies and without which Update does nothing. Each frame Update reads the placeable: it
 * destroys or hides the icon, refreshes colours when they change, and slides the icon to its
 * offset in the group or back to the anchor. It also closes the detail panel when the icon is
 * neither highlighted nor selected, redraws dotted lines, and plays particles and sounds when the
 * demand status changes. Pointer enter opens a TransportDemandDetailPlaceable panel and pointer
 * exit removes it. The fulfilment event subscription made in Awake is removed in Destroy.
 */
using System;
using DG.Tweening;
using Game.Board;
using Game.Context;
using Game.Placeables;
using Game.Railroad;
using Game.TransportDemand;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.GameIcons.Demand
{
    using Time = UnityEngine.Time;

    public class DemandIcon : GameIcon
    {
        [SerializeField]
        private Sprite defaultBorder;

        [SerializeField]
        private Sprite nonDisclosedBorder;

        [SerializeField]
        private ParticleSystem stateParticles;

        [SerializeField]
        private ParticleSystem justDisclosedParticles;
        [Header("Sounds")]
        [SerializeField]
        private FMODUnity.StudioEventEmitter unsatisfiedSound;

        [SerializeField]
        private FMODUnity.StudioEventEmitter fulfilledSound;

        [SerializeField]
        private FMODUnity.StudioEventEmitter disclosedSound;

        private DemandIconPlaceable demandIconPlaceable;
        /// <summary>
        /// Used as a Lerp fraction per frame. At 60 fps, 15 × 0.0167 ≈ 0.25, so the icon covers
        /// about a quarter of the remaining distance each frame.
        /// </summary>
        private const float IconMoveSpeed = 15;
        /// <summary>
        /// Shown icons sort above this base and hidden ones below it. With group index 3, the order
        /// is 233 when shown and 227 when hidden.
        /// </summary>
        private const int DefaultSortingOrder = 230;

        /// <summary>
        /// 2.5 units below the icon. OnPointerEnter adds iconHeight to y, so the panel ends up 67.5
        /// units above the icon's position.
        /// </summary>
        private Vector3 PanelPosition =>
            transform.position + Vector3.down * 2.5f;

        /// <summary>
        /// Cached so the icon jumps only when the anchor itself moves, not on every frame.
        /// </summary>
        private Vector3 lastPlacingPosition;
        private bool isExpanded;
        /// <summary>
        /// Cached background colour. Border colour, border sprite and icon colour are re-applied
        /// only when the placeable's background differs from this value.
        /// </summary>
        private Color backGroundIconColor;
        private TransportDemandDetailPlaceable? detailPlaceable;
        private const float iconHeight = 70;
        private bool highlightedForTravelHover;
        /// <summary>
        /// Starts at the enum's default value and is updated only after PlayStatusAnimation handles
        /// a change.
        /// </summary>
        private TransportDemandStatus previousStatus;
        private Tweener? animationTween;
        /// <summary>
        /// Stays false until a status change has been handled outside TransportDemandsController
        /// initialization. Until then, sounds and the fulfilled punch are skipped.
        /// </summary>
        private bool statusAnimationPlayedOnce;
        protected override void Awake()
        {
            base.Awake();
            // Paired with the unsubscribe in Destroy.
            Ctx.Deps.EventManager.TransportDemandFulfilled += OnTransportDemandFulfilled;
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // Throws InvalidCastException if given any other placeable type.
            demandIconPlaceable = (DemandIconPlaceable)placeable;
            // Hides at once so a non-visible icon is not drawn before its first Update.
            if (!demandIconPlaceable.Visible) HideVisually();
        }

        protected override void ShowVisually()
        {
            base.ShowVisually();
            SortingGroup.sortingOrder = DefaultSortingOrder + demandIconPlaceable.SortingOrderByIndexInGroup;
        }

        protected override void HideVisually(bool everything = false)
        {
            base.HideVisually(everything);
            SortingGroup.sortingOrder = DefaultSortingOrder - demandIconPlaceable.SortingOrderByIndexInGroup;
        }

        protected override void Update()
        {
            base.Update();
            // SetPlaceable has not run yet.
            if (demandIconPlaceable == null) return;
            // Destroy is called on the placeable and nothing else runs this frame.
            if (demandIconPlaceable.HasToBeDestroyed)
            {
                demandIconPlaceable.Destroy();
                return;
            }

            // Hides everything and skips the rest, including dotted lines and status effects.
            if (demandIconPlaceable.IsHidden)
            {
                HideVisually(true);
                return;
            }

            if (backGroundIconColor != demandIconPlaceable.Background)
            {
                background.color = backGroundIconColor = demandIconPlaceable.Background;
                // The travel highlight colour wins over the normal border colour.
                border.color = highlightedForTravelHover
                    ? demandIconPlaceable.Highlighted
                    :  demandIconPlaceable.BorderColor;

                border.sprite = demandIconPlaceable.NonDisclosedBorderShown
                    ? nonDisclosedBorder
                    : defaultBorder;

                backgroundIcon.color = demandIconPlaceable.IconColor;
            }

            if (demandIconPlaceable.TravelHighlighted != highlightedForTravelHover)
            {
                highlightedForTravelHover = demandIconPlaceable.TravelHighlighted;
                border.color = highlightedForTravelHover ? demandIconPlaceable.Highlighted : demandIconPlaceable.BorderColor;
            }

            var trans = transform;
            // A new anchor makes the icon jump to the bare placing position. The code below then
            // slides it out to its group offset.
            if (lastPlacingPosition != demandIconPlaceable.PlacingPosition)
            {
                lastPlacingPosition = demandIconPlaceable.PlacingPosition;
                trans.position = lastPlacingPosition;
            }

            if (demandIconPlaceable.Visible)
            {
                ShowVisually();
                // The icon lerps while it is more than 1 unit from its slot and then snaps exactly
                // onto it, so the lerp never leaves a tiny residual gap.
                if ((trans.position - (demandIconPlaceable.PlacingPosition + demandIconPlaceable.OffsetInGroup))
                    .magnitude > 1)
                {
                    var position = trans.position;
                    trans.position = Vector3.Lerp(position,
                        demandIconPlaceable.PlacingPosition + demandIconPlaceable.OffsetInGroup,
                        IconMoveSpeed * Time.deltaTime);
                }
                else
                {
                    trans.position = demandIconPlaceable.PlacingPosition + demandIconPlaceable.OffsetInGroup;
                }
            }
            else if ((trans.position - demandIconPlaceable.PlacingPosition).magnitude > 1)
            {
                var position = trans.position;
                trans.position = Vector3.Lerp(position,
                    demandIconPlaceable.PlacingPosition,
                    IconMoveSpeed * Time.deltaTime);
                // While the icon slides back to the anchor, the collider is off so it takes no
                // pointer events. The negative order puts it behind shown icons.
                collider.enabled = false;
                SortingGroup.sortingOrder = -demandIconPlaceable.SortingOrderByIndexInGroup;
            }
            else
            {
                // Once within 1 unit of the anchor, the icon settles and hides without hiding
                // everything.
                trans.position = demandIconPlaceable.PlacingPosition;
                HideVisually(false);
            }
            
            // This runs every frame for idle icons. It is cheap once the icon is collapsed,
            // because ClearDetailPanel checks for null and OnPointerExit returns when the icon is
            // not expanded.
            if (!demandIconPlaceable.IsHighlighted && !demandIconPlaceable.IsSelected)
            {
                OnPointerExit(null);
            }

            demandIconPlaceable.UpdateDottedLines();
            PlayStatusAnimation();
        }

        public override void Destroy()
        {
            // Kill fires the OnKill callback, which clears animationTween.
            animationTween?.Kill();
            ClearDetailPanel();
            base.Destroy();
            Ctx.Deps.EventManager.TransportDemandFulfilled -= OnTransportDemandFulfilled;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            // Stops the reveal sparkle on every hover, even when the icon is already expanded.
            justDisclosedParticles.Stop();
            // isExpanded keeps the base enter logic and panel creation to one run per hover.
            if (isExpanded) return;
            isExpanded = true;
            base.OnPointerEnter(eventData);

            if (detailPlaceable == null)
            {
                var panelPosition =
                    new Vector3(PanelPosition.x, PanelPosition.y + iconHeight, PanelPosition.z);
                detailPlaceable = new TransportDemandDetailPlaceable(demandIconPlaceable.TransportDemand, panelPosition);
                Ctx.Deps.PlaceableController.PlaceCoroutine(detailPlaceable);
            }
        }

        public override void OnPointerExit(PointerEventData? eventData)
        {
            // A selected icon keeps its panel open until it is deselected.
            if (demandIconPlaceable.IsSelected) return;
            ClearDetailPanel();
            if (!isExpanded) return;
            isExpanded = false;
            base.OnPointerExit(eventData);
        }
        
        private void OnTransportDemandFulfilled(TransportDemand.TransportDemand transportDemand, TransportDemandStatus status, bool firstTime)
        {
            // Reacts only to this icon's own demand, and only to its first fulfilment, showing the
            // reward as money text at the icon.
            if (transportDemand != demandIconPlaceable.TransportDemand) return;
            if (!firstTime) return;
            ScrollText.ShowText(Utils.StringUtils.Money(transportDemand.Reward),
                transform.position,
                ScrollText.Type.Positive, true, 7);
        }

        private void ClearDetailPanel()
        {
            if (detailPlaceable != null)
            {
                detailPlaceable.Destroy();
                detailPlaceable = null;
            }
        }

        /// <summary>
        ///     Plays the particles, animation and sound for a change of the demand status.
        /// </summary>
        private void PlayStatusAnimation()
        {
            // While the spawn animation runs, previousStatus is left unchanged, so the pending
            // change is handled once spawning ends.
            if(GameIconSpawnJuice.IsSpawning) return;
            if (previousStatus == demandIconPlaceable.Status) return;
            // Jumps a running tween to its end so the new one starts from a settled transform
            // instead of stacking shakes.
            animationTween?.Complete();
            // MainModule is a struct wrapper. Setting startColor on it writes through to the
            // particle system.
            var s = stateParticles.main;

            switch (demandIconPlaceable.Status)
            {
                case TransportDemandStatus.Fulfilled:
                    s.startColor = (ParticleSystem.MinMaxGradient)Ctx.Deps.Colors.TransportDemandFulfilledColor;
                    // The punch and sound play only once the icon has already handled an earlier
                    // status.
                    if (statusAnimationPlayedOnce)
                    {
                        animationTween = transform
                            .DOPunchScale(Vector2.one * 0.5f, 0.5f, 10)
                            .OnKill(() => { animationTween = null; })
                            .Play();
                        fulfilledSound.Play();
                    }

                    break;
                case TransportDemandStatus.Unsatisfied:
                    s.startColor =
                        (ParticleSystem.MinMaxGradient)Ctx.Deps.Colors.TransportDemandUnsatisfiedColor;
                    animationTween = transform
                        .DOShakePosition(0.5f, 10, 10, 90, false)
                        .OnKill(() => { animationTween = null; })
                        .Play();
                    // The shake always plays, but no sound plays on the first handled status.
                    if (!statusAnimationPlayedOnce) break;

                    // A reveal from NonDisclosed plays the disclosure effects instead of the
                    // unsatisfied sound.
                    if (previousStatus == TransportDemandStatus.NonDisclosed)
                    {
                        justDisclosedParticles.Play();
                        disclosedSound.Play();
                        break;
                    }

                    unsatisfiedSound.Play();
                    break;
                case TransportDemandStatus.FulfillingItineraryPlanned:
                    s.startColor =
                        (ParticleSystem.MinMaxGradient)Ctx.Deps.Colors.TransportDemandFulfillingColor;
                    // Only a reveal after the first handled status gets disclosure effects. Other
                    // changes only recolour the particles.
                    if (previousStatus != TransportDemandStatus.NonDisclosed || !statusAnimationPlayedOnce) break;
                    justDisclosedParticles.Play();
                    disclosedSound.Play();
                    break;
                case TransportDemandStatus.NonDisclosed:
                    break;
                default:
                    // Any status value not listed above throws.
                    throw new ArgumentOutOfRangeException();
            }

            if (demandIconPlaceable.Status != TransportDemandStatus.NonDisclosed)
            {
                // Checking isPlaying keeps an already playing system from restarting.
                if(!stateParticles.isPlaying) stateParticles.Play();
            }

            previousStatus = demandIconPlaceable.Status;
            // Statuses seen while demands are initializing stay silent. Later changes get full
            // effects.
            if (!Ctx.Deps.TransportDemandsController.Initializing) statusAnimationPlayedOnce = true;
        }
    }
}
