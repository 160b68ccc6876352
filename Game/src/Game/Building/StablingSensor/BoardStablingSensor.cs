/*
 * Board-side view of a stabling sensor. Unless shown as a ghost, it tints its sprite with the
 * current colour. It uses a sensor offset of -29 on the vertical axis, and configuring it opens
 * the rule configuration view for its model sensor.
 */
using Game.Board;
using Game.Context;
using Game.Building.StablingSensor.FocusView;
using UnityEngine;

namespace Game.Building.StablingSensor {
    public class BoardStablingSensor : Board.BoardTrackAccessory {
        
        private StablingSensor StablingSensor => (StablingSensor) TrackAccessory;

        public override float SensorYOffset => -29f;

        public override void Refresh() {
            base.Refresh();
            // Ghost previews keep the colour the base refresh gave them, so only placed sensors
            // get the state colour.
            if (State != VisualState.Ghost) { SpriteRenderer.color = CurrentColor; }
        }

        public override bool OnConfigureAction() {
            Ctx.Deps.FocusViewController.ShowView(new StablingSensorConfigurationFocusView(), this.StablingSensor);
            return true;
        }
    }
}
