/*
 * This model sits behind a reward icon placed at the platform of a train's last scheduled visit.
 * It provides the countdown or overdue time, the research award or "0", alert colors, and the
 * money payable. Reading Alert, through TitleColor or BackgroundIconColor, also updates
 * IsExperiencePointLost and alertBeforeDestroy, so those getters change state. Among the reward
 * icons on one platform, HasHighestPriority decides which one shows. The icon follows its train's
 * selection and highlight events, and it moves on arrival when the last scheduled visit named no
 * platform. It is saved only while not ending, and on load it is dropped if its train is gone or
 * off the board.
 */
using Game.Context;
using Game.Train;
using System;
using System.Linq;
using Game.Placeables;
using UnityEngine;
using Game.Level;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Schedule;
using Game.Score;
using Utils;
using Object = UnityEngine.Object;
using CoachYard = Game.CoachYard;

namespace Game.GameIcons.TrainReward
{
    public class TrainRewardIconPlaceable: GameIconPlaceable
    {
        [Serializable]
        public new class SavedRewardTrainIconPlaceable : AddressablePlaceable.SavedAddressablePlaceable
        {
            private Train.Train.SavedTrainReference train;
            private bool isExperiencePointLost;
            private bool alertBeforeDestroy;
            
            private SavedRewardTrainIconPlaceable()
            {
            }

            public SavedRewardTrainIconPlaceable(TrainRewardIconPlaceable trainRewardIconPlaceable)
                : base(trainRewardIconPlaceable)
            {
                train = new Game.Train.Train.SavedTrainReference(trainRewardIconPlaceable.Train);
                isExperiencePointLost = trainRewardIconPlaceable.IsExperiencePointLost;
                alertBeforeDestroy = trainRewardIconPlaceable.alertBeforeDestroy;
            }

            public override IPlaceable Load()
            {
                var loadedTrain = train.Load();
                // A missing or off-board train yields null, so no icon is recreated for it.
                if (loadedTrain == null || !loadedTrain.OnBoard) return null;
                
                var placeable = new TrainRewardIconPlaceable(uuid, loadedTrain)
                {
                    IsExperiencePointLost = isExperiencePointLost,
                    alertBeforeDestroy = alertBeforeDestroy
                };
                return placeable;
            }
        }

        public readonly Game.Train.Train Train;
        
        public override bool ShouldBeSaved => !HasToBeDestroyed;

        public override Color BorderColor => IsExperiencePointLost ? Ctx.Deps.Colors.ContentErrorColor : base.BorderColor;
        public override string Title
        {
            get
            {
                if (TimeUntilScheduled < TimeSpan.Zero)
                {
                    var minutesOverdue = TimeUntilScheduled.Negate();
                    // Once a train is an hour or more overdue, the title stops counting. For
                    // example, 75 minutes overdue shows "+1h" and 90 seconds overdue shows the
                    // MMSS form of 90 seconds.
                    if (minutesOverdue >= TimeSpan.FromHours(1)) return "+1h";
                }
                
                // Both branches print a positive span, so early and late times look alike apart
                // from the title color.
                return TimeUntilScheduled > TimeSpan.Zero ? Utils.StringUtils.TimeMMSS(TimeUntilScheduled) : StringUtils.TimeMMSS(TimeUntilScheduled.Negate());
            }
        }

        public override string Detail
        {
            get
            {
                // A late visit zeroes the award. Without a contract leg nothing is shown, and a
                // secondary award takes precedence over a primary one.
                if (!Train.AllVisitsOnTime) return "0";
                
                if (Train.ContractLeg == null) return string.Empty;
                
                if (Train.ContractLeg.Contract.SecondaryResearchAward > 0)
                {
                    return Train.ContractLeg.Contract.SecondaryResearchAward.ToString();
                }
                if (Train.ContractLeg.Contract.PrimaryResearchAward > 0)
                {
                    return Train.ContractLeg.Contract.PrimaryResearchAward.ToString();
                }
                return "0";
            }
        }
        
        public string MoneyAmount {
            get
            {
                if (Train.ContractLeg == null)  return null;
                if (!Train.ContractLeg.Contract.IsActive) return null;

                int paymentPerTrain = Train.ContractLeg.PaymentPerTrainActual;
                int penalizedPayment = CryptoCurrencyWallet.ComputeDelayPenalization(Train, Train.LastVisited, Train.LastScheduled).Item1;
                // The payment minus the delay penalty, kept within zero and the full payment. For
                // example, 1000 with a 300 penalty gives 700, and a 1500 penalty gives 0.
                int finalAmount = Mathf.Clamp(paymentPerTrain - penalizedPayment, 0, paymentPerTrain);

                return "<color=#" + ColorUtility.ToHtmlStringRGBA(Ctx.Deps.Colors.HighlightedColor) + "><b>" + "\uF555 " + finalAmount.Money() + "</b></color>";
            }
        }

        public override string Tooltip => Train.ReportingNumber;
        public override string BackgroundIcon => "\uF238";
        public Color TitleColor
        {
            get
            {
                if (IsExperiencePointLost)
                {
                    return Ctx.Deps.Colors.ContentErrorColor;
                }
                
                return Alert ? Ctx.Deps.Colors.UiRed : Ctx.Deps.Colors.DefaultColor;
            }
        }
        public override Color Background => Color.black;
        public Color BackgroundIconColor {
            get
            {
                // The neutral color is used without a contract leg, during an alert, or outside
                // Economy scoring.
                if (Train.ContractLeg == null || Alert || Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Economy)
                {
                    return Ctx.Deps.Colors.SurfaceContentColor;
                }
                return Train.ContractLeg.Contract.SecondaryResearchAward > 0 ? Ctx.Deps.Colors.UiRed : Ctx.Deps.Colors.UiGreen;
            }
        }
        
        public override bool HasToBeDestroyed {
            get
            {
                // The icon ends when its train has no visits, or when the schedule is finished and
                // the last visit has departed (or is missing).
                if (Train == null || Train.ScheduledVisits.Count == 0)
                {
                    return true;
                }

                if (Train.FinishedSchedule)
                {
                    return Train.LastVisited?.Departed ?? true;
                }
                
                return false;
            }
        }

        /// <summary>
        /// This remembers the last alert state, so the alert color survives once HasToBeDestroyed
        /// stops the live check.
        /// </summary>
        private bool alertBeforeDestroy;
        
        /// <summary>
        /// The check order matters. Prototypes never alert, and fully on-time finished trains never
        /// alert. With Economy scoring, a missing contract leg marks the point lost. Otherwise,
        /// reaching zero or negative remaining time alerts; for example, -5 s on an unfinished
        /// schedule sets both IsExperiencePointLost and the alert.
        /// </summary>
        private bool Alert
        {
            get
            {
                if (Train.IsPrototype)
                {
                    return false;
                }

                if (Train.FinishedSchedule && Train.AllVisitsOnTime)
                {
                    return false;
                }

                if (Train.ContractLeg == null && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel == ScoringModel.Economy)
                {
                    IsExperiencePointLost = true;
                    return true;
                }
                if (HasToBeDestroyed) 
                    return alertBeforeDestroy;
                var tooltipShouldAlert = TimeUntilScheduled.TotalSeconds <= 0;
                if (!Train.FinishedSchedule)
                {
                    IsExperiencePointLost = tooltipShouldAlert;
                }
                alertBeforeDestroy = tooltipShouldAlert;
                return tooltipShouldAlert;
            }
        }
        
        public bool IsExperiencePointLost { get; private set; }

        public TimeSpan TimeUntilScheduled
        {
            get
            {
                if (Train.LastScheduled == null) return default;
                // A positive value is time left before the last scheduled visit's end; with no
                // such visit the value is zero.
                return Train.LastScheduled.To - Ctx.Deps.GameControllers.TimeController.CurrentTime;
            }
        }

        public override bool IsSelected
        {
            get => isSelected;
            protected set
            {
                var wasSelected = isSelected;
                isSelected = value;
                if(isSelected) return;
                // Only a true-to-false change collapses the hover, along with the train's board
                // hover.
                if (wasSelected) OnPointerExit();
            }
        }

        public bool HasHighestPriority
        {
            get
            {
                // A departing icon always counts as highest, so its fly-away shows regardless of
                // the others.
                if (HasToBeDestroyed) return true;
                
                var priorityReward = default(TrainRewardIconPlaceable);
                // A platform is either the numbered track or, failing that, the station's first
                // active track. First throws when no track is active.
                var platform = Train.LastScheduled?.PlatformNumber != null
                    ? Train.LastScheduled?.Station.Tracks[(int)Train.LastScheduled?.PlatformNumber]
                    : Train.LastScheduled?.Station.Tracks.Values.First(track => track.Active);
                foreach (var placeable in Ctx.Deps.PlaceableController
                    .GetPlaceablesOfType<TrainRewardIconPlaceable>())
                {
                    if (placeable.HasToBeDestroyed) continue;
                    var placeablePlatform = placeable.Train.LastScheduled?.PlatformNumber != null
                        ? placeable.Train.LastScheduled?.Station.Tracks[
                            (int)placeable.Train.LastScheduled?.PlatformNumber]
                        : placeable.Train.LastScheduled?.Station.Tracks.Values.First(t => t.Active);
                    if (platform != placeablePlatform) continue;

                    // Another highlighted icon on the same platform hides this one unless this one
                    // is selected.
                    if (!IsSelected && placeable != this && placeable.IsHighlighted) return false;
                    
                    // The earliest deadline wins. For example, an icon 30 s overdue (-30 s) beats
                    // one with 45 s left. This icon is in the list, so it competes with itself
                    // too.
                    if (priorityReward == null || placeable.TimeUntilScheduled < priorityReward.TimeUntilScheduled)
                    {
                        priorityReward = placeable;
                    }
                        
                }
                return IsSelected || IsHighlighted || this == priorityReward;
            }
        }
        
        public override Vector3 CurrentPosition => GameObject.transform.position;
        
        public override Vector3 PlacingPosition
        {
            get
            {
                var platformNumber = Train.LastScheduled?.PlatformNumber;
                var track = platformNumber != null ?
                    Train.LastScheduled.Station.Tracks[(int)platformNumber] :
                    Train.LastScheduled.Station.Tracks.Values.First(track => track.Active);

                return GetPlacingPositionOfPlatform(track);
            }
        }


        public TrainRewardIconPlaceable(string uuid, Game.Train.Train train) : base(uuid,
            "Placeables/Game Icons/Train Reward Icon.prefab")
        {
            Train = train;
            Ctx.Deps.EventManager.TrainArrivedToStation += OnTrainArrivedToStation;
            Ctx.Deps.EventManager.TrainHighlightedStateChanged += OnTrainHighlightedStateChanged;
        }

        private void OnTrainHighlightedStateChanged(Train.Train train)
        {
            if (train != Train) return;
            
            IsHighlighted = Train.IsHighlighted;
        }

        protected override void OnTrainSelectedStateChanged(Train.Train train)
        {
            if (train != Train) return;
            
            IsSelected = Train.IsSelected;
        }
        
        protected override void OnGameIconPlaceableClicked(GameIconPlaceable placeable)
        {
            // Clicking another reward icon deselects this one; clicks on itself or on other icon
            // types are ignored.
            if (placeable == this || placeable is not TrainRewardIconPlaceable)
            {
                return;
            }
            IsSelected = false;
        }


        private void OnTrainArrivedToStation(Train.Train train, StationVisit a)
        {
            if(train != Train) return;
            var last = train.ScheduledVisits.Last();
            // This only applies when the last scheduled visit named no platform, so the actual
            // platform is known only after arrival.
            if(last.Platform != null) return;
            
            var index = train.ScheduledVisits.IndexOf(last);
            var at = train.ActualVisits.IndexOf(train.ActualVisits.Last());
            // The move happens only once the train's latest actual visit is at or past the last
            // scheduled one, at the same station. For example, with 3 scheduled and 3 actual
            // visits, index 2 ≥ 2 at the same station passes.
            if(at < index || train.ScheduledVisits[index].Station != train.ActualVisits[at].Station) return;
            var track = train.LastVisited.Platform.PlatformConnection as Track;
            var platformPlacingPosition = GetPlacingPositionOfPlatform(track);
            if (PlacingPosition != platformPlacingPosition)
                GameObject.transform.position = platformPlacingPosition;
        }

        private Vector3 GetPlacingPositionOfPlatform(Track track)
        {
            // The anchor is the track's sink-entry endpoint, falling back to its second endpoint.
            // It is placed 150 units along the route from there and 1 unit nearer on z.
            var nodePoint = track.EndPoints.FirstOrDefault(point => point is SinkEntry);
            var position = track.GetWorldPositionEnRoute((nodePoint?.GridPoint ?? track.EndPointGridPoints[1]), 150f);
            return new Vector3(position.x, position.y, position.z - 1f);
        }

        public override void OnPointerEnter()
        {
            base.OnPointerEnter();
            Train.BoardTrain.OnPointerEnter(null);
        }

        public override void OnPointerClick()
        {
            // Clicks are ignored in construction mode; otherwise they trigger the train's primary
            // action.
            if (Ctx.Deps.ConstructionController.InConstructionMode) return;
            base.OnPointerClick();
            Train.OnPrimaryAction();
        }

        public override void OnPointerExit()
        {
            base.OnPointerExit();
            Train.BoardTrain.OnPointerExit(null);
        }

        public override void PlaceObject(GameObject gameObject, Vector3 position, bool inBuildMode = true)
        {
            base.PlaceObject(gameObject, position, inBuildMode);
            // The icon is pulled one unit toward negative z after placement.
            gameObject.transform.position -= Vector3.forward;
        }

        public override SavedPlaceableState GetSavedState()
        {
            return new SavedRewardTrainIconPlaceable(this);
        }

        public override void Destroy()
        {
            base.Destroy();
            Ctx.Deps.EventManager.TrainArrivedToStation -= OnTrainArrivedToStation;
            Ctx.Deps.EventManager.TrainHighlightedStateChanged -= OnTrainHighlightedStateChanged;
        }
    }
}
