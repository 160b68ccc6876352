/*
 * Track accessory on a station platform that, when a train arrives or makes contact, gives it a
 * rule-chosen list of shunting commands. Both automation hooks share one path: check the train is
 * eligible, pick the best matching StablingRule, clone its commands onto the train's queue, and
 * start the first one at once if it targets this track's own end points. Rules match on the next
 * contract leg's first and second stations, the end point the train heads towards and where its
 * control-post vehicles sit; the more specific rule wins. Rules are also saved, pasted and
 * validated as the sensor's configuration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Board;
using Game.Building.ShuntingSensor;
using Game.Context;
using Game.Maintenance;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Schedule;
using static Game.Score.Wallet;
using Game.Train;
using Game.Shunting;
using Game.Shunting.DetachLoco;
using Game.Shunting.GoToSignal;
using UnityEngine;

namespace Game.Building.StablingSensor {
    public class StablingSensor : TrackAccessory, IArrivalAutomationHandler, IContactAutomationHandler, IRequiringUpkeep {
        /// <summary>
        /// Null when the sensor is unattached or its connection is not a platform connection, and
        /// Station is then null too.
        /// </summary>
        public IPlatformConnection PlatformConnection => this.BelongsTo?.Connection as IPlatformConnection;
        public Station Station => PlatformConnection?.Platform.Station;
        public override float Length => 0;
        
        /// <summary>
        /// Rules keep insertion order. MatchingRule ranks them by specificity, and OrderBy is
        /// stable, so equal ranks keep this order.
        /// </summary>
        public List<StablingRule> StablingRules { get; } = new List<StablingRule>();

        public StablingSensor(Vector2 gridPoint, BoardStablingSensor boardStablingSensor = null) : base(gridPoint) {
            this.BoardNode = boardStablingSensor;
        }

        public override string GetNamePrefix() {
            return "StablingSensor";
        }

        public override ISavedRailNetworkData GetSavedRailNetworkData() {
            return new SavedRailNetworkData(this);
        }
        
        public override ISavedNodeState GetSavedState() {
            return new SavedStablingSensorState(this);
        }

        public override int ExecutionOrder => 32;

        /// <summary>
        /// Read from the building item registered for this sensor; a missing upkeep counts as 0.
        /// </summary>
        public int Upkeep => Ctx.Deps.BuildingItemRepository.GetItem(this).Upkeep.GetValueOrDefault();
        
        /// <summary>
        /// A train qualifies only if it is not shunting, has finished its schedule, is a keep type,
        /// has no rejected contract and some rule matches it.
        /// </summary>
        public override bool IsTrainEligible(Train.Train train) {
            if (!base.IsTrainEligible(train)) { return false; }
            if (train.OperationMode == OperationMode.Shunting) { return false; }
            if (!train.FinishedSchedule) { return false; }
            if (!train.IsKeepType) { return false; }
            if (train.ContractLeg?.Contract?.Status == Contract.ContractStatus.REJECTED) { return false; }

            return MatchingRule(train) != null;
        }
        
        public bool TriggerContactAutomation(Train.Train train) {
            return TriggerAutomation(train);
        }

        public bool TriggerArrivalAutomation(Train.Train train) {
            return TriggerAutomation(train);
        }

        /// <summary>
        /// Returns true once the rule's commands are on the train's queue, even when none is
        /// started here.
        /// </summary>
        private bool TriggerAutomation(Train.Train train) {
            // Without a connection there are no end points to match, so nothing happens.
            if (BelongsTo.Connection == null) { return false; }

            if (!IsTrainEligible(train)) { return false; }
            // IsTrainEligible already ran MatchingRule; it runs again here to get the rule itself.
            var matchingRule = MatchingRule(train);
            if (matchingRule == null) { return false; } 
            // A rule with no commands has nothing to hand over, so the train is left alone.
            if (matchingRule.ShuntingQueue.Queue.Count == 0) { return false; }

            // Each command is cloned rather than shared with the rule, and is appended behind any
            // commands the train already has.
            matchingRule.ShuntingQueue.Queue.ForEach(command => train.ShuntingQueue.Queue.Enqueue(command.Clone()));

            // Only the head of the train's queue is checked. It starts at once when it names one
            // of this track's end points; otherwise nothing more is done here.
            switch (train.ShuntingQueue.Queue.Peek()) {
                case GoToSignalShuntingCommand goToSignalCommand when BelongsTo.Connection.EndPoints.Contains(goToSignalCommand.SignalToGoTo):
                    train.ShuntingQueue.Queue.Dequeue();
                    train.ShuntingQueue.SetCurrentlyExecuted(goToSignalCommand, null);
                    // A train facing the other end reverses so that it heads for the target
                    // signal.
                    if (train.HeadsTowards != goToSignalCommand.SignalToGoTo) {
                        train.ReverseAsap();
                    }
                    break;

                // Detaching starts only for a standing train; a moving train keeps the command at
                // the head of its queue.
                case DetachLocoShuntingCommand detachLocoCommand when BelongsTo.Connection.EndPoints.Contains(detachLocoCommand.DetachTowards) && train.CurrentSpeed == 0:
                    train.ShuntingQueue.Queue.Dequeue();
                    train.ShuntingQueue.SetCurrentlyExecuted(detachLocoCommand, null);
                    detachLocoCommand.Trigger(ref train, null);
                    break;
            }

            return true;
        }

        /// <summary>
        /// Runs the filters in turn and returns the most specific rule left, or null. Example: a
        /// train's next leg visits A then B. A rule with origin A and direction B ranks 0, a rule
        /// with only origin A ranks 1 and a rule with neither ranks 2, so the first is chosen.
        /// </summary>
        private StablingRule MatchingRule(Train.Train train) {
            return StablingRules
                .Where(rule => {
                    // An empty origin list matches any train; otherwise it must contain the first
                    // station of the train's next contract leg.
                    if ((rule).NextLegOrigin.Count != 0) {
                        return (rule).NextLegOrigin.Contains(train.ContractLeg.Next?.Schedule.FirstOrDefault()?.Station);
                    } else {
                        return true;
                    }
                })
                .Where(rule => {
                    if ((rule).NextLegDirection.Count != 0) {
                        // Direction is checked against the second stop of the next leg. With fewer
                        // than two stops the lookup gives null.
                        return (rule).NextLegDirection.Contains(train.ContractLeg.Next?.Schedule.Skip(1).FirstOrDefault()?.Station);
                    } else {
                        return true;
                    }
                })
                .Where(rule => rule.TowardsPoint == train.HeadsTowards)
                .Where(rule => {
                    // Only the first and last vehicles are checked. A single vehicle with a
                    // control post is both first and last, so it matches LocoBoth but not
                    // LocoFront or LocoBack.
                    switch (rule.Composition) {
                        case StablingRule.StablingRuleComposition.Any:
                            return true;
                        case StablingRule.StablingRuleComposition.LocoFront:
                            return train.Vehicles.First().HasControlPost && !train.Vehicles.Last().HasControlPost;
                        case StablingRule.StablingRuleComposition.LocoBack:
                            return !train.Vehicles.First().HasControlPost && train.Vehicles.Last().HasControlPost;
                        case StablingRule.StablingRuleComposition.LocoBoth:
                            return train.Vehicles.First().HasControlPost && train.Vehicles.Last().HasControlPost;
                        default:
                            throw new NotImplementedException($"Unknown composition {rule.Composition}");
                    }
                })
                .OrderBy(rule => {
                    // Each empty list adds 1, so a lower sum means a more specific rule.
                    int originCw = rule.NextLegOrigin.Count != 0 ? 0 : 1;
                    int destCw = rule.NextLegDirection.Count != 0 ? 0 : 1;
                    return originCw + destCw;
                })
                .FirstOrDefault();
        }

        public override void ClearConfiguration() {
            StablingRules.Clear();
        }

        protected override void UpdateConfiguration() {
            // nothing to do
        }

        public override bool IsConfigurationValid() {
            // A sensor with no rules counts as unconfigured; otherwise every rule must pass its
            // simulation.
            return StablingRules.Any() && StablingRules.All(rule => rule.IsValid);
        }

        public override void PasteConfig(ISavedNodeState savedState) {
            // Clearing is needed because Load appends to the rule list.
            StablingRules.Clear();
            (savedState as SavedStablingSensorState)?.Load(this, Ctx.Deps.NodeRepository);
            // The source sensor's connection is used to map end points and command targets from
            // the copied track onto this one; it is null when the source is not a stabling sensor.
            var toConnection = (savedState.StateHolder as StablingSensor)?.BelongsTo.Connection;
            foreach (var rule in StablingRules) {
                // Fresh uuids keep pasted rules distinct from the source's rules.
                rule.NewUuid();
                rule.TowardsPoint = toConnection?.MatchingEndpoint(rule.TowardsPoint, BelongsTo.Connection);
                rule.ShuntingQueue.FixFor(toConnection, BelongsTo.Connection);
            }
            CheckConfiguration();
            OnConfigurationPasted();
        }

        public override bool IsConfigTransferable(ISavedNodeState savedState) {
            return savedState is SavedStablingSensorState;
        }
        
        public override IEnumerable<IConfigTransferable> NeighboursForConfigPaste() {
            // Paste candidates are the transferable accessories on every platform track of this
            // sensor's station.
            return Station.Tracks.Values.SelectMany(track => track.Platform.BelongsTo.TrackAccessories.OfType<IConfigTransferable>());
        }

        public void OnUpkeepCollected() {
            // Shows the upkeep as a negative floating warning text at the sensor's board position.
            ScrollText.ShowText((-Upkeep).ToString(), BoardObject.GameObject.transform.position, ScrollText.Type.Warning, true, 7);
        }

        /// <summary>
        /// One set of conditions plus the commands to hand a matching train. An empty station list
        /// accepts any station, and TowardsPoint picks the direction.
        /// </summary>
        public class StablingRule : IShuntingRule {
            public string Uuid;
            
            public Point TowardsPoint { get; set; } = null;
            
            public List<Station> NextLegOrigin { get; set; } = new List<Station>();
            
            public List<Station> NextLegDirection { get; } = new List<Station>();
            
            public enum StablingRuleComposition {
                Any,
                LocoFront,
                LocoBack,
                LocoBoth
            }
            
            public StablingRuleComposition Composition { get; set; } = StablingRuleComposition.Any;
            
            public ShuntingQueue ShuntingQueue { get; } = new ShuntingQueue();

            /// <summary>
            /// A rule with no commands is valid. Otherwise its queue is simulated from TowardsPoint
            /// as a semaphore, and any step error makes it invalid; a target that is not a
            /// semaphore is passed as null.
            /// </summary>
            public bool IsValid => ShuntingQueue.Queue.Count == 0 || ShuntingQueue.Simulate(TowardsPoint as Semaphore).All(step => !step.errorOccured);
            
            /// <summary>
            /// Only semaphores and sink entries count as usable target points.
            /// </summary>
            public bool IsPointValid => TowardsPoint is Semaphore or SinkEntry;

            /// <summary>
            /// A given uuid is kept, as when loading; otherwise a new one is generated.
            /// </summary>
            private StablingRule(string uuid = null) { Uuid = uuid ?? Guid.NewGuid().ToString(); }
            public StablingRule(Point towardsPoint, string uuid = null) : this(uuid) {
                TowardsPoint = towardsPoint;
            }
            public void NewUuid() { Uuid = Guid.NewGuid().ToString(); }
        }

        [Serializable]
        public class SavedRailNetworkData : TrackAccessory.SavedRailNetworkData<StablingSensor> {
            private SavedRailNetworkData() {
            }

            public SavedRailNetworkData(StablingSensor stablingSensor) : base(stablingSensor) {
            }

            /// <summary>
            /// Restores only the grid position; the rules come from SavedStablingSensorState.
            /// </summary>
            public override Node Create() {
                return new StablingSensor(gridPoint);
            }
        }
    }
}
