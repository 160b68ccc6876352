/*
 * Unity component that draws the routing sensor panel: SetPlaceable binds it to a
 * RoutingSensorConfigurationPlaceable and sets up the widgets, Refresh updates the labels and
 * signal selector, and two UI handlers send signal and dropdown changes back to the placeable. The
 * dropdown index and train type are mapped both ways by the same table: 0 none (base
 * configuration), 1 COMMUTER, 2 FREIGHT, 3 IC, 4 URBAN, 5 REG.
 */
using Game.Automation;
using Game.Contract;
using System;
using Game.FocusViews.Placeables.Configuration;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using TMPro;
using UnityEngine;

namespace Game.Building.RoutingSensor.FocusView
{
	public class RoutingSensorConfigurationView : MovableBoardPlaceable
	{
		[SerializeField] private GameObject SignalSelectorHolder;
		[SerializeField] private SelectObject signalSelector;
		[SerializeField] private GameObject EditDropdownHolder;
		[SerializeField] private TMP_Dropdown RoutingSensorAdvancedDropdown;
		[SerializeField] private TextMeshProUGUI allSelectedLabel;
		[SerializeField] private TextMeshProUGUI noAutoSignalLabel;
		[SerializeField] private TextMeshProUGUI actingUnidirectionallyLabel;
		[SerializeField] private TextMeshProUGUI actingBidirectionallyLabel;
		[SerializeField] private NodeConfigurationView nodeConfigurationView;

		private RoutingSensorConfigurationPlaceable routingSensorConfigurationPlaceable;

		public SelectObject SignalSelector => signalSelector;

		public override void SetPlaceable(IPlaceable placeable)
		{
			base.SetPlaceable(placeable);
			// The cast throws if any other placeable type is passed in.
			routingSensorConfigurationPlaceable = (RoutingSensorConfigurationPlaceable) placeable;
			nodeConfigurationView.SetNode(routingSensorConfigurationPlaceable.RoutingSensor);
			SignalSelectorHolder.SetActiveWithCheck(routingSensorConfigurationPlaceable.ShowSignalSelector);
			signalSelector.OnNodeSelected(routingSensorConfigurationPlaceable.Signal, false);

			// Signal selection starts at once when an explicit signal is required and none is set.
			if (routingSensorConfigurationPlaceable.ShouldStartSelectSignal) signalSelector.Select();
			
			EditDropdownHolder.gameObject.SetActiveWithCheck(
				routingSensorConfigurationPlaceable.IsAdvancedSensor);

			// An unmapped train type throws here, while the reverse mapping turns an unknown index
			// into null.
			var value = routingSensorConfigurationPlaceable.TrainType switch
			{
				null => 0,
				Contract.TrainType.COMMUTER => 1,
				Contract.TrainType.FREIGHT => 2,
				Contract.TrainType.IC => 3,
				Contract.TrainType.URBAN => 4,
				Contract.TrainType.REG => 5,
				_ => throw new ArgumentOutOfRangeException()
			};

			// SetValueWithoutNotify keeps this initial value from raising the dropdown's change
			// event.
			RoutingSensorAdvancedDropdown.SetValueWithoutNotify(value);
		}

		public override void Refresh()
		{
			// The missing-signal label shows when a required signal is unset; the auto-signal
			// warning shows only once all is selected; exactly one of the two direction labels is
			// visible.
			allSelectedLabel.gameObject.SetActiveWithCheck(!routingSensorConfigurationPlaceable.AllSelected);
			noAutoSignalLabel.gameObject.SetActiveWithCheck(routingSensorConfigurationPlaceable.AllSelected &&
			                                                routingSensorConfigurationPlaceable.NoAutoSignal);
			actingUnidirectionallyLabel.gameObject.SetActiveWithCheck(routingSensorConfigurationPlaceable.IsactingUnidirectionally);
			actingBidirectionallyLabel.gameObject.SetActiveWithCheck(!routingSensorConfigurationPlaceable.IsactingUnidirectionally);

			// The selector is updated only when it disagrees with the placeable's signal.
			if (signalSelector.SelectedNode != routingSensorConfigurationPlaceable.Signal)
			{
				signalSelector.OnNodeSelected(routingSensorConfigurationPlaceable.Signal, false);
			}
		}

		public void SignalSelected()
		{
			routingSensorConfigurationPlaceable.SignalSelected((Railroad.Semaphore) signalSelector.SelectedNode);
		}

		public void RoutingSensorConfigDropdownChanged()
		{
			TrainType? value = RoutingSensorAdvancedDropdown.value switch
			{
				0 => null,
				1 => TrainType.COMMUTER,
				2 => TrainType.FREIGHT,
				3 => TrainType.IC,
				4 => TrainType.URBAN,
				5 => TrainType.REG,
				_ => null
			};
			routingSensorConfigurationPlaceable.ShownTrainTypeChanged(value);
		}
	}
}
