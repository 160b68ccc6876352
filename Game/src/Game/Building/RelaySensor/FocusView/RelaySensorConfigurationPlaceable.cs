/*
 * Model of the relay sensor configuration panel. It turns the sensor's signal state into flags the
 * panel's view reads. It also passes a chosen signal back to the sensor and rebuilds the focus
 * view overlay when the signal changes or the copy-paste buttons are used.
 */
using System;
using Game.Building.Placeable;
using Game.FocusViews;
using Game.FocusViews.Common;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;

namespace Game.Building.RelaySensor.FocusView
{
	public class RelaySensorConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, IFocusViewCollisionDynamicPlaceable, ISavedPositionPlaceable
	{
		public readonly RelaySensor RelaySensor;
		private readonly Action recreateViewHandler;
		
		public override bool UsingCanvas => true;
		
		/// <summary>
		/// The signal selector appears only when signals are not implied by an AutoBlock.
		/// </summary>
		public bool ShowSignalSelector => !RelaySensor.AreSignalsImplicit;

		/// <summary>
		/// Null when signals are implicit, so the selector shows nothing in that case.
		/// </summary>
		public Semaphore Signal => !RelaySensor.AreSignalsImplicit ? RelaySensor.Semaphore : null;
		
		/// <summary>
		/// Complete when signals are implicit or a semaphore has been chosen.
		/// </summary>
		public bool AllSelected => RelaySensor.AreSignalsImplicit || RelaySensor.Semaphore is not null;

		public bool NoAutoSignal => !RelaySensor.AreSignalsOk();

		/// <summary>
		/// True when a signal is needed but none is chosen yet; the view then starts selection at
		/// once.
		/// </summary>
		public bool ShouldStartSelectSignal => !RelaySensor.AreSignalsImplicit && RelaySensor.Semaphore is null;

		/// <summary>
		/// Position cache key is the sensor's name with "_config" appended, so it is per sensor.
		/// </summary>
		public string KeyForPositionCache => RelaySensor.Name + "_config";
		public Node NodeForPositionCache => RelaySensor;
		public bool IsactingUnidirectionally => RelaySensor.TowardsPoint is not null;
		
		public RelaySensorConfigurationPlaceable(RelaySensor relaySensor, Action recreateViewHandler) : base(relaySensor, "Assets/Prefabs/Building/RelaySensor/Relay Sensor Configuration View.prefab")
		{
			RelaySensor = relaySensor;
			this.recreateViewHandler = recreateViewHandler;
		}

		public void SignalSelected(Semaphore node)
		{
			// Ignored until the board view has loaded.
			if (BoardPlaceable == null) return;

			RelaySensor.Semaphore = node;
			BoardPlaceable.Refresh();
			// The available routes depend on the semaphore, so the overlay is rebuilt.
			recreateViewHandler?.Invoke();
		}
		
		protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
		{
			base.OnBoardObjectLoaded(boardPlaceable);
			
			CopyPasteButtonsView copyPasteButtonsView = boardPlaceable.GetComponentInChildren<CopyPasteButtonsView>();
			
			if (copyPasteButtonsView == null) return;

			// The first callback does nothing; each of the other three rebuilds the overlay.
			copyPasteButtonsView.RegisterCallbacks(
				() => { },
				() => recreateViewHandler?.Invoke(),
				() => recreateViewHandler?.Invoke(),
				() => recreateViewHandler?.Invoke());
		}
	}
}
