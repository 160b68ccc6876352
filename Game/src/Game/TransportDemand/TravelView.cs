/*
 * Renders one travel icon and keeps it attached to its TravelPlaceable. Each frame it moves the
 * icon to the placeable's anchor plus its group offset, gliding there when the group expands or
 * collapses, and copies the icon glyph, colour and sorting order. Hovering opens a detail panel
 * and highlights the demand, and any empty primary, secondary or middle click closes it as if the
 * pointer had left. FadeOut plays the closing animation, after which these per-frame appearance
 * updates stop.
 */
using DG.Tweening;
using Game.Context;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.TransportDemand
{
    using Time = UnityEngine.Time;

    public class TravelView : BoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private TMP_Text travelIcon;

        [SerializeField]
        private MeshRenderer travelIconRenderer;

        private TravelPlaceable travelPlaceable;

        private TravelDetailPlaceable detailPlaceable;

        private const float iconHeight = 40;
        
        private Vector3 lastPlacingPosition;
        
        private const float iconMoveSpeed = 15;
        
        private Sequence fadeOutSequence;

        private bool updateHalted;

        private GameIconSpawnJuice gameIconSpawnJuice;

        private bool lastStackedState;

        private Vector3 PanelPosition => transform.position + new Vector3(0, -2.5f, 0);

        /// <summary>
        /// Empty clicks anywhere are routed to OnPointerExit so that an open detail panel does not
        /// stay stuck; Destroy removes these subscriptions.
        /// </summary>
        private void Awake()
        {
            gameIconSpawnJuice = GetComponent<GameIconSpawnJuice>();
            Ctx.Deps.EventManager.EmptyPrimaryAction += OnEmptyAction;
            Ctx.Deps.EventManager.EmptySecondaryAction += OnEmptyAction;
            Ctx.Deps.EventManager.EmptyMiddleAction += OnEmptyAction;
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);

            travelPlaceable = (TravelPlaceable)placeable;
            gameIconSpawnJuice.PlaySpawnAnimation();

            // The group's expansion state is recorded here so that Update animates only later
            // changes.
            lastStackedState = travelPlaceable.Group is {Expanded: true};
        }

        private void Update()
        {
            if (travelPlaceable == null)
            {
                return;
            }

            var myTransform = transform;

            // Update position
            if (lastPlacingPosition != travelPlaceable.PlacingPosition)
            {
                travelPlaceable.UpdateOffset();
                lastPlacingPosition = travelPlaceable.PlacingPosition;
                myTransform.position = lastPlacingPosition;
            }

            // On an expansion change the icon glides 15 × deltaTime of the remaining gap per
            // frame, about a quarter at 60 fps, so a gap of 40 closes by 10. Once within 1 unit it
            // snaps, and while no change is pending it tracks the anchor directly.
            if (lastStackedState != travelPlaceable.Group?.Expanded)
            {
                var myPosition = myTransform.position;
                var destination = travelPlaceable.PlacingPosition + travelPlaceable.OffsetInGroup;
                var distance = (myPosition - destination).magnitude;

                if (distance > 1)
                {
                    lastStackedState = travelPlaceable.Group.Expanded;
                    myTransform.position = Vector3.Lerp(myPosition, destination, iconMoveSpeed * Time.deltaTime);
                }
                else
                {
                    myTransform.position = travelPlaceable.PlacingPosition + travelPlaceable.OffsetInGroup;
                }
            }
            else
            {
                myTransform.position = travelPlaceable.PlacingPosition + travelPlaceable.OffsetInGroup;
            }

            // Once a fade starts, the glyph, colour and sorting are refreshed for one last frame
            // and then frozen; the position code above keeps running.
            if (updateHalted || fadeOutSequence != null && fadeOutSequence.IsPlaying())
            {
                if (updateHalted)
                {
                    return;
                }

                updateHalted = true;
            }

            travelIcon.text = travelPlaceable.ShownIcon;
            travelIcon.color = travelPlaceable.IconColor;
            travelIconRenderer.sortingOrder = travelPlaceable.SortingOrder + travelPlaceable.SortingOrderByIndexInGroup;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.EmptyPrimaryAction -= OnEmptyAction;
            Ctx.Deps.EventManager.EmptySecondaryAction -= OnEmptyAction;
            Ctx.Deps.EventManager.EmptyMiddleAction -= OnEmptyAction;

            fadeOutSequence?.Kill();
            ClearDetailPanel();
            base.Destroy();
        }

        private void OnEmptyAction()
        {
            OnPointerExit(null);
        }

        /// <summary>
        /// A detail panel is created only if none is open. It sits 2.5 below the icon and then
        /// iconHeight (40) higher, which puts it 37.5 above the icon.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            travelPlaceable.PointerEntered();

            if (detailPlaceable == null)
            {
                var detailPosition = new Vector3(PanelPosition.x, PanelPosition.y + iconHeight, PanelPosition.z);

                detailPlaceable = new TravelDetailPlaceable(travelPlaceable.Travel, detailPosition);
                Ctx.Deps.PlaceableController.PlaceCoroutine(detailPlaceable);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            travelPlaceable.PointerExited();
            ClearDetailPanel();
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
        /// Both animations start at 3.5 s and fade the glyph from 4 s over 1 s, so they end at 5 s
        /// to match Destroy(5f). An unsatisfied travel shakes, while any other status gets a scale
        /// punch.
        /// </summary>
        public void FadeOut()
        {
            if (travelPlaceable.Travel.Status == TransportDemandStatus.Unsatisfied)
            {
                fadeOutSequence = DOTween.Sequence()
                    .Insert(3.5f, transform.DOShakePosition(1.5f, 5, 10, 90, false, true))
                    .Insert(4, travelIcon.DOFade(0, 1))
                    .OnKill(() => fadeOutSequence = null)
                    .Play();
                return;
            }

            fadeOutSequence = DOTween.Sequence()
                .Insert(3.5f, transform.DOPunchScale(Vector3.one * 1.1f, 1, 2))
                .Insert(4, travelIcon.DOFade(0, 1))
                .OnKill(() => fadeOutSequence = null)
                .Play();
        }
    }
}
