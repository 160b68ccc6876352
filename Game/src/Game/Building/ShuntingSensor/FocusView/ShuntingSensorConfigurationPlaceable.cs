/*
 * Placeable for a shunting sensor's configuration view. It is built from the sensor and a callback
 * that makes the focus view recreate its contents. It draws on a canvas and caches its position
 * under the sensor node's name plus "_config".
 */
using System;
using Game.FocusViews;
using Game.Placeables;
using Game.Building.Placeable;
using Game.Placeables.Items;
using Game.FocusViews.Common;

namespace Game.Building.ShuntingSensor.FocusView
{
	public class ShuntingSensorConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
	{
		private readonly Action recreateViewHandler;
		
		public ShuntingSensorConfigurationPlaceable(Game.Building.ShuntingSensor.ShuntingSensor shuntingSensor, Action recreateViewHandler): base(shuntingSensor, "Assets/Prefabs/Placeables/Focus Views/Shunting Sensor/Shunting Sensor Configuration View.prefab") 
		{
			this.recreateViewHandler = recreateViewHandler;
			ShuntingSensor = shuntingSensor;
		}
		
		protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
		{
			base.OnBoardObjectLoaded(boardPlaceable);
			
			var copyPasteView = boardPlaceable.GetComponentInChildren<CopyPasteButtonsView>();

			if (copyPasteView != null)
			{
				// The first copy-paste callback does nothing. The other three recreate the view,
				// so the shown rules match the sensor after those actions.
				copyPasteView.RegisterCallbacks(() => {}, () => {recreateViewHandler?.Invoke();}, () => {recreateViewHandler?.Invoke();}, () => {recreateViewHandler?.Invoke();});
			}
		}
		
		public Game.Building.ShuntingSensor.ShuntingSensor ShuntingSensor { get; private set; }
		
		public override bool UsingCanvas => true;
		public string KeyForPositionCache => NodeForPositionCache.Name + "_config";
		public Game.Railroad.Node NodeForPositionCache => ShuntingSensor;
		
		public void AddRule()
		{
			
		}
	}
}
