/*
 * Board view of a coach yard's entry point. It shows an imbalance flag that blinks when the yard
 * is critically imbalanced, draws a dotted connector to the yard's station, and routes input to
 * the yard. As the Blinker's Colorable, it exposes the colour of the flag's blinking element, with
 * the colour read in Awake as the default. OnUiUpdate polls the yard on each UI update, redraws
 * the connector, and changes the flag only when the balance differs from the cached value. Hover
 * and secondary actions are forwarded to the yard's BoardCoachYard, so the entry behaves like the
 * yard.
 */
using System;
using Game.Context;
using Game.FocusViews;
using Game.Hud;
using Game.Hud.ContextActions;
using Game.Railroad;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace Game.Board
{
    public class BoardCoachYardEntry : BoardConnectionEntry<Game.Railroad.CoachYardEntry>, Colorable
    {
        [SerializeField]
        DottedLineRenderer connector;

        public Blinker Blinker;

        private Color bgDefaultColor;
        public SpriteRenderer ImbalancedFlag;
        public Graphic ImbalancedFlagBlinkingElement;

        /// <summary>
        /// The last balance applied to the flag; Awake starts it at BALANCED.
        /// </summary>
        Balance balance;

        public Tooltip Tooltip;

        DG.Tweening.Sequence activeAnimation;


        /// <summary>
        /// Created once in Awake, registered on hover and unregistered on exit.
        /// </summary>
        ContextAction configureContextAction;

        public override bool HasConfiguration => true;

        public Game.Railroad.CoachYardEntry CoachYardEntry => (Game.Railroad.CoachYardEntry) Node;

        public Color DefaultColor => bgDefaultColor;

        public Color CurrentColor
        {
            get => ImbalancedFlagBlinkingElement.color;
            set => ImbalancedFlagBlinkingElement.color = value;
        }

        public Color AlternativeColor => ImbalancedFlag.color;

        protected override void Awake()
        {
            base.Awake();
            // Read before the blinker is wired up, so DefaultColor is the colour the element has
            // at Awake.
            bgDefaultColor = ImbalancedFlagBlinkingElement.color;
            Blinker.Colorable = this;
            balance = Balance.BALANCED;
            Blinker.EnsureNotBlinking();
            configureContextAction = new ContextAction(
                InputActionReference.Create(Ctx.Deps.InputActions.GameControls.PrimaryAction),
                new CachedLocalizedString(Ctx.Deps.LocalizationController.UiTableReference, "keybind_Configure"));
            // Multiplying a Color scales alpha as well, so the connector drops to 70% in all four
            // channels.
            connector.SetColor(connector.GetColor() * 0.7f);
        }

        public override bool OnConfigureAction()
        {
            Ctx.Deps.FocusViewController.ShowView(new CoachYardConfigurationFocusView(), CoachYardEntry.CoachYard);
            return true;
        }

        protected override void OnUiUpdate()
        {
            base.OnUiUpdate();

            if (CoachYardEntry == null)
            {
                return;
            }

            var coachYard = CoachYardEntry.CoachYard;
            // The connector to the station is drawn only while highlighted for selection or in
            // building mode, and only when the station has a grid point. Otherwise a null target
            // clears it.
            if ((State == VisualState.HighlightedForSelection || Ctx.Deps.GameController.CurrentGameMode == GameController.GameMode.Building) && coachYard.Station?.GridPoint != null)
            {
                UpdateConnector(GameBoard.ScalePoint(CoachYardEntry.GridPoint, 0.5f),
                    GameBoard.ScalePoint(coachYard.Station.GridPoint.Value, 0.5f));
            }
            else
            {
                UpdateConnector(GameBoard.ScalePoint(CoachYardEntry.GridPoint, 0.5f), null);
            }

            var newBalance = coachYard.Balance;
            // The flag and blinker change only when the balance changes.
            if (newBalance == balance)
            {
                return;
            }

            balance = newBalance;
            switch (balance)
            {
                case Balance.BALANCED:
                    ImbalancedFlag.gameObject.SetActive(false);
                    Blinker.EnsureNotBlinking();
                    break;
                case Balance.IMBALANCED:
                    ImbalancedFlag.gameObject.SetActive(true);
                    Blinker.EnsureNotBlinking();
                    break;
                case Balance.CRITICALLY_IMBALANCED:
                    ImbalancedFlag.gameObject.SetActive(true);
                    Blinker.EnsureBlinking();
                    break;
                // Any value outside the three known balances throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void UpdateConnector(Vector3 from, Vector3? to)
        {
            // A null target passes an empty point array, which leaves no line.
            connector.UpdatePositions(to.HasValue ? new[] { from, to.Value } : Array.Empty<Vector3>());
        }

        public override void Refresh()
        {
            base.Refresh();
            // Ghosts never show the imbalance flag.
            if (State == VisualState.Ghost)
            {
                ImbalancedFlag.gameObject.SetActive(false);
            }
        }

        public override void Clear()
        {
            // Clear calls after the first one do nothing.
            if (!IsCleared)
            {
                base.Clear();
                ImbalancedFlag.gameObject.SetActive(false);
            }
        }

        public override void OnPointerEnter(PointerEventData eventData)
        {
            base.OnPointerEnter(eventData);
            // Forwarded so the yard's own hover handling, such as its tag, also runs.
            CoachYardEntry.CoachYard.BoardCoachYard.OnPointerEnter(eventData);
            Ctx.Deps.ContextActionController.RegisterContextAction(configureContextAction);
        }

        public override void OnPointerExit(PointerEventData eventData)
        {
            CoachYardEntry.CoachYard.BoardCoachYard.OnPointerExit(eventData);
            base.OnPointerExit(eventData);
            Ctx.Deps.ContextActionController.UnregisterContextAction(configureContextAction);
        }

        public override bool OnPrimaryAction()
        {
            // Returns true when the base handled the click or when the configuration view opened.
            // In route-destination state, a pending selection that accepts the yard ends the click
            // without NodeClicked. Otherwise the yard is picked as the route node and NodeClicked
            // fires.
            if (base.OnPrimaryAction())
            {
                return true;
            }

            switch (State)
            {
                case VisualState.HighlightedForRouteDestination when Ctx.Deps.SelectionController
                    .CheckAndExecuteSelection(CoachYardEntry.CoachYard):
                    return false;
                case VisualState.HighlightedForRouteDestination:
                    Ctx.Deps.RoutingController.NodeSelectedForRoute(CoachYardEntry.CoachYard);
                    break;
                default:
                    return OnConfigureAction();
            }

            Ctx.Deps.EventManager.TriggerEvent(Ctx.Deps.EventManager.NodeClicked, CoachYardEntry);
            return false;
        }

        public override bool OnSecondaryAction()
        {
            if (base.OnSecondaryAction())
            {
                return true;
            }

            // The yard's secondary action runs first and may deallocate it. The detail panel opens
            // only if nothing handled the click.
            if (CoachYardEntry.CoachYard.BoardCoachYard.OnSecondaryAction())
            {
                return true;
            }

            Ctx.Deps.DetailPanelController.ShowDetailPanel(CoachYardEntry.CoachYard);
            return false;
        }
    }
}
