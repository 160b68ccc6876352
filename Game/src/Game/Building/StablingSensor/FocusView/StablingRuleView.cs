/*
 * Draws one stabling rule on the board and forwards the user's clicks to its
 * StablingRulePlaceable. SetPlaceable binds the placeable, connects the two hint tooltips and
 * places the rule's command queue inside this view. Update runs every frame: it stretches a dotted
 * line from the rule's target point to the view's current position, picks the border colour and
 * mirrors the composition checkboxes. Refresh runs when the placeable changes and rebuilds the
 * origin and direction station chips. Buttons, checkboxes and pointer events call into the
 * placeable, which changes the rule and triggers the next Refresh.
 */
using Game.Board;
using Game.FocusViews.RoutingSensor;
using Game.Hud;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Game.Building.StablingSensor.FocusView
{
    public class StablingRuleView : MovableBoardPlaceable, IPointerEnterHandler, IPointerExitHandler
    {
        #region Unity fields

        [SerializeField] private DottedLineRenderer dottedLineRenderer;
        [SerializeField] private RouteStationView routeStationView;
        [SerializeField] private GameObject editQueueButton;
        [SerializeField] private GameObject queueHolder;
        [SerializeField] private Transform originLeft;
        [SerializeField] private Transform originRight;
        [SerializeField] private Transform directionLeft;
        [SerializeField] private Transform directionRight;
        [SerializeField] private TextMeshProUGUI noCommandsLabel;
        [SerializeField] private TextMeshProUGUI anyOriginLabel;
        [SerializeField] private TextMeshProUGUI anyDirectionLabel;
        [SerializeField] private ToggleButton addOriginButton;
        [SerializeField] private ToggleButton addDirectionButton;
        [SerializeField] private Tooltip originHintTooltip;
        [SerializeField] private StablingSensorTooltip originTooltipPrefab;
        [SerializeField] private Tooltip directionHintTooltip;
        [SerializeField] private StablingSensorTooltip directionTooltipPrefab;
        [SerializeField] private TextMeshProUGUI selectOriginLabel;
        [SerializeField] private TextMeshProUGUI selectDirectionLabel;
        [SerializeField] private Image border;

        [Header("Composition section")] 
        [SerializeField] private CustomCheckbox compositionAny;
        [SerializeField] private CustomCheckbox compositionFront;
        [SerializeField] private CustomCheckbox compositionBack;
        [SerializeField] private CustomCheckbox compositionBoth;

        [SerializeField] private TextMeshProUGUI signalSelector;

        #endregion

        #region Fields

        public GameObject EditQueueButton => editQueueButton;

        /// <summary>
        /// Created from their prefabs the first time a hint tooltip asks for content, then reused
        /// and refilled on every later request.
        /// </summary>
        private StablingSensorTooltip originTooltip;
        private StablingSensorTooltip directionTooltip;

        private StablingRulePlaceable placeable;

        /// <summary>
        /// Index 0 is the rule's target point, set in Refresh. Index 1 is this view's position,
        /// rewritten every Update, so the line follows the view while it is dragged.
        /// </summary>
        private readonly Vector3[] connectorPoints = new Vector3[2];

        /// <summary>
        /// Captured in Awake before any colour change, so a valid, unhighlighted rule goes back to
        /// the prefab's border colour.
        /// </summary>
        private Color initialBorderColor;

        #endregion

        protected override void Awake()
        {
            base.Awake();
            initialBorderColor = border.color;
        }

        public override void SetPlaceable(IPlaceable placeable)
        {
            base.SetPlaceable(placeable);
            // A direct cast, so binding any other placeable type throws instead of failing
            // silently.
            this.placeable = (StablingRulePlaceable)placeable;

            // The providers run when a tooltip opens, so each tooltip shows the station lists as
            // they are at that moment.
            originHintTooltip.ContentProvider = GetOriginTooltipCustomObject;
            directionHintTooltip.ContentProvider = GetDirectionTooltipCustomObject;

            // Places the rule's command queue 50 units up and 25 units right of where this view
            // stands when bound, with queueHolder given as its holder.
            Context.Ctx.Deps.PlaceableController.PlaceCoroutine(this.placeable.trainCommandQueuePlaceable, transform.position + Vector3.up * 50 + Vector3.right * 25, queueHolder);
        }

        private void Update()
        {
            connectorPoints[1] = transform.position;
            dottedLineRenderer.UpdatePositions(connectorPoints);

            // Priority order: highlight colour first, then the error colour for an invalid rule,
            // then the original colour; for example, a hovered invalid rule shows the highlight
            // colour, not the error colour.
            border.color = placeable.Highlighted ? Context.Ctx.Deps.Colors.HighlightedColor : placeable.IsRuleValid ? initialBorderColor : Context.Ctx.Deps.Colors.ContentErrorColor;
            // Set from the placeable every frame, so clicking one composition leaves only its box
            // checked; before LocoCoupling research all four show unchecked.
            compositionAny.SetIsOnWithoutNotify(placeable.CompositionAny);
            compositionBoth.SetIsOnWithoutNotify(placeable.CompositionBoth);
            compositionFront.SetIsOnWithoutNotify(placeable.CompositionFront);
            compositionBack.SetIsOnWithoutNotify(placeable.CompositionBack);

        }

        public override void Refresh()
        {
            placeable.trainCommandQueuePlaceable.Refresh();

            selectOriginLabel.gameObject.SetActiveWithCheck(placeable.AddingOrigin);
            selectDirectionLabel.gameObject.SetActiveWithCheck(placeable.AddingDirection);

            signalSelector.text = placeable.Signal?.FriendlyName;

            connectorPoints[0] = GameBoard.ScalePoint(placeable.ConnectorPoint, 0);
            // Zero until the next Update writes the real position.
            connectorPoints[1] = Vector3.zero;

            // Clears the old station chips from all four columns; Unity's Destroy takes effect at
            // the end of the frame, so the old and new chips both exist until then.
            foreach (Transform child in originLeft)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in originRight)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in directionLeft)
            {
                Destroy(child.gameObject);
            }

            foreach (Transform child in directionRight)
            {
                Destroy(child.gameObject);
            }


            // This colour ignores the highlight; the next Update applies the full priority again.
            border.color = placeable.IsRuleValid ? initialBorderColor : Context.Ctx.Deps.Colors.ContentErrorColor;

            addOriginButton.SetIsOnWithoutNotify(placeable.AddingOrigin);
            addDirectionButton.SetIsOnWithoutNotify(placeable.AddingDirection);

            noCommandsLabel.gameObject.SetActiveWithCheck(placeable.EmptyQueue);

            // An empty list shows the "any" label instead of chips.
            anyOriginLabel.gameObject.SetActiveWithCheck(placeable.Origin.Count == 0);
            anyDirectionLabel.gameObject.SetActiveWithCheck(placeable.Direction.Count == 0);
            // Chips alternate between the two columns, starting on the left: with origins A, B and
            // C, A and C go left and B goes right. The flag is reset before each list so both
            // lists start on the left.
            addingLeft = true;

            foreach (Station item in placeable.Origin)
            {
                var itemInstance = Instantiate(routeStationView, addingLeft ? originLeft : originRight);
                itemInstance.SetStation(item, OnRemoveOriginClicked, null, true, false);
                addingLeft = !addingLeft;
            }

            addingLeft = true;

            foreach (Station item in placeable.Direction)
            {
                var itemInstance = Instantiate(routeStationView, addingLeft ? directionLeft : directionRight);
                itemInstance.SetStation(item, OnRemoveDirectionClicked, null, true, false);
                addingLeft = !addingLeft;
            }
        }

        private bool addingLeft = true;

        /// <summary>
        /// The placeable removes the station and calls Refresh, which rebuilds the chips.
        /// </summary>
        private void OnRemoveOriginClicked(Station station)
        {
            placeable.RemoveOrigin(station);
        }

        private void OnRemoveDirectionClicked(Station station)
        {
            placeable.RemoveDirection(station);
        }

        #region Unity Button handlers

        public void EditQueueClicked()
        {
            placeable.EditQueue();
        }

        public void AddOriginClicked()
        {
            placeable.StartAddingOrigin();
        }

        public void AddDirectionClicked()
        {
            placeable.StartAddingDirection();
        }

        public void RemoveRuleClicked()
        {
            placeable.RemoveRule();
        }

        #endregion

        /// <summary>
        /// Fills the tooltip from the placeable on every call, so a reused instance never shows
        /// stale stations.
        /// </summary>
        private GameObject GetOriginTooltipCustomObject()
        {
            if (originTooltip == null)
            {
                originTooltip = Instantiate(originTooltipPrefab);
            }

            originTooltip.SetStations(placeable);

            return originTooltip.gameObject;
        }

        private GameObject GetDirectionTooltipCustomObject()
        {
            if (directionTooltip == null)
            {
                directionTooltip = Instantiate(directionTooltipPrefab);
            }

            directionTooltip.SetStations(placeable);

            return directionTooltip.gameObject;
        }

        /// <summary>
        /// Maps the checkbox that changed to a composition value; a checkbox that is none of the
        /// four is ignored. Other boxes are not unchecked here, because Update re-syncs all four
        /// from the rule.
        /// </summary>
        public void OnCompositionChanged(CustomCheckbox checkbox)
        {
            if (checkbox == compositionAny)
            {
                placeable.CompositionSet(StablingSensor.StablingRule.StablingRuleComposition.Any);
            }
            else if (checkbox == compositionBoth)
            {
                placeable.CompositionSet(StablingSensor.StablingRule.StablingRuleComposition.LocoBoth);
            }
            else if (checkbox == compositionFront)
            {
                placeable.CompositionSet(StablingSensor.StablingRule.StablingRuleComposition.LocoFront);
            }
            else if (checkbox == compositionBack)
            {
                placeable.CompositionSet(StablingSensor.StablingRule.StablingRuleComposition.LocoBack);
            }
        }

        /// <summary>
        /// Pointer highlight only; the placeable also reports Highlighted while a station selection
        /// is active.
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
