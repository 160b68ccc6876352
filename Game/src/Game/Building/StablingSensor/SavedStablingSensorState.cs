/*
 * Turns a stabling sensor's rules into a serializable form and rebuilds them onto a sensor when
 * loading. The constructor snapshots each rule as a SavedStablingRule. Load runs the base node
 * load, then turns every saved rule back into a live rule and appends it to the sensor's list, so
 * the list should be empty beforehand; PasteConfig clears it first. Older saves are upgraded while
 * loading. A rule with no target point becomes two rules, one for each end point of the
 * connection. A missing origin list defaults to the sensor's own station.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Building.ShuntingSensor;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using Game.Shunting;
using ObjectUtils = Utils.ObjectUtils;

namespace Game.Building.StablingSensor {
    [Serializable]
    public class SavedStablingSensorState : SavedNodeState {
        private List<SavedStablingRule> stablingRules;

        protected SavedStablingSensorState() {
        }

        public SavedStablingSensorState(StablingSensor stablingSensor) : base(stablingSensor) {
            // Each live rule becomes one saved rule, in list order.
            this.stablingRules = stablingSensor.StablingRules.Select(stablingRule => new SavedStablingRule(stablingRule)).ToList();
        }

        public override void Load(Node toNode, INodeRepository nodeRepository) {
            base.Load(toNode, nodeRepository);

            var stablingSensor = toNode as StablingSensor;
            // Only a real stabling sensor receives rules; any other node gets just the base state.
            if (stablingSensor == null) { return; }
            
            foreach (var savedRule in stablingRules) {
                var currentRule = savedRule.Load();
                stablingSensor.StablingRules.Add(currentRule);
                // A rule saved without a target point is split. The loaded rule is pinned to end
                // point 0, and a second copy with a fresh uuid is added for end point 1, with the
                // sensor's station as its origin.
                if (currentRule.TowardsPoint == null) {
                    currentRule.TowardsPoint = stablingSensor.BelongsTo.Connection.EndPoints[0];
                    var previousRule = savedRule.Load();
                    previousRule.NewUuid();
                    previousRule.TowardsPoint = stablingSensor.BelongsTo.Connection.EndPoints[1];
                    previousRule.NextLegOrigin = new List<Station>(){stablingSensor.Station};
                    stablingSensor.StablingRules.Add(previousRule);
                }

                // The origin list is null only when the save had none, as set at the end of
                // SavedStablingRule.Load. It then defaults to the sensor's own station.
                currentRule.NextLegOrigin ??= new List<Station>(){stablingSensor.Station};
            }
        }

        [Serializable]
        private class SavedStablingRule {
            private readonly List<SavedStationReference> nextLegOrigins = null;
            private readonly List<SavedStationReference> nextLegDirections = null;
            private SavedNodeNameReference towardsPoint;
            private readonly List<IShuntingCommand.SavedShuntingCommand> shuntingCommands;
            private readonly StablingSensor.StablingRule.StablingRuleComposition composition;
            private readonly string uuid;

            [Obsolete("Backward compatibility")]
            private readonly HashSet<SavedStationReference> stations;

            protected SavedStablingRule() {}
            
            public SavedStablingRule(StablingSensor.StablingRule stablingRule) {
                towardsPoint = new SavedNodeNameReference(stablingRule.TowardsPoint);
                nextLegOrigins = stablingRule.NextLegOrigin.Select(station => new SavedStationReference(station)).ToList();
                nextLegDirections = stablingRule.NextLegDirection.Select(station => new SavedStationReference(station)).ToList();
                shuntingCommands = stablingRule.ShuntingQueue.Queue.Select(shuntingCommand => shuntingCommand.GetSavedShuntingCommand()).ToList();
                uuid = stablingRule.Uuid;
                composition = stablingRule.Composition;
            }

            public StablingSensor.StablingRule Load() {
                // The target is resolved by node name. A missing reference or a node that is not a
                // Point gives a null target, which the outer Load then splits into two rules.
                var result = new StablingSensor.StablingRule(towardsPoint?.GetNode() as Point, uuid) {
                    Composition = composition,
                };
                
                // Origins are copied only when present. Directions come from nextLegDirections, or
                // from the obsolete stations set when that list is absent.
                nextLegOrigins?.Select(savedStationReference => savedStationReference.Load())
                    .ForEach(station => result.NextLegOrigin.Add(station));
                
                (nextLegDirections ?? stations.ToList()).Select(savedStationReference => savedStationReference.Load())
                    .ForEach(station => result.NextLegDirection.Add(station));
                
                // Loaded commands that come back null are dropped; the rest are enqueued in their
                // saved order.
                shuntingCommands
                    .Select(savedShuntingCommand => savedShuntingCommand.Load())
                    .Where(ObjectUtils.NotNull)
                    .ForEach(command => result.ShuntingQueue.Queue.Enqueue(command));

                // A null origin list marks a save that had none, so the outer Load can tell it
                // apart from an empty list and fill in the sensor's station.
                if (nextLegOrigins == null) { result.NextLegOrigin = null; }

                return result;
            }
        }
    }
}
