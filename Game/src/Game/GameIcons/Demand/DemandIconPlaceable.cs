/*
 * Game icon for one transport demand, anchored beside a survey office. Its colours follow the
 * demand status and whether the office's station is active, and it joins a stacking group keyed by
 * origin station name. Hovering, or a sticky click, shows dotted connectors from origin to
 * destination and from the icon to the travelling passenger. The constructor subscribes six event
 * handlers that Destroy removes, and contract and schedule events are passed to
 * TransportDemandsController, which recalculates the demand on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building;
using Game.Building.SurveyOffice;
using Game.Context;
using Game.FocusViews;
using Game.FocusViews.Placeables;
using Game.Placeables;
using Game.Railroad;
using Game.TransportDemand;
using UnityEngine;

namespace Game.GameIcons.Demand {
    public class DemandIconPlaceable : GameIconPlaceable, IStackingPlaceable, IPlaceable, IComparable<IStackingPlaceable> {
	    public TransportDemand.TransportDemand TransportDemand;

	    /// <summary>
	    /// Supplies both the anchor position and the station whose Active flag greys out disclosed
	    /// demands.
	    /// </summary>
	    private readonly SurveyOfficePlaceable surveyOfficePlaceable;

	    /// <summary>
	    /// Both connectors are created hidden on the first hover that needs them, hidden rather
	    /// than destroyed on pointer exit, and destroyed only in Destroy.
	    /// </summary>
	    private ConnectorPlaceable destinationStationLine;
	    private ConnectorPlaceable travellingPassengerLine;

	    /// <summary>
	    /// Set by the first travelPlaceable read that finds a match; a null result is not cached,
	    /// so the search repeats until a matching TravelPlaceable exists.
	    /// </summary>
	    private TravelPlaceable cachedTravelPlaceable;

	    public override bool ShouldBeSaved => false;

	    public override string Title => null;

	    public override Color BorderColor {
		    get {
			    // A disclosed demand at an inactive station gets the highlight colour, while a
			    // non-disclosed demand keeps its status colour whatever the station state.
			    if (!surveyOfficePlaceable.Office.Station.Active && TransportDemand.Status != TransportDemandStatus.NonDisclosed) {
				    return Ctx.Deps.Colors.SurfaceHighlightColor;
			    }
			    return Ctx.Deps.TransportDemandsController.GetIconColor(TransportDemand.Status);
		    }
	    }

	    public override Color Background {
		    get {
			    if (!surveyOfficePlaceable.Office.Station.Active && TransportDemand.Status != TransportDemandStatus.NonDisclosed) {
				    return Ctx.Deps.Colors.SurfaceHighlightColor;
			    }
			    return Ctx.Deps.TransportDemandsController.GetIconColor(TransportDemand.Status, true);
		    }
	    }

	    /// <summary>
	    /// A non-disclosed demand always uses its own colour; a disclosed one uses the content
	    /// colour when the station is inactive and the default colour otherwise.
	    /// </summary>
	    public Color IconColor {
		    get {
			    if (TransportDemand.Status != TransportDemandStatus.NonDisclosed) {
				    if (!surveyOfficePlaceable.Office.Station.Active) {
					    return Ctx.Deps.Colors.SurfaceContentColor;
				    }
				    return Ctx.Deps.Colors.DefaultColor;
			    }
			    return Ctx.Deps.Colors.TransportDemandNonDisclosedColor;
		    }
	    }

	    public override string Detail => null;

	    public override string Tooltip => null;

	    public override string BackgroundIcon {
		    get {
			    if (TransportDemand == null) {
				    return null;
			    }
			    return TransportDemandsController.GetIconCode(TransportDemand.Status);
		    }
	    }

	    public override bool HasToBeDestroyed => false;

	    public PlaceableStackingGroup Group { get; set; }

	    public bool Visible { get; set; }

	    public int OffsetInGroupIndex { get; set; }

	    /// <summary>
	    /// When icon stacking is turned off in the interface, every icon counts as always expanded.
	    /// </summary>
	    public bool AlwaysExpanded => !Ctx.Deps.InterfaceController.GameIconsStacking;

	    public Vector3 OffsetInGroup { get; set; } = Vector3.zero;

	    /// <summary>
	    /// Demands with the same origin station name share a stack; a demand with no origin gets a
	    /// null id.
	    /// </summary>
	    public string GroupId => TransportDemand.Origin?.Name;

	    public Vector3 OffsetStep => Vector3.right * 60f;

	    /// <summary>
	    /// int.MaxValue until the group assigns an index, so unassigned icons sort after assigned
	    /// ones in CompareTo.
	    /// </summary>
	    public int SortingOrderByIndexInGroup { get; set; } = int.MaxValue;

	    public long StackSortingOrder => SortingOrderByIndexInGroup;

	    /// <summary>
	    /// Highlighted, selected or always-expanded icons force their group open, except in
	    /// Building or Buying mode.
	    /// </summary>
	    public bool RequiresGroupToBeExpanded {
		    get {
			    if (IsHighlighted || IsSelected || AlwaysExpanded) {
				    GameController.GameMode currentGameMode = Ctx.Deps.GameController.CurrentGameMode;
				    return currentGameMode != GameController.GameMode.Building && currentGameMode != GameController.GameMode.Buying;
			    }
			    return false;
		    }
	    }

	    public bool TravelHighlighted { get; private set; }

	    public bool NonDisclosedBorderShown => TransportDemand.Status == TransportDemandStatus.NonDisclosed;

	    public TransportDemandStatus Status => TransportDemand.Status;

	    /// <summary>
	    /// The base offset sits at PlaceableController.ZPosition and 5 units down, and 96 / 1.5
	    /// adds 64 units to the right of the survey office.
	    /// </summary>
	    public override Vector3 PlacingPosition => basePosition + surveyOfficePlaceable.PlacingPosition + Vector3.right * 96f / 1.5f;

	    public override Vector3 CurrentPosition => GameObject.transform.position;

	    /// <summary>
	    /// Null unless the matching travel is on board; otherwise it is the travel icon's placing
	    /// position plus its offset in its own group.
	    /// </summary>
	    public Vector3? CurrentPassengerPosition {
		    get {
			    if (!currentPassengerOnBoard) {
				    return null;
			    }
			    return travelPlaceable.PlacingPosition + travelPlaceable.OffsetInGroup;
		    }
	    }

	    public Color CurrentPassengerColor {
		    get {
			    if (travelPlaceable?.Travel == null) {
				    return Ctx.Deps.Colors.DefaultColor;
			    }
			    return Ctx.Deps.TransportDemandsController.GetIconColor(travelPlaceable.Travel.Status, true);
		    }
	    }

	    private TravelPlaceable travelPlaceable {
		    get {
			    if (cachedTravelPlaceable == null) {
				    cachedTravelPlaceable = Ctx.Deps.PlaceableController.GetPlaceablesOfType<TravelPlaceable>().FirstOrDefault((TravelPlaceable placeable) => placeable.Travel.TransportDemand == TransportDemand);
			    }
			    return cachedTravelPlaceable;
		    }
	    }

	    private IModelObject originStationSignModel => TransportDemand.Origin.StationSign.ModelObject;

	    private IModelObject destinationStationSignModel => TransportDemand.Destination.StationSign.ModelObject;

	    /// <summary>
	    /// Comparing with true makes a missing travel icon, or a missing travel, count as not on
	    /// board.
	    /// </summary>
	    private bool currentPassengerOnBoard => travelPlaceable?.Travel?.OnBoard == true;

	    public bool StaySelected { get; private set; }

	    private readonly Vector3 basePosition = Vector3.forward * PlaceableController.ZPosition + Vector3.down * 5f;

	    /// <summary>
	    /// Each handler subscribed here holds a reference to this icon until Destroy removes it.
	    /// The secondary-action event clears the sticky selection through OnEmptyPrimaryAction.
	    /// </summary>
	    public DemandIconPlaceable(TransportDemand.TransportDemand transportDemand, SurveyOfficePlaceable surveyOfficePlaceable) : base(null, "Placeables/Game Icons/Demand Icon.prefab") {
		    TransportDemand = transportDemand;
		    this.surveyOfficePlaceable = surveyOfficePlaceable;
		    Ctx.Deps.EventManager.InterfaceConfigurationChanged += OnStackingStateChanged;
		    Ctx.Deps.EventManager.InteractionModeChanged += OnStackingStateChanged;
		    Ctx.Deps.EventManager.EmptySecondaryAction += OnEmptyPrimaryAction;
		    Ctx.Deps.EventManager.ContractAccepted += OnContractAccepted;
		    Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
		    Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
	    }

	    private void OnStackingStateChanged() {
		    Group?.CheckExpansion();
	    }

	    public void OnTravelHighlighted() {
		    TravelHighlighted = true;
	    }

	    public void OnTravelUnhighlighted() {
		    TravelHighlighted = false;
	    }

	    /// <summary>
	    /// A click on this icon itself leaves the sticky selection alone; a click on any other icon
	    /// drops it.
	    /// </summary>
	    protected override void OnGameIconPlaceableClicked(GameIconPlaceable placeable) {
		    if (placeable == this) {
			    return;
		    }
		    StaySelected = false;
		    IsSelected = false;
		    base.OnGameIconPlaceableClicked(placeable);
	    }

	    protected override void OnEmptyPrimaryAction() {
		    StaySelected = false;
		    IsSelected = false;
		    base.OnEmptyPrimaryAction();
	    }

	    protected override void OnTrainSelectedStateChanged(Train.Train train) {
		    StaySelected = false;
		    IsSelected = false;
		    base.OnTrainSelectedStateChanged(train);
	    }

	    /// <summary>
	    /// Each connector is created hidden, handed to PlaceCoroutine, then made visible. The
	    /// origin-destination line needs both stations, and the passenger line needs the passenger
	    /// on board. cachedTravelPlaceable is read directly, so only a travel icon already found by
	    /// an earlier lookup gets notified.
	    /// </summary>
	    public override void OnPointerEnter() {
		    base.OnPointerEnter();
		    Group.Expand();
		    cachedTravelPlaceable?.OnDemandHighlighted();
		    if (TransportDemand.Destination != null && TransportDemand.Origin != null) {
			    if (destinationStationLine == null) {
				    destinationStationLine = new ConnectorPlaceable(originStationSignModel, destinationStationSignModel, null, null, false) {
					    Visible = false
				    };
				    Ctx.Deps.PlaceableController.PlaceCoroutine(destinationStationLine);
			    }
			    destinationStationLine.Visible = true;
		    }
		    if (currentPassengerOnBoard) {
			    if (travellingPassengerLine == null) {
				    travellingPassengerLine = new ConnectorPlaceable(null, null, CurrentPosition, CurrentPassengerPosition, true) {
					    Visible = false
				    };
				    Ctx.Deps.PlaceableController.PlaceCoroutine(travellingPassengerLine);
			    }
			    travellingPassengerLine.Visible = true;
		    }
	    }

	    /// <summary>
	    /// While StaySelected is set, the group stays expanded and the connectors stay shown;
	    /// otherwise the group collapse check runs after a delay.
	    /// </summary>
	    public override void OnPointerExit() {
		    if (StaySelected) {
			    return;
		    }
		    base.OnPointerExit();
		    Group.CheckExpansionWithDelay();
		    cachedTravelPlaceable?.OnDemandUnhighlighted();
		    if (destinationStationLine != null) {
			    destinationStationLine.Visible = false;
		    }
		    if (travellingPassengerLine != null) {
			    travellingPassengerLine.Visible = false;
		    }
	    }

	    /// <summary>
	    /// Ignored in construction mode. Each click toggles StaySelected, and turning it off also
	    /// clears IsSelected.
	    /// </summary>
	    public override void OnPointerClick() {
		    if (Ctx.Deps.ConstructionController.InConstructionMode) {
			    return;
		    }
		    base.OnPointerClick();
		    Group.Expand();
		    StaySelected = !StaySelected;
		    if (!StaySelected) {
			    IsSelected = false;
		    }
	    }

	    /// <summary>
	    /// Only touches a visible passenger line: it moves its second end to the passenger and
	    /// recolours it by travel status, and hides it once the passenger is no longer on board.
	    /// </summary>
	    public void UpdateDottedLines() {
		    if (travellingPassengerLine != null && travellingPassengerLine.Visible) {
			    Vector3? currentPassengerPosition = CurrentPassengerPosition;
			    if (currentPassengerPosition.HasValue) {
				    travellingPassengerLine.OverridePosition2(currentPassengerPosition.Value);
				    travellingPassengerLine.ConnectorColor = CurrentPassengerColor;
			    } else {
				    travellingPassengerLine.Visible = false;
			    }
		    }
	    }

	    /// <summary>
	    /// Orders ascending by StackSortingOrder, which is SortingOrderByIndexInGroup.
	    /// </summary>
	    public int CompareTo(IStackingPlaceable other) {
		    return StackSortingOrder.CompareTo(other.StackSortingOrder);
	    }

	    /// <summary>
	    /// The contract argument is not passed on; the demand recalculates itself off the main
	    /// thread.
	    /// </summary>
	    private void OnContractAccepted(Contract.Contract contract) {
		    Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(TransportDemand.OnContractAccepted);
	    }

	    /// <summary>
	    /// Only the train and its updated visits reach the demand; the time shift argument is
	    /// discarded.
	    /// </summary>
	    private void OnTrainScheduleChanged(Train.Train train, IEnumerable<Schedule.StationVisit> updatedVisits, TimeSpan? __) {
		    Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(delegate {
			    TransportDemand.OnTrainScheduleChanged(train, updatedVisits);
		    });
	    }

	    private void OnContractRejected(Contract.Contract contract, Contract.ContractStatus __) {
		    Ctx.Deps.TransportDemandsController.RecalculateOnBackgroundThread(TransportDemand.OnContractRejected);
	    }

	    /// <summary>
	    /// Removes the same six handlers the constructor added and destroys both connectors before
	    /// the base cleanup.
	    /// </summary>
	    public override void Destroy() {
		    Ctx.Deps.EventManager.InterfaceConfigurationChanged -= OnStackingStateChanged;
		    Ctx.Deps.EventManager.InteractionModeChanged -= OnStackingStateChanged;
		    Ctx.Deps.EventManager.EmptySecondaryAction -= OnEmptyPrimaryAction;
		    Ctx.Deps.EventManager.ContractAccepted -= OnContractAccepted;
		    Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
		    Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
		    destinationStationLine?.Destroy();
		    travellingPassengerLine?.Destroy();
		    base.Destroy();
	    }
    }
}
