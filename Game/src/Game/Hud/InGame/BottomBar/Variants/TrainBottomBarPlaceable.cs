/*
 * Model behind the train bottom bar: it wraps one train and exposes flags and values for the view,
 * plus action methods that forward to the train, camera, menu and focus-view controllers. Most
 * members read live state on each access instead of caching it. The constructor subscribes to
 * contract rejections and Destroy unsubscribes, so Destroy must run when the bar is dropped. When
 * a trial contract that uses this train as a leg prototype is rejected, or when ShiftLeg is
 * called, the bar is swapped for another placeable through the bottom bar controller.
 */
using System;
using System.Linq;
using Game.Context;
using Game.GameIcons.TrainReuseConfirmationIcon;
using Game.Level;
using Game.Schedule;
using Game.Train;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class TrainBottomBarPlaceable : BottomBarPlaceable
    {
        /// <summary>
        /// This returns true unconditionally, which marks every instance for pooling.
        /// </summary>
        public override bool ShouldBePooled { get => true; }
        
        public Train.Train Train { get; private set; }
        TrainReuseConfirmationPlaceable trainReuseConfirmationPlaceable;

        public string TrainName => Train.ReportingNumber;

        public TrainBottomBarPlaceable(Train.Train train) : base("Assets/Prefabs/UI/New Blocks/In Game/Bottom Bars/Train Bottom Bar.prefab")
        {
            Train = train;
            Ctx.Deps.EventManager.ContractRejected += OnContractRejected;
        }

        public override void Destroy()
        {
            Ctx.Deps.EventManager.ContractRejected -= OnContractRejected;
            base.Destroy();
        }

        void OnContractRejected(Contract.Contract contract, Contract.ContractStatus oldStatus)
        {
            // Only rejections of contracts that were in TRIAL matter; all other old statuses are
            // ignored.
            if (oldStatus != Contract.ContractStatus.TRIAL)
            {
                return;
            }
            
            // The handler goes on only if at least one leg of the rejected contract uses this
            // train as its prototype.
            if (!contract.Legs.Any(leg => Train == leg.Prototype))
            {
                return; // If the contract is not from the train, we don't care
            }

            // Replaces this bar with a new general bar.
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new GeneralBottomBarPlaceable());
        }

        public bool CameraIsFollowingTrain => Ctx.Deps.CameraController.FollowedTrain == Train;

        public bool ShuntingPossible { get => Train.CanToggleShunting(); }
        public bool ShuntingUnlocked { get => Ctx.Deps.ResearchController.HasResearched(ResearchController.Research.ShuntingCommands); }

        public bool TrainIsShunting { get => Train.OperationMode == OperationMode.Shunting; }
        public bool TrainHasLocomotive { get => Train.Vehicles.Any(vehicle => vehicle.HasControlPost); }

        public bool CanDisableAutomation { get => Train.OnBoard && Ctx.Deps.ResearchController.IsAutomationEnabled; }
        public bool CanReverse { get => Train.OnBoard && Train.CanReverse(); }
        public bool TrainStoppingToReverse { get => Train.StopReasons.Contains(StopReason.Reversing); }

        /// <summary>
        /// Ad hoc trains short-circuit to false before FirstScheduled is read; all three waiting
        /// flags use this guard.
        /// </summary>
        public bool WaitingForArrival { get => !Train.AdHoc && Train.FirstScheduled.Station.ArrivalWaitingTrains.Contains(Train); }
        /// <summary>
        /// Waiting for rolling stock and waiting in the coach yard both need the train in
        /// ReuseWaitingTrains and differ only by WaitsInCoachYard, so at most one of them is true.
        /// </summary>
        public bool WaitingForRollingStock { get => !Train.AdHoc && Train.FirstScheduled.Station.ReuseWaitingTrains.Contains(Train) && !Train.WaitsInCoachYard; }
        public bool WaitingInCoachYard { get => !Train.AdHoc && Train.FirstScheduled.Station.ReuseWaitingTrains.Contains(Train) && Train.WaitsInCoachYard; }
        /// <summary>
        /// This is true only for a train that has no boarding train, has visited no station yet and
        /// is not initialized.
        /// </summary>
        public bool ScheduledForLater { get => Train.BoardTrain == null && Train.FirstVisited == null && !Train.Initialized; }

        /// <summary>
        /// This needs a loaded level with the Economy scoring model and a contract behind the
        /// train's leg; the null-conditional chain gives false when the train, its leg or the
        /// contract is null.
        /// </summary>
        public bool CanShowActiveContract { get => Ctx.Deps.LevelController.CurrentLevel != null && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy && Train?.ContractLeg?.Contract != null; }
        
        /// <summary>
        /// With no contract leg, the lifted comparison of null with 1 is false, so trains without a
        /// contract count as single-leg.
        /// </summary>
        public bool IsMultiLeg { get => Train.ContractLeg?.Contract.Legs.Count > 1; }
        public bool HasPreviousLeg { get => Train.PreviousLegTrain != null; }
        public bool HasNextLeg { get => Train.NextLegTrain != null; }

        public bool IsRewardValid { get {
            // A finished train is valid only if every visit was on time. Otherwise the next
            // visit's end must still be ahead: To 10:05:00 at current time 10:04:30 leaves 30
            // seconds and returns true, while exactly 10:05:00 leaves 0 and returns false.
            if (Train.FinishedSchedule)
            {
                return Train.AllVisitsOnTime;
            }
            else
            {
                StationVisit nextVisit = Train.NextStationVisit();
                if (nextVisit == null)
                {
                    // An unfinished schedule with no upcoming visit counts as invalid.
                    return false;
                }

                return nextVisit.To.Subtract(Ctx.Deps.GameControllers.TimeController.CurrentTime).TotalSeconds > 0;
            }} }

        /// <summary>
        /// Point rewards appear only outside the Economy model, and only when the train has a leg
        /// and at least one research award is positive.
        /// </summary>
        public bool PointRewardsShown => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy &&
                                         Train.ContractLeg != null && (PrimaryResearchAward > 0 || SecondaryResearchAward > 0);
        public int PrimaryResearchAward => Train.ContractLeg.Contract.PrimaryResearchAward;
        public int SecondaryResearchAward => Train.ContractLeg.Contract.SecondaryResearchAward;

        public Train.Train PreviousLegTrain { get => Train.PreviousLegTrain; }
        public Train.Train NextLegTrain { get => Train.NextLegTrain; }
        /// <summary>
        /// Finds the train on the same contract leg whose ordinal is one lower; for example,
        /// ordinal 3 looks for 2. FirstOrDefault gives null when there is none.
        /// OrdinalInContract.Value is read, so the ordinal must be set whenever ContractLeg is.
        /// </summary>
        public Train.Train PreviousInstance { get => Train.ContractLeg != null
            ? Ctx.Deps.TrainRepository.GetTrainsByContractLeg(Train.ContractLeg).FirstOrDefault(train => train.OrdinalInContract == Train.OrdinalInContract.Value - 1)
            : null; }
        /// <summary>
        /// This is the same lookup as PreviousInstance, with the ordinal plus one.
        /// </summary>
        public Train.Train NextInstance { get => Train.ContractLeg != null
            ? Ctx.Deps.TrainRepository.GetTrainsByContractLeg(Train.ContractLeg).FirstOrDefault(train => train.OrdinalInContract == Train.OrdinalInContract.Value + 1)
            : null; }

        bool UserRequestedStop => Train.StopReasons.Contains(StopReason.User);
        
        /// <summary>
        /// The stop and start buttons exclude each other: both need a non-editor mode and an
        /// on-board train, and UserRequestedStop decides which one shows.
        /// </summary>
        public bool ShowStopTrainButton { get => Ctx.Deps.CurrentMode != GameMode.Editor && Train.OnBoard && !UserRequestedStop; }
        public bool ShowStartTrainButton { get => Ctx.Deps.CurrentMode != GameMode.Editor && Train.OnBoard && UserRequestedStop; }
        public StationVisit NextVisit { get => Train.ScheduledVisits.FirstOrDefault(); }

        public bool IsRejected { get => Train.ContractLeg?.Contract.Status == Contract.ContractStatus.REJECTED; }

        public bool DetachedTrainShown { get => Train.DetachmentOf != null; }
        public string DetachedTrainName { get => Train.DetachmentOf?.ReportingNumber; }
        
        public void ShowActiveContract(bool show)
        {
            // Only true opens the focus view; false does nothing here.
            if (show)
            {
                Ctx.Deps.FocusViewController.ShowView(new FocusViews.ActiveContractFocusView(Train.ContractLeg), Train.ContractLeg.Contract);
            }
        }

        public void DisableAutomation(bool automationDisabled)
        {
            Train.AutomationDisabled = automationDisabled;
        }

        public void ToggleShowActiveContract(bool show)
        {
            // True opens the contracts menu at the train's contract; false hides the contracts
            // menu.
            if (show)
            {
                Ctx.Deps.MenuController.ShowContracts(Train.ContractLeg.Contract);
            }
            else
            {
                Ctx.Deps.MenuController.HideContracts();
            }
        }

        public void ToggleTrainShunting()
        {
            Ctx.Deps.FocusViewController.ShowView(new FocusViews.TrainShuntingQueueFocusView(), Train);
        }
        public void ReverseTrain()
        {
            // Flips the pending reverse request: it is set if not pending and cancelled if it
            // already is.
            Train.ToggleReverse(!Train.ReverseOnceStopped);
        }

        public void StopTrain() {
            Train.Stop();
        }
        public void StartTrain() {
            Train.Start();
        }

        public void FocusOnTrain() {
            Ctx.Deps.CameraController.FocusCameraToTrain(Train);
        }
        public void FollowTrain() {
            Ctx.Deps.CameraController.FollowTrain(Train);
        }
        public void StopFollowingTrain() {
            Ctx.Deps.CameraController.StopFollowing();
        }

        public void ClearTrainSelection()
        {
            // IsSelected is assigned only when its value would change.
            if (Train.IsSelected)
            {
                Train.IsSelected = false;
            }
        }

        public void SelectTrain()
        {
            // IsSelected is assigned only when its value would change.
            if (!Train.IsSelected)
            {
                Train.IsSelected = true;
            }
        }

        // Shifts to next/prev leg
        public void ShiftLeg(int direction) {
            // Only -1 (previous leg) and 1 (next leg) are accepted; any other value throws.
            if (direction != -1 && direction != 1) throw new NotImplementedException("Received invalid direction");

            Train.Train destinationLegTrain = direction == -1 ? PreviousLegTrain : NextLegTrain;
            // A new bar is opened for the neighbouring leg's train instead of retargeting this
            // one.
            Ctx.Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(destinationLegTrain));
        }

        public void FocusOnDetached()
        {
            // Moves the camera to the train this one was detached from; DetachedTrainShown reports
            // whether there is such a train.
            Ctx.Deps.CameraController.FocusCameraToTrain(Train.DetachmentOf);
        }
    }
}
