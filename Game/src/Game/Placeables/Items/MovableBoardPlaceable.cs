/*
 * Board component that can be dragged within the screen plane once a placeable is attached. Each
 * drag event moves it by the pointer delta, converting between world and screen space through the
 * main camera.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Placeables.Items
{
    public class MovableBoardPlaceable : BoardPlaceable, IDragHandler
    {
        /// <summary>
        /// Cached in Awake; it is null when the transform is not a RectTransform.
        /// </summary>
        protected RectTransform RectTransform { get; private set; }
        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // Dragging is enabled only after a placeable has been attached.
            DragEnabled = true;
        }

        /// <summary>
        /// Called when the script instance is being loaded.
        /// </summary>
        protected virtual void Awake()
        {
            if (RectTransform == null)
            {
                RectTransform = transform as RectTransform;
            }
        }

        public bool DragEnabled = false;

        /// <summary>
        /// Called when dragging happens
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!DragEnabled)
                return;
            // Example: an object at screen point (100, 200) dragged by (5, -3) moves to (105,
            // 197).
            Vector2 position = Ctx.Deps.MainCamera.WorldToScreenPoint(RectTransform.position);
            position += eventData.delta;

            var worldCoordinates = Ctx.Deps.MainCamera.ScreenToWorldPoint(position);
            // Converting a Vector2 gives z 0, so the original depth is restored after the
            // conversion back to world space.
            worldCoordinates.z = RectTransform.position.z;
            
            RectTransform.position = worldCoordinates;
        }
    }
}
