/*
 * Shows a movable board panel for a routing sensor's route configuration. It mirrors a
 * RouteConfigurationPlaceable's reachability, train type, "others" and "finished" flags and
 * station lists, and it passes each user action back to that placeable. SetPlaceable has to run
 * first, because Refresh, Update and every click handler read the cast placeable field. Refresh
 * destroys and rebuilds the station sign children on every call, alternating them between a left
 * and a right column. Update redraws a dotted line each frame from the placeable's connector point
 * to the panel's current position, and it tints the border from the Highlighted flag that pointer
 * enter and exit set.
 */
using System;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace Game.FocusViews.RoutingSensor
{
    public class RouteConfigurationView : MovableBoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private DottedLineRenderer dottedLineRenderer;

        private RouteConfigurationPlaceable placeable;
        /// <summary>
        /// Two-point buffer for the dotted line, kept as a field so the same array is refilled
        /// every frame: index 0 is set in Refresh from the connector point, and index 1 is set in
        /// Update from this view's position.
        /// </summary>
        private readonly Vector3[] connectorPoints = new Vector3[2];

        [SerializeField]
        private RouteStationView routeStationView;

        [SerializeField]
        private GameObject overrideWarningIcon;
        [SerializeField]
        private Image border;

        public CustomCheckbox Others => others;
        [SerializeField]
        private CustomCheckbox others;
        [SerializeField]
        private GameObject resetOthersButton;
        [SerializeField]
        private GameObject othersWarningIcon;
        [SerializeField]
        private CustomCheckbox finished;
        [SerializeField]
        private GameObject resetFinishedButton;
        [SerializeField]
        private GameObject finishedWarningIcon;
        [SerializeField]
        private GameObject trainTypeHolder;
        [SerializeField]
        private TMPro.TextMeshProUGUI trainTypeText;
        [SerializeField]
        private Transform stationHolderLeft;
        [SerializeField]
        private Transform stationHolderRight;
        [SerializeField]
        private TMPro.TextMeshProUGUI notReachableLabel;
        [SerializeField]
        private TMPro.TextMeshProUGUI selectStationsLabel;
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private GameObject connector;


        [SerializeField]
        private ToggleButton addStationButton;

        [Header("Localizations")][SerializeField]
        private CachedLocalizedString lsAllTrains;
        [SerializeField]
        private CachedLocalizedString lsCommuter;
        [SerializeField]
        private CachedLocalizedString lsFreight;
        [SerializeField]
        private CachedLocalizedString lsIntercity;
        [SerializeField]
        private CachedLocalizedString lsUrban;
        [SerializeField]
        private CachedLocalizedString lsRegional;

        /// <summary>
        /// Column for the next RouteStationView. It flips after each view is created, so entries go
        /// left, right, left, and so on across both station loops in Refresh.
        /// </summary>
        private bool addingLeft = true;
        /// <summary>
        /// The prefab's own border color, which Update restores when a reachable placeable stops
        /// being highlighted.
        /// </summary>
        private Color initialBorderColor;

        protected override void Awake()
        {
            base.Awake();
            initialBorderColor = border.color;
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            this.placeable = (RouteConfigurationPlaceable) placeable;
            // Unreachable placeables get the label and the error border. Update only rewrites the
            // border when Reachable is true, so the error color stays in place.
            notReachableLabel.gameObject.SetActive(!this.placeable.Reachable);
            if(!this.placeable.Reachable)
            {
                border.color = Ctx.Deps.Colors.ContentErrorColor;
            }

            // The train type row is only visible for advanced sensors, but its text is filled in
            // either case.
            trainTypeHolder.SetActiveWithCheck(this.placeable.IsAdvancedSensor);
            // A null train type takes the all-trains string. Any enum value without a case here
            // throws.
            switch(this.placeable.TrainType)
            {
            case null:
                lsAllTrains.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            case TrainType.COMMUTER:
                lsCommuter.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            case TrainType.FREIGHT:
                lsFreight.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            case TrainType.IC:
                lsIntercity.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            case TrainType.URBAN:
                lsUrban.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            case TrainType.REG:
                lsRegional.FillLocalizedStringOnce(s => trainTypeText.text = s);
                break;
            default:
                throw new ArgumentOutOfRangeException();
            }

            RefreshWarningState();
        }

        public override void Refresh()
        {
            // With no content, the panel is hidden by alpha and made non-interactive and
            // transparent to raycasts rather than deactivated, so Update keeps running for it.
            canvasGroup.alpha = placeable.HasContent ? 1 : 0;
            connector.SetActiveWithCheck(placeable.HasContent);
            canvasGroup.interactable = placeable.HasContent;
            canvasGroup.blocksRaycasts = placeable.HasContent;

            // Converts the connector's grid point to a board position. Index 1 is zeroed here
            // until the next Update writes the view's position into it.
            connectorPoints[0] = GameBoard.ScalePoint(placeable.ConnectorPoint, 0);
            connectorPoints[1] = Vector3.zero;

            // Checkbox states are pulled from the placeable here; OthersClicked and
            // FinishedClicked below push user changes the other way.
            others.SetIsOnWithoutNotify(placeable.AllOthers);
            finished.SetIsOnWithoutNotify(placeable.Finished);
            RefreshWarningState();

            selectStationsLabel.gameObject.SetActiveWithCheck(placeable.AddingStations);
            addStationButton.SetIsOnWithoutNotify(placeable.AddingStations);

            // Every existing station view is removed before the rebuild. Unity's Destroy is
            // deferred to the end of the frame, so removing children while iterating the transform
            // does not disturb the loop.
            foreach(Transform child in stationHolderLeft)
            {
                Destroy(child.gameObject);
            }

            foreach(Transform child in stationHolderRight)
            {
                Destroy(child.gameObject);
            }

            // Resetting here means the first station always lands in the left column.
            addingLeft = true;

            // Regular stations are always removable, and they show the override warning if the
            // placeable also lists them as overridden. Example: with stations s1, s2, s3 and
            // overridden o1, o2, the left column gets s1, s3, o2 and the right column gets s2, o1.
            foreach(Station station in placeable.Stations)
            {
                RouteStationView view = Instantiate(routeStationView, addingLeft ? stationHolderLeft : stationHolderRight);
                view.SetStation(
                    station,
                    OnRemoveStationClicked,
                    OnResetStationClicked,
                    true,
                    placeable.IsOverridenStation(station));
                addingLeft = !addingLeft;
            }

            // Overridden stations always show the warning. They are only removable when they are
            // not a station for all train types, and the column alternation continues from the
            // first loop.
            foreach(Station station in placeable.OverridenStations)
            {
                RouteStationView view = Instantiate(routeStationView, addingLeft ? stationHolderLeft : stationHolderRight);
                view.SetStation(
                    station,
                    OnRemoveStationClicked,
                    OnResetStationClicked,
                    !placeable.IsStationForAllTrainsTypes(station),
                    true);
                addingLeft = !addingLeft;
            }
        }

        /// <summary>
        /// Each reset button and its warning icon are shown exactly when the matching flag is
        /// overridden. The panel-level icon follows IsAllTrainsOverriden.
        /// </summary>
        private void RefreshWarningState()
        {
            resetOthersButton.gameObject.SetActiveWithCheck(placeable.IsOthersOverriden);
            othersWarningIcon.SetActiveWithCheck(placeable.IsOthersOverriden);

            resetFinishedButton.gameObject.SetActiveWithCheck(placeable.IsFinishedOverriden);
            finishedWarningIcon.SetActiveWithCheck(placeable.IsFinishedOverriden);

            overrideWarningIcon.SetActiveWithCheck(placeable.IsAllTrainsOverriden);
        }

        private void OnRemoveStationClicked(Station station)
        {
            placeable.RemoveStation(station);
        }

        private void OnResetStationClicked(Station station)
        {
            placeable.ResetStation(station);
        }

        private void Update()
        {
            // Runs every frame, even while the panel is hidden for having no content.
            connectorPoints[1] = transform.position;
            dottedLineRenderer.UpdatePositions(connectorPoints);

            // Skipped for unreachable placeables so the error color set in SetPlaceable is not
            // overwritten.
            if(placeable.Reachable)
            {
                border.color = placeable.Highlighted ? Ctx.Deps.Colors.HighlightedColor : initialBorderColor;
            }
        }

        public void OthersClicked()
        {
            // Reads the checkbox after the user toggled it and forwards the new value.
            placeable.SetOthers(others.IsOn);
        }

        public void ResetOthersCLicked()
        {
            placeable.ResetOthers();
        }

        public void FinishedClicked()
        {
            placeable.SetFinished(finished.IsOn);
        }

        public void ResetFinishedClicked()
        {
            placeable.ResetFinished();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Only sets the flag; the border picks it up in the next Update.
            placeable.Highlighted = true;
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            placeable.Highlighted = false;
        }

        public void AddStationClicked()
        {
            // Forwards the toggle's new state. Refresh later syncs it back from AddingStations.
            placeable.AddStationClicked(addStationButton.IsOn);
        }
    }
}
