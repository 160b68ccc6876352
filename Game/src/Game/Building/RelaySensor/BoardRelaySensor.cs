/*
 * Draws a relay sensor on the board: it tints the sprite with the current color unless it is a
 * ghost, and its configure action opens the relay sensor configuration focus view.
 */
using Game.Board;
using Game.Board.Sensor;
using Game.Building.RelaySensor.FocusView;
using Game.Context;

namespace Game.Building.RelaySensor
{
	public class BoardRelaySensor : BoardAutoSignalSensor
	{
		public new RelaySensor RelaySensor => (RelaySensor) TrackAccessory;

		public override float SensorYOffset => 29;

		public override void Refresh()
		{
			base.Refresh();
			
			if (State != VisualState.Ghost)
				SpriteRenderer.color = CurrentColor;
		}

		public override bool OnConfigureAction()
		{
			Ctx.Deps.FocusViewController.ShowView(new RelaySensorConfigurationFocusView(), RelaySensor);
			return true;
		}
	}
}
