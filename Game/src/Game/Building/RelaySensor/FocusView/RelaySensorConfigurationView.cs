/*
 * Canvas view of the relay sensor configuration panel. SetPlaceable binds the node configuration,
 * sets up the signal selector and starts selection when a signal is still missing. Refresh shows
 * the labels that match the placeable's flags and re-syncs the selector when the signal changed
 * elsewhere.
 */
using Game.Placeables.Items;
using TMPro;
using UnityEngine;
using Game.Automation;
using Game.FocusViews.Placeables.Configuration;
using Game.Railroad;

namespace Game.Building.RelaySensor.FocusView
{
	public class RelaySensorConfigurationView : MovableBoardPlaceable
	{
		public SelectObject SignalSelector => signalSelector;
		
		[SerializeField] private GameObject SignalSelectorHolder;
		[SerializeField] private SelectObject signalSelector;
		[SerializeField] private TextMeshProUGUI allSelectedLabel;
		[SerializeField] private TextMeshProUGUI noAutoSignalLabel;
		[SerializeField] private TextMeshProUGUI actingUnidirectionallyLabel;
		[SerializeField] private TextMeshProUGUI actingBidirectionallyLabel;
		[SerializeField] private NodeConfigurationView nodeConfigurationView;

		private RelaySensorConfigurationPlaceable relaySensorConfigurationPlaceable;
		
		public override void SetPlaceable(Placeables.IPlaceable placeable)
		{
			base.SetPlaceable(placeable);
			
			relaySensorConfigurationPlaceable = (RelaySensorConfigurationPlaceable) placeable;
			
			nodeConfigurationView.SetNode(relaySensorConfigurationPlaceable.RelaySensor);
			
			// Hidden when signals are implicit.
			SignalSelectorHolder.SetActiveWithCheck(relaySensorConfigurationPlaceable.ShowSignalSelector);
			
			// Seeds the selector with the current signal, which may be null.
			signalSelector.OnNodeSelected(relaySensorConfigurationPlaceable.Signal);

			if (relaySensorConfigurationPlaceable.ShouldStartSelectSignal)
				signalSelector.Select();
		}

		public override void Refresh()
		{
			// This label is shown while the signal choice is incomplete, despite its name.
			allSelectedLabel.gameObject.SetActiveWithCheck(!relaySensorConfigurationPlaceable.AllSelected);
			// Shown only once signals are chosen but do not pass AreSignalsOk.
			noAutoSignalLabel.gameObject.SetActive(relaySensorConfigurationPlaceable.AllSelected && relaySensorConfigurationPlaceable.NoAutoSignal);
			// Exactly one of these two labels is active, depending on whether TowardsPoint is set.
			actingUnidirectionallyLabel.gameObject.SetActiveWithCheck(relaySensorConfigurationPlaceable.IsactingUnidirectionally);
			actingBidirectionallyLabel.gameObject.SetActiveWithCheck(!relaySensorConfigurationPlaceable.IsactingUnidirectionally);

			// Only pushes the signal when it differs, so the selector is not reset on every
			// refresh.
			if(signalSelector.SelectedNode != relaySensorConfigurationPlaceable.Signal)
				signalSelector.OnNodeSelected(relaySensorConfigurationPlaceable.Signal);
		}

		public void SignalSelected()
		{
			// Assumes the selector only yields semaphores; any other node type throws on the cast.
			relaySensorConfigurationPlaceable.SignalSelected((Semaphore) signalSelector.SelectedNode);
		}
	}
}
