/*
 * Panel model behind the sensor configuration view: it turns sensor state into flags the view
 * reads, such as whether a signal selector or warning is shown, and passes the player's edits back
 * to the sensor. A new signal, a change of shown train type and three of the copy-paste callbacks
 * all end by invoking the recreate handler supplied by the focus view, which rebuilds the
 * destinations.
 */
using System;
using Game.Building.Placeable;
using Game.Contract;
using Game.FocusViews;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UnityEngine;

namespace Game.Building.RoutingSensor.FocusView
{
	public class RoutingSensorConfigurationPlaceable : TrackAccessoryConfigurationPlaceable, IFocusViewCollisionDynamicPlaceable,
		ISavedPositionPlaceable
	{
		public readonly RoutingSensor RoutingSensor;

		private readonly Action recreateViewHandler;
		private readonly Action<TrainType?> trainTypeChangedHandler;

		public override bool UsingCanvas
		{
			get { return true; }
		}

		public bool ShowSignalSelector
		{
			get { return !RoutingSensor.AreSignalsImplicit; }
		}

		/// <summary>
		/// Null when signals are implicit, so the selector shows no node in that case.
		/// </summary>
		public Semaphore Signal
		{
			get { return RoutingSensor.AreSignalsImplicit ? null : RoutingSensor.Semaphore; }
		}

		/// <summary>
		/// True when no explicit signal is needed or one is set; ShouldStartSelectSignal is exactly
		/// its negation.
		/// </summary>
		public bool AllSelected
		{
			get { return RoutingSensor.AreSignalsImplicit || RoutingSensor.Semaphore != null; }
		}

		public bool NoAutoSignal
		{
			get { return !RoutingSensor.AreSignalsOk(); }
		}

		public bool ShouldStartSelectSignal
		{
			get { return !RoutingSensor.AreSignalsImplicit && RoutingSensor.Semaphore == null; }
		}

		public TrainType? TrainType { get; private set; }

		public bool IsAdvancedSensor
		{
			get { return Context.Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.AdvancedRoutingSensor); }
		}

		public string KeyForPositionCache
		{
			get { return RoutingSensor.Name + "_config"; }
		}

		public Node NodeForPositionCache
		{
			get { return RoutingSensor; }
		}

		/// <summary>
		/// The sensor counts as unidirectional whenever it has a TowardsPoint.
		/// </summary>
		public bool IsactingUnidirectionally => RoutingSensor.TowardsPoint != null;

		public RoutingSensorConfigurationPlaceable(RoutingSensor routingSensor, Action recreateViewHandler,
			Action<TrainType?> trainTypeChangedHandler
		) : base(routingSensor,
			"Assets/Prefabs/Placeables/Focus Views/Routing Sensor/Routing Sensor Configuration View.prefab")
		{
			RoutingSensor = routingSensor;
			this.recreateViewHandler = recreateViewHandler;
			this.trainTypeChangedHandler = trainTypeChangedHandler;
		}

		public void SignalSelected(Semaphore node)
		{
			// Ignored until the board object has loaded; otherwise it stores the semaphore,
			// refreshes the panel and rebuilds the focus view.
			if (BoardPlaceable == null) return;

			RoutingSensor.Semaphore = node;
			BoardPlaceable.Refresh();
			recreateViewHandler?.Invoke();
		}

		protected override void OnBoardObjectLoaded(BoardPlaceable boardPlaceable)
		{
			base.OnBoardObjectLoaded(boardPlaceable);
			var copyPasteButtons =
				boardPlaceable.GetComponentInChildren<FocusViews.Common.CopyPasteButtonsView>();
			if (copyPasteButtons == null) return;

			// The first callback does nothing; each of the other three rebuilds the focus view.
			copyPasteButtons.RegisterCallbacks(() => { }, () =>
			{
				recreateViewHandler?.Invoke();
			}, () =>
			{
				recreateViewHandler?.Invoke();
			}, () =>
			{
				recreateViewHandler?.Invoke();
			});
		}

		public void ShownTrainTypeChanged(TrainType? trainType)
		{
			// Order matters: the focus view receives the new train type before the rebuild, so the
			// rebuilt route panels use it.
			TrainType = trainType;
			trainTypeChangedHandler?.Invoke(TrainType);
			recreateViewHandler?.Invoke();
		}
	}
}
