/*
 * Wraps one Contract as an info-panel model: it exposes derived values and flags for the contract
 * detail view, and some setters write straight through to the contract. The constructor caches the
 * possible reward improvement and subscribes to TrainScheduleChanged, and the handler refreshes
 * that cache. Cleanup unsubscribes, so it has to run when the panel closes. AcceptContract steps
 * the focus view through the legs one click at a time and accepts only once the last leg has been
 * shown. The nested saved class stores a contract reference and rebuilds the model through the
 * same constructor.
 */
using System;
using System.Collections.Generic;
using Game.Context;
using System.Linq;
using Game.Contract;
using Game.FocusViews;
using Game.Railroad;
using Game.Schedule;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Train;

namespace Game.Hud.InGame.InfoPanel.Variants
{
    public class ContractDetailModel : InfoPanelModel
    {
        [Serializable]
        public class SavedContractDetailModel : SavedInfoPanelModel
        {
            /// <summary>
            /// Only a reference to the contract is serialized. Load resolves it back to the
            /// contract it points to.
            /// </summary>
            private Contract.Contract.SavedContractReference contract;

            private SavedContractDetailModel()
            {
            }

            public SavedContractDetailModel(ContractDetailModel model) : base(model)
            {
                contract = new Contract.Contract.SavedContractReference(model.Contract);
            }

            /// <summary>
            /// Rebuilds the model with the saved location and ownership, then restores the shared
            /// base state. Going through the constructor also re-subscribes the model to schedule
            /// changes.
            /// </summary>
            public override InfoPanelModel Load()
            {
                var model = new ContractDetailModel(contract.Load(), CurrentPanelLocation, Ownership);
                LoadBase(model);
                return model;
            }
        }

        /// <summary>
        /// Extra gate on AcceptButtonInteractable: while this is true, the accept button is never
        /// interactable.
        /// </summary>
        public bool LockedByTutorial;

        public ContractSatisfactionBarModel ContractSatisfactionBarModel;
        /// <summary>
        /// Set by AcceptContract once it has moved the focus view onto the last leg, so the next
        /// accept click accepts even if the focus view shows another leg by then.
        /// </summary>
        private bool allLegsWereShownInFocusView;
        /// <summary>
        /// Cached because computing it goes through the contract. It is refreshed in the
        /// constructor and in OnTrainScheduleChanged, and ImprovementHintDisplayed reads it.
        /// </summary>
        protected int possibleRewardImprovement;
        public override Type ViewType => typeof(ContractDetailView);
        public override bool HasHint => true;
        public override bool HasSettings => false;
        public override bool CanExpand => false;
        public override string PanelIcon => null;
        public override PanelLocation PreferredInstantiateLocation => PanelLocation.Right;

        public string Icon
        {
            get
            {
                // Returns one of two glyph strings: the first when MaxCount is null, the second
                // otherwise.
                if (Contract.MaxCount == null) return "\uF364";
                return "\uE053";
            }
        }

        public string ContractNumber
        {
            get => Contract.ContractNumber;
            set
            {
                Contract.ContractNumber = value;
                // A single leg takes the number unchanged. With several legs each leg gets a
                // letter suffix in order, so number "12" with three legs gives "12A", "12B" and
                // "12C".
                if (Contract.Legs.Count == 1)
                {
                    Contract.Legs.Single().ServiceCode = value;
                    return;
                }

                for (var i = 0; i < Contract.Legs.Count; i++)
                {
                    var letter = (char)('A' + i);
                    Contract.Legs[i].ServiceCode = $"{value}{letter}";
                }
            }
        }

        public TrainType TrainType
        {
            get => Contract.TrainType;
            set => Contract.TrainType = value;
        }

        public int MaxSpeed
        {
            get => Contract.MaxSpeed;
            set => Contract.MaxSpeed = value;
        }

        public int PrimaryResearchAward
        {
            get => Contract.PrimaryResearchAward;
            set => Contract.PrimaryResearchAward = value;
        }

        public int SecondaryResearchAward
        {
            get => Contract.SecondaryResearchAward;
            set => Contract.SecondaryResearchAward = value;
        }

        public float Distance => Contract.LegsDistance;
        public int MandatoryTrains => Contract.MandatoryCount;
        public bool PeriodDisplayed => Contract.MaxCount != 1;
        public TimeSpan Period => Contract.Period;
        public bool StopsAtEveryStation => Contract.StopsAtEveryStation;


        public bool FullDisplay { get; set; }
        public bool IsCustomContract => Contract.IsCustom;

        public bool TravelTimeDisplayed =>
            Contract.TrainType != TrainType.URBAN && !Contract.IsArchived && Contract.Schedule.Any();

        /// <summary>
        /// Sums the scheduled travel time of every leg. Aggregate without a seed throws on an empty
        /// sequence, so this needs at least one leg.
        /// </summary>
        public TimeSpan TravelTimeActual => Contract.Legs.Select(leg => leg.TravelTimeBySchedule)
            .Aggregate((t1, t2) => t1 + t2);

        /// <summary>
        /// Example: with travel time displayed, full display on, a satisfaction ratio of 0.85 and a
        /// cached improvement of 0, the hint shows. A ratio of 0.9 or any non-zero improvement
        /// hides it.
        /// </summary>
        public bool ImprovementHintDisplayed =>
            TravelTimeDisplayed && FullDisplay && ContractSatisfactionBarModel.SatisfactionRatio < 0.9f &&
            possibleRewardImprovement == 0;

        public int PaymentPerInstanceActual => Contract.Legs.Sum(leg => leg.PaymentPerTrainActual);

        public bool AllStationsActive => Contract.Stations.All(station => station.Active);

        public virtual bool CheckIfStationsActive => true;

        /// <summary>
        /// Non-urban contracts always pass. Urban ones need more than one distinct station, so a
        /// schedule A, B, A passes with 2 and A, A fails with 1.
        /// </summary>
        public bool EnoughUniqueStations =>
            Contract.TrainType != TrainType.URBAN || NumOfUniqueScheduledVisits > 1;

        public bool EnoughStations => NumOfScheduledVisits > 1;

        public bool UniqueStationsDisplayed => Contract.TrainType == TrainType.URBAN;

        /// <summary>
        /// First() throws on a contract with no legs.
        /// </summary>
        public int PaymentPerStation => Contract.Legs.First().PaymentPerStationMaximum;

        /// <summary>
        /// For an offered contract with no schedule yet, it shows the count of all active stations
        /// in the repository as an example figure. Otherwise it counts the distinct scheduled
        /// stations.
        /// </summary>
        public int NumberOfStations =>
            NumberOfStationIsIllustrative
                ? Ctx.Deps.StationRepository.GetStations().Count(station => station.Active)
                : NumOfUniqueScheduledVisits;

        private int NumOfScheduledVisits => Contract.Schedule.Count();

        private int NumOfUniqueScheduledVisits =>
            Contract.Schedule.Select(stationVisit => stationVisit.Station).Distinct().Count();

        public bool NumberOfStationIsIllustrative => Contract.Status == ContractStatus.OFFERED &&
                                                     !Contract.Schedule.Any();

        public int AllowedDelay => Contract.AwardAllowance.Minutes;

        public bool NoPathFound =>
            Ctx.Deps.CurrentMode == GameMode.Editor && Contract.Legs.Any(leg => !leg.HasValidRoute);

        public bool TopologyPossiblyOutdated =>
            Ctx.Deps.CurrentMode == GameMode.Editor &&
            Ctx.Deps.GameBoard.Builder.TopologyPossiblyOutdated;

        /// <summary>
        /// Every condition must hold. Virtual, so a subclass can add or replace conditions.
        /// </summary>
        public virtual bool AcceptButtonInteractable =>
            AllStationsActive && EnoughStations && EnoughUniqueStations && !NoPathFound && !LockedByTutorial &&
            !HasAnyUnwantedVisitInThePast();

        public Contract.Contract Contract { get; }

        public virtual bool ControlButtonsVisible => FullDisplay;

        public bool? ContinueFulfilled
        {
            get
            {
                // Null means the continue choice is hidden. It is null for fulfilled, rejected and
                // purged contracts, for a trial whose mandatory trains have all been dispatched,
                // and whenever the control buttons are hidden. Otherwise it is true exactly when
                // MaxCount is null.
                switch (Contract.Status)
                {
                    case ContractStatus.FULFILLED: return null;
                    case ContractStatus.TRIAL when Contract.MandatoryCount == Contract.DispatchedCount:
                        return null;
                    case ContractStatus.REJECTED: return null;
                    case ContractStatus.PURGED: return null;
                    default: return !ControlButtonsVisible ? null : (bool?)(null == Contract.MaxCount);
                }
            }
            set
            {
                // True clears MaxCount. False or null caps MaxCount at MandatoryCount. After that,
                // the contract controller trims the instances beyond the mandatory count.
                Contract.MaxCount = value == true ? null : (int?)Contract.MandatoryCount;
                Ctx.Deps.ContractController.TrimPostMandatoryInstances(Contract);
            }
        }

        public bool StateRelevant
        {
            get
            {
                // Offered and trial contracts are never state-relevant. Any other status is
                // relevant exactly when ContinueFulfilled is null.
                switch (Contract.Status)
                {
                    case ContractStatus.OFFERED: return false;
                    case ContractStatus.TRIAL: return false;
                    default: return null == ContinueFulfilled;
                }
            }
        }

        public ContractDetailModel(Contract.Contract contract, PanelLocation panelLocation,
            PanelOwnership panelOwnership) : base(
            panelLocation, panelOwnership
        )
        {
            Contract = contract;
            ContractSatisfactionBarModel = new ContractSatisfactionBarModel(contract);
            possibleRewardImprovement = Contract.GetPossibleRewardImprovement();
            // This subscription keeps the handler running until Cleanup removes it.
            Ctx.Deps.EventManager.TrainScheduleChanged += OnTrainScheduleChanged;
        }

        public override void Cleanup()
        {
            base.Cleanup();
            Ctx.Deps.EventManager.TrainScheduleChanged -= OnTrainScheduleChanged;
        }

        private void OnTrainScheduleChanged(Train.Train train, IEnumerable<StationVisit> _1, TimeSpan? _2)
        {
            // this event is being triggered by any train, no matter if they are prototype or not
            // this means, there may not be any non-null train
            if (train == null || train.IsPrototype && train.ContractLeg.Contract == Contract)
            {
                // Reached when train is null, or when train is a prototype whose leg belongs to
                // this contract; && binds tighter than ||.
                possibleRewardImprovement = Contract.GetPossibleRewardImprovement();
            }
        }

        public bool HasAnyUnwantedVisitInThePast()
        {
            // The check applies only while a focus view is active. In the editor it also applies
            // only to offered contracts.
            if (!Ctx.Deps.FocusViewController.IsFocusViewActive()) return false;
            if (Ctx.Deps.CurrentMode == GameMode.Editor && Contract.Status != ContractStatus.OFFERED) return false;

            // Shifts each scheduled time by the periods already dispatched. Example: a period of 2
            // h with 3 dispatched gives +6 h, so a visit at 08:00 is compared as 14:00 and counts
            // as past once the current time is later than that.
            var adjustment = Contract.Period * Contract.DispatchedCount;
            var now = Ctx.Deps.GameControllers.TimeController.CurrentTime;
            foreach (var leg in Contract.Legs)
            {
                foreach (var visit in leg.Schedule)
                {
                    if (visit.From + adjustment < now) return true;
                    if (visit.To + adjustment < now) return true;
                }
            }

            return false;
        }

        public void AcceptContract()
        {
            var lastShowedLeg = Ctx.Deps.FocusViewController.GetView<AbstractContractFocusView>().DisplayedLeg;
            // Accepts and closes the focus view once every leg has been stepped through, or when
            // the focus view already shows the last leg.
            if (allLegsWereShownInFocusView || Equals(lastShowedLeg, Contract.Legs.Last()))
            {
                Ctx.Deps.ContractController.AcceptContract(Contract);
                Ctx.Deps.FocusViewController.HideView(true);

                return;
            }

            if (Ctx.Deps.UI.BottomBarController.ActiveBottomBar is ContractFocusBottomBarPlaceable bottomBar)
            {
                // Advances the bottom bar to the leg after the one shown. For three legs, a click
                // while leg 0 is shown moves to leg 1. The next click moves to leg 2 and sets the
                // flag, and the click after that accepts. A leg not found gives IndexOf -1, so the
                // first leg is shown.
                var index = Contract.Legs.IndexOf(lastShowedLeg) + 1;
                bottomBar.ShowLeg(Contract.Legs[index]);
                allLegsWereShownInFocusView = index == Contract.Legs.Count - 1;
            }
        }

        public void RejectContract()
        {
            // Unlike accepting, rejecting needs no stepping through the legs and closes the focus
            // view at once.
            Ctx.Deps.ContractController.Reject(Contract);
            Ctx.Deps.FocusViewController.HideView(true);
        }

        public override SavedInfoPanelModel GetSavedState()
        {
            return new SavedContractDetailModel(this);
        }
    }
}
