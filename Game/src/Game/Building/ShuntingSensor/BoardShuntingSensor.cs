/*
 * Shows a shunting sensor on the board: after the shared accessory refresh it tints the sprite
 * with the current colour unless the view is a ghost preview, and configuring it opens the sensor
 * focus view for its model.
 */
using Game.Board;
using Game.Building.ShuntingSensor.FocusView;
using Game.Context;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Serialization;
using Utils;

namespace Game.Building.ShuntingSensor
{
    public class BoardShuntingSensor : BoardTrackAccessory
    {
        public ShuntingSensor ShuntingSensor => (ShuntingSensor) TrackAccessory;
        public override float SensorYOffset => -29;

        public override void Refresh()
        {
            base.Refresh();

            if (State != VisualState.Ghost)
                SpriteRenderer.color = CurrentColor;
        }
        
        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new ShuntingSensorFocusView(), ShuntingSensor);
            return true;
        }
    }
}
