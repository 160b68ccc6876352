/*
 * Holds the model shared by offered and active contract icons inside a PlaceableStackingGroup.
 * Colours and icon come from the contract; the icon hides outside Routing mode or while the
 * precision key is held, and must be destroyed once the contract is no longer offered. Pointer
 * enter expands the group, runs the subclass's RecalculateOnPointerEnter hook, and opens a detail
 * panel below and a timeline above. Exit schedules a delayed group check and removes both panels.
 * Click does the same removal and then runs RecalculateOnPointerClick unless construction mode is
 * on. Group must be set before any pointer event.
 */
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Contract;
using Game.FocusViews;
using Game.FocusViews.Placeables.OfferedContract;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.GameIcons.OfferedContract
{
    /// <summary>
    ///     Base for Offered Contract Icon and Active Contract Icon
    /// </summary>
    public abstract class AbstractContractIconPlaceable : GameIconPlaceable, IStackingPlaceable
    {
        /// <summary>
        ///     The time, when this contract was offered / activated
        /// </summary>
        private TimeSpan timeWhenPlaced;

        /// <summary>
        ///     The panel with information about the contract timeline
        /// </summary>
        private ContractTimelinePlaceable? contractTimelinePlaceable;

        /// <summary>
        /// Created on pointer enter or by ShowDetailsUi, and destroyed on exit, click and Destroy.
        /// </summary>
        private OfferedContractDetailPlaceable? offeredContractDetailPlaceable;

        //The same as above for MultiTimeline Panel
        private MultiTimelinesPlaceable? multiTimelinesPlaceable;

        public override bool ShouldBeSaved => false;

        private Vector3 DetailPosition => CurrentPosition - Vector3.up * 50;

        public override string Title => null!;

        public override string Detail => null!;

        public override string Tooltip => null!;

        public override string BackgroundIcon => TrainTypeConfig.Icon(Contract.TrainType);

        public override Color Background => Contract.Color;

        /// <summary>
        /// Color addition is per channel, so the border is the contract colour shifted by the hover
        /// adjustment.
        /// </summary>
        public override Color BorderColor => Contract.Color + Ctx.Deps.Colors.HoverColorAdjustment;

        /// <summary>
        /// The view checks this every frame and destroys the icon once the contract is no longer
        /// offered.
        /// </summary>
        public override bool HasToBeDestroyed => !Contract.IsOffered;

        /// <summary>
        ///     The contract.
        /// </summary>
        public Contract.Contract Contract { get; }

        /// <summary>
        /// Reads the live GameObject transform, so it needs the view to exist.
        /// </summary>
        public override Vector3 CurrentPosition => GameObject.transform.position;

        public override Vector3 PlacingPosition { get; set; }


        public PlaceableStackingGroup? Group { get; set; }
        public string? GroupId { get; }
        public bool Visible { get; set; }

        public Vector3 OffsetInGroup { get; set; }
        public int OffsetInGroupIndex { get; set; }

        public Vector3 OffsetStep => new(60, 0, 0);

        /// <summary>
        /// Selected icons, or every icon when stacking is turned off in the interface settings,
        /// stay expanded.
        /// </summary>
        public bool AlwaysExpanded => IsSelected || !Ctx.Deps.InterfaceController.GameIconsStacking;

        public bool RequiresGroupToBeExpanded => IsHighlighted || IsSelected || AlwaysExpanded;

        /// <summary>
        /// Whole seconds of game time at placement, truncated. An icon placed at 1h 2m 3.7s gets
        /// 3723, and CompareTo sorts earlier icons first.
        /// </summary>
        public long StackSortingOrder => (int)timeWhenPlaced.TotalSeconds;
        public int SortingOrderByIndexInGroup { get; set; }

        /// <summary>
        /// Hidden outside Routing mode and while the precision key is pressed.
        /// </summary>
        public override bool IsHidden =>
            Ctx.Deps.GameController.CurrentGameMode != GameController.GameMode.Routing ||
            Ctx.Deps.InputController.PrecissionKeyPressed();

        /// <summary>
        ///     Initializes a new instance of the <see cref="AbstractContractIconPlaceable" /> class.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        /// <param name="contract">The contract.</param>
        /// <param name="placingPosition">The placing position.</param>
        /// <param name="groupId">The group identifier.</param>
        public AbstractContractIconPlaceable(string uuid, Contract.Contract contract, Vector3 placingPosition,
            string groupId, string address)
            : base(uuid, address)
        {
            // Paired with the unsubscribe in Destroy.
            Ctx.Deps.EventManager.InterfaceConfigurationChanged += OnStackingStateChanged;
            Contract = contract;
            PlacingPosition = placingPosition;
            timeWhenPlaced = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            GroupId = groupId;
        }

        private void OnStackingStateChanged()
        {
            // Re-evaluates group expansion when the interface configuration changes, for example
            // when stacking is switched.
            Group?.CheckExpansion();
        }

        public override void OnPointerEnter()
        {
            base.OnPointerEnter();
            Group!.Expand();
            // Runs the hook before the panel is built so the panel shows the recalculated schedule
            // and reward.
            RecalculateOnPointerEnter();
            // Only one detail panel exists per hover.
            if (offeredContractDetailPlaceable == null)
            {
                offeredContractDetailPlaceable = new OfferedContractDetailPlaceable(Contract);
                Ctx.Deps.PlaceableController.PlaceCoroutine(offeredContractDetailPlaceable,
                    CurrentPosition - Vector3.up * 50);
            }

            ShowTimeline();
        }

        protected virtual void RecalculateOnPointerEnter() { }

        protected virtual void RecalculateOnPointerClick() { }

        public override void OnPointerClick()
        {
            base.OnPointerClick();
            Group.Expand();
            HideTimeline();
            DestroyContractDetailPanel();
            // In construction mode the click still clears panels, but the subclass click hook is
            // skipped.
            if (Ctx.Deps.ConstructionController.InConstructionMode) return;
            RecalculateOnPointerClick();
        }

        public override void OnPointerExit()
        {
            base.OnPointerExit();
            // The group collapses after a delay, so moving between icons of one group does not
            // close it at once.
            Group!.CheckExpansionWithDelay();
            HideTimeline();
            DestroyContractDetailPanel();
        }

        /// <summary>
        /// Rebuilds the detail panel and the timeline so they show the contract's current values.
        /// </summary>
        public void ShowDetailsUi()
        {
            // Both panels are removed first; otherwise ShowTimeline's guard would return and keep
            // the old timeline.
            HideTimeline();
            DestroyContractDetailPanel();
            offeredContractDetailPlaceable = new OfferedContractDetailPlaceable(Contract);
            Ctx.Deps.PlaceableController.PlaceCoroutine(offeredContractDetailPlaceable,
                CurrentPosition - Vector3.up * 50);
            ShowTimeline();
        }

        /// <summary>
        ///     Destroys the panel with detail information.
        /// </summary>
        private void DestroyContractDetailPanel()
        {
            if (offeredContractDetailPlaceable != null)
            {
                offeredContractDetailPlaceable.Destroy();
                offeredContractDetailPlaceable = null;
            }
        }

        public int CompareTo(IStackingPlaceable other) => StackSortingOrder.CompareTo(other.StackSortingOrder);


        /// <summary>
        ///     Shows the timeline panel.
        ///
        /// </summary>
        private void ShowTimeline()
        {
            // At most one timeline panel exists at a time.
            if (contractTimelinePlaceable != null || multiTimelinesPlaceable != null) return;

            // Contracts with several legs get a multi-timeline 35 units above. A single leg gets
            // one timeline 50 units above.
            if (Contract.Legs.Count > 1)
            {
                if (multiTimelinesPlaceable == null)
                {
                    multiTimelinesPlaceable = new MultiTimelinesPlaceable(Contract);
                    Ctx.Deps.PlaceableController.PlaceCoroutine(multiTimelinesPlaceable,
                        GameObject.transform.position + Vector3.up * 35, GameObject);
                }
            }
            else
            {
                // Single throws if the contract has no legs.
                contractTimelinePlaceable = new ContractTimelinePlaceable(Contract.Legs.Single());

                Ctx.Deps.PlaceableController.PlaceCoroutine(contractTimelinePlaceable,
                    CurrentPosition + Vector3.up * 50,
                    GameObject);
            }

        }

        /// <summary>
        ///     Hides the timeline panel.
        /// </summary>
        private void HideTimeline()
        {
            if (contractTimelinePlaceable != null)
            {
                contractTimelinePlaceable.Destroy();
                contractTimelinePlaceable = null;
            }

            if (multiTimelinesPlaceable != null)
            {
                multiTimelinesPlaceable.Destroy();
                multiTimelinesPlaceable = null;
            }
        }

        /// <summary>
        ///     Destroy this instance.
        /// </summary>
        public override void Destroy()
        {
            // The detail panel is cleared here as well as by pointer exit or click.
            base.Destroy();
            // Unsubscribes, then removes any panels still open.
            Ctx.Deps.EventManager.InterfaceConfigurationChanged -= OnStackingStateChanged;
            HideTimeline();
            DestroyContractDetailPanel();
        }
    }
}
