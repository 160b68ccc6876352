/*
 * Board view for the sensor's configuration. When it receives its placeable, it binds the node
 * configuration view to the sensor, and it forwards add-rule clicks to the placeable.
 */
using Game.Context;
using Game.FocusViews.Placeables.Configuration;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.ShuntingSensor.FocusView
{
	public class ShuntingSensorConfigurationView : MovableBoardPlaceable
	{
		private ShuntingSensorConfigurationPlaceable placeable;

		[SerializeField]
		private NodeConfigurationView nodeConfigurationView;

		public override void SetPlaceable(IPlaceable placeable)
		{
			base.SetPlaceable(placeable);
			this.placeable = placeable as ShuntingSensorConfigurationPlaceable;
			nodeConfigurationView.SetNode(this.placeable.ShuntingSensor);
		}

		/// <summary>
		/// SetPlaceable must run first, because this handler reads the placeable cached there.
		/// </summary>
		public void AddRuleClicked()
		{
			placeable.AddRule();
		}
	}
}
