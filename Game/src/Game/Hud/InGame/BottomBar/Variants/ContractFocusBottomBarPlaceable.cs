/*
 * Tracks which leg of a contract is selected in the contract focus bottom bar and keeps that index
 * in step with the AbstractContractFocusView. Editing actions go to callbacks given at
 * construction. One public constructor supplies waypoint callbacks for ordinary contracts. The
 * other supplies visit, leg and waypoint-generation callbacks for custom contracts, plus an
 * optional required first station. Both chain to a private constructor that takes the displayed
 * leg from the focus view.
 */
using System;
using System.Linq;
using Game.Contract;
using Game.Context;
using Game.FocusViews;
using Game.Schedule;

namespace Game.Hud.InGame.BottomBar.Variants
{
    /// <summary>
    /// The placeable that is used for the contract focus bottom bar.
    /// </summary>
    public class ContractFocusBottomBarPlaceable : FocusBottomBarPlaceable
    {
        /// <summary>
        /// Which schedule the bar displays; ShownVisits picks the value.
        /// </summary>
        public enum EShownVisits
        {
            ContractWaypoints,
            PrototypeSchedule,
            EditorSchedule
        }

        /// <summary>
        /// Index into Contract.Legs of the selected leg, set through IndexOf, so the leg it comes
        /// from must belong to the contract for SelectedLeg to work.
        /// </summary>
        private int legIdx;

        public bool IsMultiLeg => Contract.Legs.Count > 1;
        public bool CanBeMultiLeg => Contract.TrainType == TrainType.REG;
        public bool HasPreviousLeg => legIdx > 0;
        /// <summary>
        /// With three legs and legIdx 1, HasPreviousLeg and HasNextLeg are both true; at index 2
        /// only HasPreviousLeg is.
        /// </summary>
        public bool HasNextLeg => legIdx < Contract.Legs.Count - 1;
        /// <summary>
        /// Waypoints can be generated only when the selected leg has at least two scheduled stops.
        /// </summary>
        public bool GenerateWaypointsPossible => SelectedLeg.Schedule.Count >= 2;
        public bool CanRemoveCurrentLeg => Contract.Legs.Count > 1 && !LegRemovalBlockedByStationRequirement;
        
        public bool LegRemovalBlockedByStationRequirement
        {
            get
            {
                // The first leg can be removed only if the second leg starts at the required
                // station, or no station is required. With
                // one leg it is always blocked.
                if (legIdx == 0)
                {
                    return Contract.Legs.Count == 1 || (RequiredFirstStation != null && Contract.Legs[1].Schedule.FirstOrDefault()?.Station != RequiredFirstStation);
                }

                return false;
            }
        }
        /// <summary>
        /// A missing construction task counts as not in progress, so this is true only while a task
        /// exists and has not finished.
        /// </summary>
        public bool TopologyCalculationInProgress => !(Ctx.Deps.TopologyRepository.TopologyConstructionProgress?.IsCompleted ?? true);
        public bool TopologyPossiblyOutdated => Ctx.Deps.GameBoard.Builder.TopologyPossiblyOutdated;

        public Contract.ContractLeg SelectedLeg
        {
            get => Contract.Legs[legIdx];
            set => legIdx = Contract.Legs.IndexOf(value);
        }
        
        public bool CustomContract { get; }

        public ContractFocusBottomBarPlaceable.EShownVisits ShownVisits
        {
            get
            {
                // Checked in this order: editor mode or a custom contract use the editor schedule,
                // an offered contract shows its waypoints, and otherwise the selected leg's
                // prototype schedule is used if it has one.
                if (Ctx.Deps.CurrentMode == GameMode.Editor)
                {
                    return EShownVisits.EditorSchedule;
                }
                if (CustomContract)
                {
                    return EShownVisits.EditorSchedule;
                }
                if (Contract.Status == ContractStatus.OFFERED)
                {
                    return EShownVisits.ContractWaypoints;
                }
                else
                {
                    if (SelectedLeg.Prototype != null)
                    {
                        return EShownVisits.PrototypeSchedule;
                    }

                    return EShownVisits.ContractWaypoints;
                }
            }
        }
        
        public bool ShowOffered
        {
            get
            {
                var status = Contract.Status;
                // True for OFFERED or TRIAL status and false for any other.
                return !(status != ContractStatus.OFFERED && status != ContractStatus.TRIAL);
            }
        }

        public TimeSpan TimeOffset { get; }

        /// <summary>
        /// Kept in player settings; turning it on refocuses the current view at once, while turning
        /// it off does not.
        /// </summary>
        public bool FocusToRoute
        {
            get => PlayerSettings.GetFocusToRouteInOfferedContractFocusViewEnabled();
            set
            {
                PlayerSettings.SetFocusToRouteInOfferedContractFocusViewEnabled(value);
                if (value)
                {
                    Ctx.Deps.FocusViewController.RefocusCurrentView();
                }
            }
        }

        /// <summary>
        /// Each constructor sets one group of callbacks and nulls the others, so only the methods
        /// backed by the chosen constructor may be called; calling another one invokes a null
        /// delegate and throws.
        /// </summary>
        private readonly Action<StationVisit> addWaypointCallback;
        private readonly Action<StationVisit> removeWaypointCallback;
        
        private readonly Action<int, StationVisit> addVisitCallback;
        private readonly Action<StationVisit> removeVisitCallback;

        private readonly Action<int> addLegCallback;
        private readonly Action<int> removeLegCallback;

        private readonly Action generateWaypointsCallback;

        public Contract.Contract Contract { get; }
        
        public Railroad.Station RequiredFirstStation { get; }

        public ContractFocusBottomBarPlaceable(Contract.Contract contract, TimeSpan timeOffset, Action<StationVisit> addWaypointCallback = null, Action<StationVisit> removeWaypointCallback = null) : this(contract, timeOffset)
        {
            this.addWaypointCallback = addWaypointCallback;
            this.removeWaypointCallback = removeWaypointCallback;
            
            addVisitCallback = null;
            removeVisitCallback = null;

            addLegCallback = null;
            removeLegCallback = null;

            generateWaypointsCallback = null;

            CustomContract = false;
            RequiredFirstStation = null;
        }
        
        public ContractFocusBottomBarPlaceable(Contract.Contract contract, TimeSpan timeOffset, Action<int, StationVisit> addVisitCallback, Action<StationVisit> removeVisitCallback, Action<int> addLegCallback, Action<int> removeLegCallback, Action generateWaypointsCallback, Railroad.Station requiredFirstStation = null) : this(contract, timeOffset)
        {
            addWaypointCallback = null;
            removeWaypointCallback = null;
            
            this.addVisitCallback = addVisitCallback;
            this.removeVisitCallback = removeVisitCallback;

            this.addLegCallback = addLegCallback;
            this.removeLegCallback = removeLegCallback;

            this.generateWaypointsCallback = generateWaypointsCallback;

            // Only this constructor marks the contract as custom, which makes ShownVisits return
            // EditorSchedule.
            CustomContract = true;
            RequiredFirstStation = requiredFirstStation;
        }

        private ContractFocusBottomBarPlaceable(Contract.Contract contract, TimeSpan timeOffset) : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Contract Focus Bottom Bar.prefab")
        {
            Contract = contract;
            TimeOffset = timeOffset;
            // Runs before either public constructor's body and needs a contract focus view to
            // exist, because its result is dereferenced.
            legIdx = Contract.Legs.IndexOf(Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>().DisplayedLeg);
        }

        public override void Refresh()
        {
            var focusView = Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>();
            
            // Without a focus view, neither the index nor the base refresh is updated.
            if (focusView == null)
            {
                return;
            }
            
            legIdx = Contract.Legs.IndexOf(focusView.DisplayedLeg);

            base.Refresh();
        }

        public void ShiftLeg(int direction)
        {
            if (direction != -1 && direction != 1)
            {
                throw new NotImplementedException("Received invalid direction");
            }

            legIdx += direction;
            // Count is added before the modulo because C# % keeps the sign of the left operand;
            // with 3 legs, index 0 shifted by -1 becomes (-1+3)%3 = 2, and index 2 shifted by +1
            // becomes 0.
            legIdx = (legIdx + Contract.Legs.Count) % Contract.Legs.Count;
            // Unlike ShowLeg, this requires a focus view to exist.
            Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>().ShowLeg(SelectedLeg);
        }

        public void ShowLeg(Contract.ContractLeg legToShow)
        {
            legIdx = Contract.Legs.IndexOf(legToShow);
            Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>()?.ShowLeg(SelectedLeg);
        }

        public void AddWaypoint(StationVisit after)
        {
            addWaypointCallback(after);
        }

        public void RemoveWaypoint(StationVisit stationVisit)
        {
            removeWaypointCallback(stationVisit);
        }

        public void AddVisit(int legIndex, StationVisit stationVisit)
        {
            addVisitCallback(legIndex, stationVisit);
        }

        public void RemoveVisit(StationVisit stationVisit)
        {
            removeVisitCallback(stationVisit);
        }

        /// <summary>
        /// The leg callbacks receive the selected index, so legIdx decides which leg they act on.
        /// </summary>
        public void AddLeg()
        {
            addLegCallback(legIdx);
        }

        public void RemoveLeg()
        {
            removeLegCallback(legIdx);
        }

        public void GenerateWaypoints()
        {
            generateWaypointsCallback();
        }

        public void RecalculateDistanceMatrix()
        {
            // A rebuild that is already running is left alone instead of starting a second one.
            if (TopologyCalculationInProgress)
            {
                return;
            }

            Ctx.Deps.TopologyRepository.Clear();
            // The repository is emptied first, then the builder's topology construction runs as a
            // coroutine hosted by GameController.
            Ctx.Deps.GameController.StartCoroutine(Ctx.Deps.GameBoard.Builder.ConstructTopologyDescriptors());
        }
    }
}
