/*
 * Card that edits one shunting rule. It shows the rule's stations in two columns, its command
 * queue, its signal, its visit trigger and its train composition, and it forwards each button and
 * checkbox to its ShuntingRulePlaceable. SetPlaceable must run first, because every other method
 * reads that placeable and SetPlaceable also places the queue. Refresh rebuilds the station list
 * and labels. Update re-syncs the border and checkboxes every frame and stretches the dotted
 * connector from the rule's point to the card.
 */
using Game.Board;
using Game.Context;
using Game.Railroad;
using Game.FocusViews.RoutingSensor;
using Game.Placeables.Items;
using Game.FocusViews.Common;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Game.Shunting;
using ShuntingRule = Game.Building.ShuntingSensor.ShuntingSensor.ShuntingRule;

namespace Game.Building.ShuntingSensor.FocusView
{
	public class ShuntingRuleView : MovableBoardPlaceable, IPointerEnterHandler, IPointerExitHandler
	{		
		[SerializeField]
		private DottedLineRenderer dottedLineRenderer;

		[SerializeField]
		private RouteStationView routeStationView;

		[SerializeField]
		private GameObject editQueueButton;

		[SerializeField]
		private GameObject queueHolder;

		[SerializeField]
		private Transform stationHolderLeft;
		
		[SerializeField]
		private Transform stationHolderRight;

		[SerializeField]
		private TextMeshProUGUI noCommandsLabel;
				
		[Header("Station visits section")]
		[SerializeField]
		private TextMeshProUGUI allStationsLabel;
		
		[SerializeField]
		private ToggleButton addStationsButton;

		[SerializeField]
		private TextMeshProUGUI selectStationsLabel;
		
		[SerializeField]
		private GameObject triggeredBySection;
		
		[SerializeField]
		private CustomCheckbox nextVisitToggle;
		
		[SerializeField]
		private CustomCheckbox inRemainingVisitsToggle;
		
		[Header("Composition section")]
		[SerializeField]
		private CustomCheckbox compositionAny;

		[SerializeField]
		private CustomCheckbox compositionFront;

		[SerializeField]
		private CustomCheckbox compositionBack;

		[SerializeField]
		private CustomCheckbox compositionBoth;
		
		[SerializeField]
		private TextMeshProUGUI signalSelector;

		[SerializeField]
		private Image border;
		
		/// <summary>
		/// Alternates between the left and right holders, so stations fill the two columns in turn.
		/// </summary>
		private bool addingLeft = true;

		/// <summary>
		/// Connector endpoints: index 0 is the rule's connector point, set in Refresh, and index 1
		/// follows this view's position in Update.
		/// </summary>
		private readonly Vector3[] connectorPoints = new Vector3[2];

		private ShuntingRulePlaceable placeable;

		/// <summary>
		/// Border colour from the prefab, captured in Awake and used when the rule is valid and not
		/// highlighted.
		/// </summary>
		private Color initialBorderColor;

		public GameObject EditQueueButton => editQueueButton;
		
		public ToggleButton AddStationsButton => addStationsButton;
		
		public CustomCheckbox CompositionFront => compositionFront;
		
		protected override void Awake()
		{
			base.Awake();
			initialBorderColor = border.color;
		}
		
		public override void SetPlaceable(Game.Placeables.IPlaceable placeable)
		{
			base.SetPlaceable(placeable);
			this.placeable = placeable as ShuntingRulePlaceable;
			// Places the rule's command queue 50 units above and 25 units to the right of this
			// view, passing queueHolder as its holder.
			Game.Context.Ctx.Deps.PlaceableController.PlaceCoroutine(this.placeable.trainCommandQueuePlaceable, transform.position + Vector3.up * 50 + Vector3.right * 25, queueHolder);
		}

		private void Update()
		{
			connectorPoints[1] = transform.position;
			dottedLineRenderer.UpdatePositions(connectorPoints);
						
			// Highlight takes priority over validity: a hovered rule is highlighted even when
			// invalid, and only a valid, unhovered rule keeps its original border.
			border.color = placeable.Highlighted ? Ctx.Deps.Colors.HighlightedColor : placeable.IsRuleValid ? initialBorderColor : Ctx.Deps.Colors.ContentErrorColor;
			
			// The without-notify setters mirror the placeable's state every frame without
			// re-firing the checkbox callbacks that write to it.
			nextVisitToggle.SetIsOnWithoutNotify(placeable.TriggeredByNextVisit);
			inRemainingVisitsToggle.SetIsOnWithoutNotify(placeable.TriggeredByRemainingVisits);
			
			compositionAny.SetIsOnWithoutNotify(placeable.CompositionAny);
			compositionBoth.SetIsOnWithoutNotify(placeable.CompositionBoth);
			compositionFront.SetIsOnWithoutNotify(placeable.CompositionFront);
			compositionBack.SetIsOnWithoutNotify(placeable.CompositionBack);
		}

		public override void Refresh()
		{
			placeable.trainCommandQueuePlaceable.Refresh();
			selectStationsLabel.gameObject.SetActiveWithCheck(placeable.AddingStations);
		
			signalSelector.text = placeable.Signal?.FriendlyName;

			connectorPoints[0] = GameBoard.ScalePoint(placeable.ConnectorPoint);
			// Zeroed here and set from this view's position on the next Update.
			connectorPoints[1] = Vector3.zero;
			
			// Old station views are destroyed before new ones are instantiated. Unity's Destroy
			// takes effect at the end of the frame, so old and new views briefly coexist.
			foreach (Transform child in stationHolderLeft)
			{
				Destroy(child.gameObject);
			}

			foreach (Transform child in stationHolderRight)
			{
				Destroy(child.gameObject);
			}

			addStationsButton.SetIsOnWithoutNotify(placeable.AddingStations);
			selectStationsLabel.gameObject.SetActiveWithCheck(placeable.AddingStations);
			noCommandsLabel.gameObject.SetActiveWithCheck(placeable.EmptyQueue);
		
			// An empty station list shows the all-stations label in place of the visit trigger
			// section.
			allStationsLabel.gameObject.SetActiveWithCheck(placeable.Stations.Count == 0);
			triggeredBySection.SetActiveWithCheck(placeable.Stations.Count != 0);

			// The reset makes the first station always land on the left; for example, three
			// stations go left, right, left.
			addingLeft = true;
			foreach (Station station in placeable.Stations)
			{
				var routeView = Instantiate(routeStationView, addingLeft ? stationHolderLeft : stationHolderRight);
				routeView.SetStation(station, OnRemoveStationClicked, null, true, false);
				
				addingLeft = !addingLeft;
			}
		}
		
		private void OnRemoveStationClicked(Station station)
		{
			placeable.RemoveStation(station);
		}

		public void EditQueueClicked()
		{
			placeable.EditQueue();
		}

		public void AddStationsClicked()
		{
			placeable.StartAddingStations();
		}
		
		public void RemoveRuleClicked()
		{
			placeable.RemoveRule();
		}
		
		public void SetTriggeredByNextVisit() {
			placeable.TriggeredByNextVisit = true;
		}
		
		public void SetTriggeredByRemainingVisits() {
			placeable.TriggeredByRemainingVisits = true;
		}
		
		/// <summary>
		/// Maps the clicked checkbox to its composition; a checkbox that matches none of them is
		/// ignored.
		/// </summary>
		public void OnCompositionChanged(CustomCheckbox checkbox)
		{
			if (checkbox == compositionAny)
			{
				placeable.CompositionSet(ShuntingRule.ShuntingRuleComposition.Any);
				return;
			}
			if (checkbox == compositionBoth)
			{
				placeable.CompositionSet(ShuntingRule.ShuntingRuleComposition.LocoBoth);
				return;
			}
			if (checkbox == compositionFront)
			{
				placeable.CompositionSet(ShuntingRule.ShuntingRuleComposition.LocoFront);
				return;
			}
			if (checkbox == compositionBack)
			{
				placeable.CompositionSet(ShuntingRule.ShuntingRuleComposition.LocoBack);
			}
		}
		
		/// <summary>
		/// Hovering sets the placeable's highlight flag, which Update turns into the highlighted
		/// border colour.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			placeable.Highlighted = true;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			placeable.Highlighted = false;
		}
	}
}
