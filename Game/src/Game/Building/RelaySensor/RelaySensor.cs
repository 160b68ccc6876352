/*
 * Relay sensor node model: an auto-signal sensor that, when a train triggers it, creates a path
 * from one of its semaphores to a chosen destination connection (RelayTo). It validates that
 * choice against the possible destinations. It also saves and pastes the choice through
 * SavedRelaySensorState.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.Railroad.Sensor;
using UnityEngine;

namespace Game.Building.RelaySensor
{
	using AutoBlock = Game.Railroad.AutoBlock;

	public class RelaySensor : AutoSignalSensor, IContactAutomationHandler
	{
		[System.Serializable]
		public class SavedRailNetworkData : SavedRailNetworkData<RelaySensor>
		{
			public SavedRailNetworkData(RelaySensor relaySensor) : base(relaySensor)
			{
			}
			
			private SavedRailNetworkData()
			{
			}

			/// <summary>
			/// Rebuilds a fresh sensor from the saved grid point only; RelayTo travels separately
			/// in SavedRelaySensorState.
			/// </summary>
			public override Node Create() => new RelaySensor(gridPoint);
		}
		
		private Connection relayTo;
		
		/// <summary>
		/// Signals count as implicit when the sensor's section belongs to an AutoBlock connection.
		/// </summary>
		public override bool AreSignalsImplicit => BelongsTo?.Connection is AutoBlock;

		public override int ExecutionOrder => 64;

		public Connection RelayTo
		{
			get => relayTo;
			set
			{
				relayTo = value;
				// Every assignment, including null, rechecks the configuration.
				CheckConfiguration();
			}
		}

		public RelaySensor(Vector2 gridPoint, BoardRelaySensor boardRelaySensor = null) : base(gridPoint)
		{
			BoardNode = boardRelaySensor;
		}

		public override string GetNamePrefix() => "RelaySensor";

		public override ISavedRailNetworkData GetSavedRailNetworkData() =>
			new SavedRailNetworkData(this);
		
		public override ISavedNodeState GetSavedState() =>
			new SavedRelaySensorState(this);

		/// <summary>
		/// Returns false with no RelayTo, bad signals or an ineligible train; otherwise returns
		/// true only if a path from one of the semaphores to RelayTo was created.
		/// </summary>
		public bool TriggerContactAutomation(Train.Train train)
		{
			if (RelayTo is null)
				return false;
				
			if (!AreSignalsOk())
				return false;
				
			if (!IsTrainEligible(train))
				return false;

			return CreatePathFromOneOfSemaphores(RelayTo) is not null;
		}
		
		public override void ClearConfiguration()
		{
			RelayTo = null;
		}

		public override bool IsConfigurationValid()
		{
			if (!AreSignalsOk())
				return false;
				
			// In the editor, any RelayTo, even none, is accepted once the signals are OK.
			if (Ctx.Deps.CurrentMode == GameMode.Editor)
				return true;

			if (RelayTo is null)
				return false;

			// Outside the editor, RelayTo must be among the current possible destinations.
			return GetPossibleDestinations().Any(possibleDestination => RelayTo == possibleDestination);
		}

		public override void PasteConfig(ISavedNodeState savedState)
		{
			// Cleared first, so a saved state of another type leaves the sensor with no RelayTo.
			RelayTo = null;
			
			(savedState as SavedRelaySensorState)?.Load(this, Ctx.Deps.NodeRepository);
			CheckConfiguration();
			OnConfigurationPasted();
		}

		public override bool IsConfigTransferable(ISavedNodeState savedState) => savedState is SavedRelaySensorState;

		/// <summary>
		/// Pasting never spreads to neighbouring nodes.
		/// </summary>
		public override IEnumerable<Railroad.IConfigTransferable> NeighboursForConfigPaste() => Enumerable.Empty<Railroad.IConfigTransferable>();
	}
}
