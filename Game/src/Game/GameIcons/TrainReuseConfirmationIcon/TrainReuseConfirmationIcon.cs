/*
 * Each frame, this icon follows its TrainReuseConfirmationPlaceable's placing position and
 * repaints its background with the placeable's color. Hovering adds the shared hover adjustment on
 * top of that color.
 */
using Game.Context;
using Game.Train;
using UnityEngine;
using UnityEngine.EventSystems;
using Utils;

namespace Game.GameIcons.TrainReuseConfirmationIcon
{
    public class TrainReuseConfirmationIcon : GameIcon
    {
        private TrainReuseConfirmationPlaceable TrainReuseConfirmationPlaceable => Placeable as TrainReuseConfirmationPlaceable;

        protected override void Update()
        {
            base.Update();
            // The cast gives null until a placeable of this type is set. Returning here keeps
            // ShowVisually from reading Background off a null placeable.
            if(TrainReuseConfirmationPlaceable == null) return;
            transform.position = TrainReuseConfirmationPlaceable.PlacingPosition;
            ShowVisually();
        }

        protected override void ShowVisually()
        {
            base.ShowVisually();
            background.color = TrainReuseConfirmationPlaceable.Background;
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            background.color += Ctx.Deps.Colors.HoverColorAdjustment;
        }
    }
}
