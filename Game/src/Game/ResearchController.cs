/*
 * Keeps a fixed catalogue of upgrades, each bought with green, red or blue points and gated by a
 * tier of its colour. Awake splits the catalogue into a dictionary of on/off upgrades and a lookup
 * of stepped upgrades ordered by value, and HasResearched, ResearchedValue and CompleteResearch
 * all work through these two indexes. Tiers come from comparing the wallet's best per-cycle
 * throughput with per-colour thresholds. ThroughputRewards pays points or awards stars once each,
 * driven by experience-point events. Reset or a save's Load must fill the thresholds and rewards
 * before tier, maximum and star queries give real results, because Awake leaves them empty. The
 * nested saved classes snapshot and restore item flags, thresholds and rewards, while LoadStrings
 * fills each item's localized texts whenever the string table changes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Game.Achievements;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Hud.InGame.InfoPanel;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Hud.Notification;
using Game.Level;
using Game.Railroad;
using Game.Score;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;
using StringTable = UnityEngine.Localization.Tables.StringTable;
using Object = UnityEngine.Object;

namespace Game {
    /// <summary>
    /// A Unity component implementing IResearchController. The serialized fields below are assigned
    /// on the object and read by the localization and notification code further down.
    /// </summary>
    public class ResearchController : AbstractController, IResearchController {
        /// <summary>
        /// OnEnable and OnDisable subscribe LoadStrings to this table's change event.
        /// SetLocalization uses its TableReference for the asynchronous fallback lookup.
        /// </summary>
        public LocalizedStringTable StringTable;
        /// <summary>
        /// Used only when the synchronous lookup in the current table gives a null or blank text.
        /// </summary>
        public Locale FallbackLocale;

        public Func<ResearchItem, bool> UnlockingConstraint { get; set; }
        /// <summary>
        /// Set to true when an item with EnablesAutomation is completed or is restored as
        /// researched from a save. In this class only Reset sets it back to false.
        /// </summary>
        public bool IsAutomationEnabled { get; set; }
        /// <summary>
        /// When true, GetCurrentTier reports tier 3 for every colour unless the caller asks for the
        /// earned tier. It is stored in and restored from SavedResearchController, and Reset leaves
        /// it unchanged.
        /// </summary>
        public bool IgnoreTierRequirements { get; set; }

        [SerializeField]
        private SystemUpgradeTierDefaults tierDefaults;
        /// <summary>
        /// Supplies the thresholds that Reset copies into UpgradeTiersConfigurations and
        /// ThroughputRewards. SavedResearchController.Load also uses it to recreate star rewards
        /// that are missing.
        /// </summary>
        public SystemUpgradeTierDefaults TierDefaults => tierDefaults;

        /// <summary>
        /// Formatted with the research colour as an int and the tier number, for example 1 and 2
        /// when red reaches tier 2.
        /// </summary>
        public CachedLocalizedString LsTierReachedNotification;
        /// <summary>
        /// Shown through an unlock popup when a throughput reward pays out red points.
        /// </summary>
        public CachedLocalizedString LsRedUpgradesUnlocked;
        public CachedLocalizedString LsStarAwarded;

        /// <summary>
        /// Positional arguments are id, parent id, depth, category, colour, tier, Research, the
        /// green, red and blue costs, and an icon code. A parent id must equal another item's Id.
        /// Items that share a Research, such as the three StationCount items, each need a Value,
        /// because Awake allows only one valueless item per Research. Each AdditionalContent entry
        /// is "Kind,argument", and LoadStrings reads the kind before the first comma.
        /// </summary>
        private readonly List<ResearchItem> researchItems = new List<ResearchItem> {
            new ResearchItem("autoblock", null, 0, ResearchCategory.Controls, ResearchType.Green, 1,
                Research.Autoblock, 3, 0, 0, "\uF101",
                additionalContent: new[] { "Video,Sprites/upgrades/auto-block.webm" }),
            new ResearchItem("auto_accept", null, 0, ResearchCategory.Automation, ResearchType.Green, 1,
                Research.AutomationAutoAccept, 3, 0, 0, "\uF2F6", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/auto-accept.webm" }),
            new ResearchItem("automatic_routing", null, 0, ResearchCategory.Automation, ResearchType.Green, 1,
                Research.AutomaticRouting, 5, 0, 0, "\uE00F",
                additionalContent: new[] { "PlayTutorialButton,automaticRoutingTutorial", "Video,Sprites/upgrades/auto-routing.webm" }),
            new ResearchItem("perpetual_circuit", "automatic_routing", 0, ResearchCategory.Automation, ResearchType.Green, 1,
                Research.PerpetualCircuit, 5, 0, 0, "\uE050",
                additionalContent: new[] { "PlayTutorialButton,perpetualCircuitTutorial", "Video,Sprites/upgrades/perpetual-circuit.webm" }),
            new ResearchItem("auto_reverse", null, 0, ResearchCategory.Automation, ResearchType.Green, 1,
                Research.AutomationAutoReverse, 5, 0, 0, "\uE029", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/auto-reverse.webm" }),
            new ResearchItem("manual_signal_route_preview", null, 0, ResearchCategory.Interface, ResearchType.Green, 1,
                Research.ManualSignalRoutePreview, 1, 0, 0, "\uE02A", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/manual-route-preview.webm" }),
            new ResearchItem("manual_signal_security", null, 0, ResearchCategory.Controls, ResearchType.Green, 1,
                Research.SignallingSafety, 1, 0, 0, "\uE02D", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/signal-safety.webm" }),
            new ResearchItem("platform_management", null, 0, ResearchCategory.Contracts, ResearchType.Green, 1,
                Research.PlatformMgmt, 3, 0, 0, "\uE024",
                additionalContent: new[] { "Video,Sprites/upgrades/platform-management.webm" }),
            new ResearchItem("contract_management", null, 0, ResearchCategory.Contracts, ResearchType.Green, 1,
                Research.BasicContractMgmt, 5, 0, 0, "\uF56C",
                additionalContent: new[] { "Video,Sprites/upgrades/timetable-management.webm" }),
            new ResearchItem("station_count1", null, 0, ResearchCategory.Controls, ResearchType.Green, 1,
                Research.StationCount, 5, 0, 0, "\uE027", value: 7,
                additionalContent: new[] { "Video,Sprites/upgrades/station-limit-1.webm" }),
            new ResearchItem("train_alerts", null, 0, ResearchCategory.Interface, ResearchType.Green, 1,
                Research.TrainAlerts, 5, 0, 0, "\uE02E", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/train-alerts.webm" }),
            new ResearchItem("relay_sensor", "automatic_routing", 0, ResearchCategory.Automation, ResearchType.Green, 1,
                Research.RelaySensor, 10, 0, 0, "\uE04B", relevantOutsideEndless: true,
                additionalContent: new[] { "PlayTutorialButton,relaySensorTutorial", "Video,Sprites/upgrades/relay-sensor.webm" }),
            new ResearchItem("custom_contracts_alt", null, 0, ResearchCategory.Contracts, ResearchType.Green, 1,
                Research.CustomContractsAlt, 5, 0, 0, "\uF573",
                additionalContent: new[] { "Video,Sprites/upgrades/custom-contracts.webm" }),
            new ResearchItem("track_speed1", null, 0, ResearchCategory.Controls, ResearchType.Green, 2,
                Research.TrackSpeed, 10, 0, 0, "\uE00C", value: Connection.Speeds[1],
                additionalContent: new[] { "Video,Sprites/upgrades/track-80.webm" }),
            new ResearchItem("ic_contracts", null, 0, ResearchCategory.Contracts, ResearchType.Green, 2,
                Research.IntercityContracts, 20, 0, 0, "\uE02F",
                additionalContent: new[] { "Video,Sprites/upgrades/intercity.webm" }),
            new ResearchItem("more_offered_contracts1", null, 0, ResearchCategory.Contracts, ResearchType.Green, 2,
                Research.OfferedContracts, 20, 0, 0, "\uF15B", value: 2,
                additionalContent: new[] { "Video,Sprites/upgrades/more-contracts.webm" }),
            new ResearchItem("station_count2", "station_count1", 0, ResearchCategory.Controls, ResearchType.Green, 2,
                Research.StationCount, 20, 0, 0, "\uF277", value: 12,
                additionalContent: new[] { "Video,Sprites/upgrades/station-limit-2.webm" }),
            new ResearchItem("departure_sensor", "automatic_routing", 0, ResearchCategory.Automation, ResearchType.Green, 2,
                Research.DepartureSensor, 25, 0, 0, "\uE003",
                additionalContent: new[] { "PlayTutorialButton,departureSensorTutorial", "Video,Sprites/upgrades/departure-sensor.webm" },
                enablesAutomation: true),
            new ResearchItem("platform_sensor", "automatic_routing", 0, ResearchCategory.Automation, ResearchType.Green, 2,
                Research.ArrivalSensor, 30, 0, 0, "\uE000",
                additionalContent: new[] { "PlayTutorialButton,arrivalSensorTutorial", "Video,Sprites/upgrades/platform-sensor.webm" },
                enablesAutomation: true),
            new ResearchItem("track_speed2", "track_speed1", 0, ResearchCategory.Controls, ResearchType.Green, 2,
                Research.TrackSpeed, 35, 0, 0, "\uE00D", value: Connection.Speeds[2],
                additionalContent: new[] { "Video,Sprites/upgrades/track-120.webm" }),
            new ResearchItem("routing_sensor", "automatic_routing", 0, ResearchCategory.Automation, ResearchType.Green, 3,
                Research.RoutingSensor, 40, 0, 0, "\uE001",
                additionalContent: new[] { "PlayTutorialButton,routingSensorTutorial", "Video,Sprites/upgrades/routing-sensor.webm" },
                enablesAutomation: true),
            new ResearchItem("auto_contract_manager_structural", null, 0, ResearchCategory.Contracts, ResearchType.Green, 3,
                Research.AutoContractManagerStructural, 50, 0, 0, "\uE034",
                additionalContent: new[] { "Video,Sprites/upgrades/auto-contract-manager-structural.webm" }),
            new ResearchItem("auto_contract_manager_financial", null, 0, ResearchCategory.Contracts, ResearchType.Green, 3,
                Research.AutoContractManagerFinancial, 50, 0, 0, "\uE032",
                additionalContent: new[] { "Video,Sprites/upgrades/auto-contract-manager-financial.webm" }),
            new ResearchItem("auto_contract_manager_regional", null, 0, ResearchCategory.Contracts, ResearchType.Green, 3,
                Research.AutoContractManagerRegional, 50, 0, 0, "\uE033",
                additionalContent: new[] { "Video,Sprites/upgrades/auto-contract-manager-regional.webm" }),
            new ResearchItem("more_offered_contracts2", "more_offered_contracts1", 0, ResearchCategory.Contracts, ResearchType.Green, 3,
                Research.OfferedContracts, 40, 0, 0, "\uE178", value: 4,
                additionalContent: new[] { "Video,Sprites/upgrades/more-contracts-2.webm" }),
            new ResearchItem("more_offered_contracts3", "more_offered_contracts2", 0, ResearchCategory.Contracts, ResearchType.Green, 3,
                Research.OfferedContracts, 50, 0, 0, "\uE178", value: 6,
                additionalContent: new[] { "Video,Sprites/upgrades/more-contracts-3.webm" }),
            new ResearchItem("station_count3", "station_count2", 0, ResearchCategory.Controls, ResearchType.Green, 3,
                Research.StationCount, 50, 0, 0, "\uF277", value: 999,
                additionalContent: new[] { "Video,Sprites/upgrades/station-limit-3.webm" }),
            new ResearchItem("switch_speed", null, 0, ResearchCategory.Controls, ResearchType.Green, 3,
                Research.SwitchSpeed, 50, 0, 0, "\uE036", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/faster-switch.webm" }),
            new ResearchItem("track_speed3", "track_speed2", 0, ResearchCategory.Controls, ResearchType.Green, 3,
                Research.TrackSpeed, 70, 0, 0, "\uE00E", value: Connection.Speeds[3],
                additionalContent: new[] { "Video,Sprites/upgrades/track-200.webm" }),
            new ResearchItem("regional_contracts", null, 0, ResearchCategory.Contracts, ResearchType.Red, 1,
                Research.RegionalContracts, 0, 3, 0, "\uE049",
                additionalContent: new[] { "PlayTutorialButton,regionalTrainTutorial", "Video,Sprites/upgrades/dispatcher-office.webm" }),
            new ResearchItem("onetime_contracts", null, 0, ResearchCategory.Contracts, ResearchType.Red, 1,
                Research.OneTimeContractsFr, 0, 3, 0, "\uE048",
                additionalContent: new[] { "Video,Sprites/upgrades/freights.webm" }),
            new ResearchItem("shunting_commands", null, 0, ResearchCategory.Automation, ResearchType.Red, 1,
                Research.ShuntingCommands, 0, 5, 0, "\uF3F2",
                additionalContent: new[] { "PlayTutorialButton,shuntingCommandsTutorial", "Video,Sprites/upgrades/shunting-commands.webm" }),
            new ResearchItem("shunting_track", "shunting_commands", 0, ResearchCategory.Automation, ResearchType.Red, 1,
                Research.ShuntingTrack, 0, 5, 0, "\uE01E",
                additionalContent: new[] { "Video,Sprites/upgrades/shunting-tracks.webm" }),
            new ResearchItem("shunting_sensor", "shunting_commands", 0, ResearchCategory.Automation, ResearchType.Red, 2,
                Research.ShuntingSensor, 0, 10, 0, "\uE04C",
                additionalContent: new[] { "PlayTutorialButton,shuntingSensorTutorial", "Video,Sprites/upgrades/shunting-sensor.webm" }),
            new ResearchItem("stabling_sensor", "shunting_commands", 0, ResearchCategory.Automation, ResearchType.Red, 2,
                Research.StablingSensor, 0, 15, 0, "\uE03E",
                additionalContent: new[] { "PlayTutorialButton,stablingSensorTutorial", "Video,Sprites/upgrades/stabling-sensor.webm" }),
            new ResearchItem("tunnels", null, 0, ResearchCategory.Controls, ResearchType.Red, 2,
                Research.Tunnels, 0, 20, 0, "\uF557",
                additionalContent: new[] { "Video,Sprites/upgrades/tunnel.webm" }),
            new ResearchItem("urban_contracts", "regional_contracts", 0, ResearchCategory.Contracts, ResearchType.Red, 2,
                Research.UrbanContracts, 0, 20, 0, "\uE037",
                additionalContent: new[] { "Video,Sprites/upgrades/urban-transit.webm" }),
            new ResearchItem("loco_coupling", "shunting_sensor", 0, ResearchCategory.Automation, ResearchType.Red, 2,
                Research.LocoCoupling, 0, 30, 0, "\uE04E",
                additionalContent: new[] { "PlayTutorialButton,locoCouplingTutorial", "Video,Sprites/upgrades/loco-coupling.webm" }),
            new ResearchItem("advanced_arrival_sensor", null, 0, ResearchCategory.Automation, ResearchType.Red, 2,
                Research.AdvancedArrivalSensor, 0, 50, 0, "\uE000", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/advanced-arrival-sensor.webm" }),
            new ResearchItem("coach_yard", null, 0, ResearchCategory.Contracts, ResearchType.Red, 3,
                Research.RegCoachYardStabling, 0, 80, 0, "\uE004",
                additionalContent: new[] { "Video,Sprites/upgrades/coach-yard.webm" },
                enablesAutomation: true),
            new ResearchItem("advanced_routing_sensor", null, 0, ResearchCategory.Automation, ResearchType.Red, 3,
                Research.AdvancedRoutingSensor, 0, 80, 0, "\uE001", relevantOutsideEndless: true,
                additionalContent: new[] { "Video,Sprites/upgrades/advanced-routing-sensor.webm" }),
            new ResearchItem("custom_contracts", null, 0, ResearchCategory.Contracts, ResearchType.Red, 3,
                Research.CustomContracts, 0, 40, 0, "\uF573",
                additionalContent: new[] { "Video,Sprites/upgrades/custom-contracts.webm" })
        };
        /// <summary>
        /// Returns the live list itself, so changes made through it, such as those from
        /// SavedResearchItem.Load, act on the same objects held by the two indexes built in Awake.
        /// </summary>
        public List<ResearchItem> ResearchItems => researchItems;
        /// <summary>
        /// These are the base values of the stepped upgrades before any step is researched. For
        /// example, the station limit reads 4 until station_count1 raises it to 7.
        /// </summary>
        private readonly Dictionary<Research, int> InitialValue = new Dictionary<Research, int> {
            { Research.StationCount, 4 },
            { Research.TrackSpeed, Connection.Speeds[0] },
            { Research.OfferedContracts, 1 }
        };
        /// <summary>
        /// Keyed by colour and empty after Awake. Reset fills it, and a save replaces it. The
        /// values are structs, so a threshold is changed with SetTierUnlockThreshold, which writes
        /// the copy back.
        /// </summary>
        public Dictionary<ResearchType, SystemUpgradeTierConfiguration> UpgradeTiersConfigurations { get; set; }
        /// <summary>
        /// Reset and Load replace the whole list. The Modify methods swap single entries at the
        /// same index, and each new entry starts with Granted false.
        /// </summary>
        public List<ThroughputReward> ThroughputRewards { get; set; }

        /// <summary>
        /// The lookup and the dictionary hold references to the same ResearchItem objects as
        /// researchItems, so a flag set through any of them is seen by all three.
        /// </summary>
        private ILookup<Research, ResearchItem> gradualResearchLookup;
        private Dictionary<Research, ResearchItem> binaryResearchDict;

        /// <summary>
        /// Members carry explicit numbers. Some members have no item in the catalogue; for those,
        /// HasResearched returns false, GetResearchItem returns null, CompleteResearch does
        /// nothing, and ResearchedValue throws.
        /// </summary>
        public enum Research {
            ContractedTraffic = 41144,
            PlatformMgmt = 25497,
            BasicContractMgmt = 77197,
            ContractOptimization = 11862,
            OfferedContracts = 27447,
            AutoContractManagerStructural = 89704,
            AutoContractManagerRegional = 19354,
            AutoContractManagerFinancial = 97377,
            OneTimeContractsFr = 55037,
            IntercityContracts = 74185,
            UrbanContracts = 49304,
            FreightAdvancedContracts = 64742,
            TrackSpeed = 76704,
            SwitchSpeed = 69447,
            Tunnels = 72804,
            StationCount = 21888,
            Shunting = 83104,
            AutomaticRouting = 27885,
            Autoblock = 53777,
            ArrivalSensor = 13525,
            RoutingSensor = 48839,
            DepartureSensor = 34047,
            AdvancedArrivalSensor = 89234,
            AdvancedRoutingSensor = 58432,
            AutomationAutoAccept = 91106,
            AutomationAutoReverse = 57864,
            RegionalContracts = 12578,
            RegCoachYardStabling = 49834,
            ManualSignalRoutePreview = 54385,
            SignallingSafety = 15975,
            TrainAlerts = 45389,
            ShuntingCommands = 36251,
            ShuntingTrack = 36252,
            StablingSensor = 23094,
            ShuntingSensor = 87123,
            LocoCoupling = 88123,
            CustomContracts = 20394,
            CustomContractsAlt = 43291,
            ReverseOnceStopped = 71134,
            StopAndReverse = 43935,
            OverviewEnter = 93119,
            OverviewSorting = 20808,
            OverviewNextStation = 43312,
            OverviewAlerts = 33610,
            OneTimeContractsIc = 13202,
            PrimaryToSecondaryConvert = 56483,
            SecondaryToPrimaryConvert = 30982,
            AutomaticChaining = 16671,
            CommuterContractsMgmt = 15784,
            BoostedContracts = 22460,
            OverviewTrainFocus = 83722,
            TrainNumberWithDestination = 70879,
            TrainNumberColoring = 43621,
            StationColoring = 42069,
            RelaySensor = 14785,
            PerpetualCircuit = 25874,
            // Maintenance depots (Expect Delays): ids of their own, not yet given by any research item.
            ServiceAutomation = 61427,
            AdditionalServiceCapacity = 72958,
            ExpandedServiceCapacity = 38516,
            // Unlock the maintenance depot and waypoint construction items; no research item gives
            // them yet.
            MaintenanceDepot = 64219,
            Waypoint = 31758,
            // Contract windows (Expect Delays): an id of its own, not yet given by any research item.
            ContractWindows = 47263,
        }
        
        /// <summary>
        /// Tells apart locks that must persist from locks a level applies. Demo locks survive
        /// ResearchItem.Reset, a save load and OverrideInitialResearchState, while
        /// LevelConfiguration locks are cleared by ResearchItem.Reset.
        /// </summary>
        public enum ResearchLockedReason {
            None, Demo, LevelConfiguration
        }

        // Tiered Upgrades System
        public enum ResearchType {
            /// <summary>
            /// Green, Red and Blue pair with the wallet's primary, secondary and tertiary points in
            /// CanResearch, GetCurrentTierProgress and the reward payout, and with the first,
            /// second and third upgrade colours.
            /// </summary>
            Green,
            Red,
            Blue
        }

        /// <summary>
        /// Holds the per-colour throughput thresholds that GetCurrentTier compares against the
        /// wallet's best per-cycle value. Because the checks are nested, the thresholds are
        /// expected to rise from tier 1 to tier 3.
        /// </summary>
        [System.Serializable]
        public struct SystemUpgradeTierConfiguration {
            /// <summary>
            /// Repeats the dictionary key under which the configuration is stored.
            /// </summary>
            public ResearchType ResearchType;
            public int Tier1UnlockThreshold;
            public int Tier2UnlockThreshold;
            public int Tier3UnlockThreshold;

            public SystemUpgradeTierConfiguration(
                ResearchType researchType,
                int tier1UnlockThreshold,
                int tier2UnlockThreshold,
                int tier3UnlockThreshold) {
                ResearchType = researchType;
                Tier1UnlockThreshold = tier1UnlockThreshold;
                Tier2UnlockThreshold = tier2UnlockThreshold;
                Tier3UnlockThreshold = tier3UnlockThreshold;
            }
        }

        /// <summary>
        /// A reward takes one of three shapes. A points reward has a points type and amount, a star
        /// reward has a star type, and the total-score star has neither. OnExperiencePointsAwarded
        /// uses the shape to choose which wallet maximum to compare and what to pay out.
        /// </summary>
        [System.Serializable]
        public class ThroughputReward {
            /// <summary>
            /// Selects the wallet maximum to compare against RequiredThroughput. The total-score
            /// star is also checked on awards of any colour.
            /// </summary>
            public readonly ResearchType RequiredThroughputType;
            public readonly int RequiredThroughput;
            public readonly ResearchType? RewardedPointsType;
            public readonly int? RewardedPointsAmount;
            public readonly ResearchType? RewardedStarType;
            /// <summary>
            /// The only mutable field. OnExperiencePointsAwarded sets it once, and GetCurrentStars
            /// counts it.
            /// </summary>
            public bool Granted;

            private ThroughputReward() {
            }

            /// <summary>
            /// Builds a points reward. Both nullable fields are set, so the payout branch of
            /// OnExperiencePointsAwarded handles it.
            /// </summary>
            public ThroughputReward(
                ResearchType requiredThroughputType,
                int requiredThroughput,
                ResearchType rewardedPointsType,
                int rewardedPointsAmount) {
                RequiredThroughputType = requiredThroughputType;
                RequiredThroughput = requiredThroughput;
                RewardedPointsType = rewardedPointsType;
                RewardedPointsAmount = rewardedPointsAmount;
                Granted = false;
            }

            /// <summary>
            /// Builds a colour star reward. RewardedPointsAmount stays null, which sends it to the
            /// star branch.
            /// </summary>
            public ThroughputReward(ResearchType requiredThroughputType, int requiredThroughput,
                ResearchType rewardedStarType) {
                RequiredThroughputType = requiredThroughputType;
                RequiredThroughput = requiredThroughput;
                RewardedStarType = rewardedStarType;
                Granted = false;
            }

            /// <summary>
            /// Builds the total-score star. Both nullable fields stay null, and that is how Load,
            /// OnExperiencePointsAwarded, the Modify methods and GetCurrentStars recognise it.
            /// </summary>
            public ThroughputReward(ResearchType requiredThroughputType, int requiredThroughput) {
                RequiredThroughputType = requiredThroughputType;
                RequiredThroughput = requiredThroughput;
                Granted = false;
            }
        }
        // Tiered Upgrades System End

        public enum ResearchCategory {
            /// <summary>
            /// GetResearchItemsByCategory filters items by these values.
            /// </summary>
            Contracts,
            Automation,
            Controls,
            Interface
        }

        /// <summary>
        /// One upgrade in the catalogue. Identity and equality rest on Id alone, and Title,
        /// DescriptionLong, TutorialDescription and the state flags change at run time.
        /// </summary>
        [System.Serializable]
        public class ResearchItem {
            /// <summary>
            /// Completing such an item, or restoring it as researched from a save, turns on the
            /// controller's IsAutomationEnabled.
            /// </summary>
            public readonly bool EnablesAutomation;
            public readonly string Id;
            /// <summary>
            /// The sort key for GetResearchItemsByCategory. Every item in the catalogue uses 0, so
            /// that method keeps list order, since OrderBy is a stable sort.
            /// </summary>
            public readonly int Depth;
            /// <summary>
            /// The Id of the prerequisite item, or null for a root. GetUpgradeRequiredForUnlock and
            /// GetResearchByParent resolve it by searching the list.
            /// </summary>
            public readonly string Parent;
            public readonly ResearchCategory Category;

            public readonly ResearchType Type;
            /// <summary>
            /// The minimum tier of this item's colour that IsAvailable requires, from 1 to 3 in the
            /// catalogue.
            /// </summary>
            public readonly int Tier;

            /// <summary>
            /// Filled by LoadStrings callbacks, possibly on a later frame. They remain null until
            /// then, so the unlock popup in CompleteResearch may receive a null title.
            /// </summary>
            public string Title;
            public string DescriptionLong;
            public string TutorialDescription;
            /// <summary>
            /// CanResearch compares each cost with the matching wallet balance. CompleteResearch
            /// does not deduct them.
            /// </summary>
            public readonly int PrimaryPointsNeeded;
            public readonly int SecondaryPointsNeeded;
            public readonly int TertiaryPointsNeeded;
            public readonly string IconCode;

            public readonly Research Research;
            /// <summary>
            /// The step level of a stepped upgrade, for example a station limit of 7, 12 or 999.
            /// Null marks an on/off upgrade and decides which index Awake puts the item in.
            /// </summary>
            public readonly int? Value;
            /// <summary>
            /// While Locked is set, Finish and IsFinished ignore the item, but writing Researched
            /// directly still works.
            /// </summary>
            public bool Locked;
            public ResearchLockedReason LockedReason;
            public bool ShowUnlockInfo;
            public bool RelevantOutsideEndless;
            public bool NotResearchableOnStart;

            /// <summary>
            /// May be null. Entries look like "Video,path" or "PlayTutorialButton,name".
            /// </summary>
            public string[] AdditionalContent;
            /// <summary>
            /// HasResearched and GetNotResearchedItem read this without checking Locked. Finish
            /// only sets it when the lock allows.
            /// </summary>
            public bool Researched { get; set; }

            public ResearchItem(string id, string parent, int depth, ResearchCategory category, ResearchType type, int tier, Research research, int primaryPointsNeeded, int secondaryPointsNeeded, int tertiaryPointsNeeded, string iconCode, int? value = null, bool locked = false, ResearchLockedReason lockedReason = ResearchLockedReason.None, bool showUnlockInfo = true, bool relevantOutsideEndless = false, bool notResearchableOnStart = false, string[] additionalContent = null, bool enablesAutomation = false) {
                Id = id;
                Parent = parent;
                Depth = depth;
                Category = category;
                Type = type;
                Tier = tier;
                Research = research;
                PrimaryPointsNeeded = primaryPointsNeeded;
                SecondaryPointsNeeded = secondaryPointsNeeded;
                TertiaryPointsNeeded = tertiaryPointsNeeded;
                IconCode = iconCode;
                Value = value;
                Locked = locked;
                LockedReason = lockedReason;
                ShowUnlockInfo = showUnlockInfo;
                RelevantOutsideEndless = relevantOutsideEndless;
                NotResearchableOnStart = notResearchableOnStart;
                AdditionalContent = additionalContent;
                EnablesAutomation = enablesAutomation;
            }

            /// <summary>
            /// A locked item never counts as finished, even when Researched is set.
            /// </summary>
            public bool IsFinished() {
                return !Locked && Researched;
            }

            /// <summary>
            /// CompleteResearch passes its own ignoreLockedState flag through, so a forced
            /// completion can finish a locked item.
            /// </summary>
            public void Finish(bool ignoreLockedState = false) {
                if (Locked && !ignoreLockedState) {
                    return;
                }

                Researched = true;
            }

            /// <summary>
            /// Compares Ids ordinally. Two catalogue entries with the same Id would count as equal.
            /// </summary>
            private bool Equals(ResearchItem other) {
                return string.Equals(Id, other.Id);
            }

            public override bool Equals(object obj) {
                if (ReferenceEquals(null, obj)) {
                    return false;
                }

                if (ReferenceEquals(this, obj)) {
                    return true;
                }

                // Requires the exact runtime type, so an instance of a subclass is never equal to
                // a plain ResearchItem.
                if (obj.GetType() != GetType()) {
                    return false;
                }

                return Equals((ResearchItem) obj);
            }

            /// <summary>
            /// Agrees with Equals by hashing only the Id. A null Id hashes to 0.
            /// </summary>
            public override int GetHashCode() {
                return (Id != null ? Id.GetHashCode() : 0);
            }

            /// <summary>
            /// Clears Researched on every item, including Demo-locked ones.
            /// </summary>
            public void Reset() {
                Researched = false;
                // Only locks applied by a level configuration are cleared. Demo locks survive a
                // reset.
                if (LockedReason == ResearchLockedReason.LevelConfiguration) {
                    Locked = false;
                    LockedReason = ResearchLockedReason.None;
                }
            }
        }

        /// <summary>
        /// A serializable snapshot of the controller. It keeps only item ids and flags, the tier
        /// thresholds, the reward list and the ignore-tiers flag. Titles, costs and tiers always
        /// come from the live catalogue when loading.
        /// </summary>
        [System.Serializable]
        public class SavedResearchController {
            private readonly List<SavedResearchItem> researchItems;
            private readonly Dictionary<ResearchType, SystemUpgradeTierConfiguration> upgradeTiersConfigurations;
            private readonly List<ThroughputReward> throughputRewards;
            private readonly bool ignoreTierRequirements;

            /// <summary>
            /// Leaves every field null. Load then needs researchItems to have been set by
            /// deserialization.
            /// </summary>
            public SavedResearchController() {
            }

            /// <summary>
            /// Item flags are copied into new SavedResearchItem objects. For ResearchController,
            /// the thresholds dictionary and the reward list are the live objects and not copies.
            /// </summary>
            public SavedResearchController(IResearchController researchController) {
                researchItems = researchController.ResearchItems.Select(item => new SavedResearchItem(item)).ToList();
                upgradeTiersConfigurations = researchController.UpgradeTiersConfigurations;
                throughputRewards = researchController.ThroughputRewards;
                ignoreTierRequirements = researchController.IgnoreTierRequirements;
            }

            /// <summary>
            /// The order is items first, then thresholds and rewards, then the missing star
            /// rewards, then the flag, and the change event last, so listeners see the fully
            /// restored state.
            /// </summary>
            public void Load(IResearchController researchController) {
                // Each saved entry finds its live item by id and restores its lock and researched
                // flags.
                researchItems.ForEach(item => item.Load(researchController));

                // A save without thresholds or rewards keeps the controller's current values, for
                // example those set by Reset.
                if (upgradeTiersConfigurations != null) {
                    researchController.UpgradeTiersConfigurations = upgradeTiersConfigurations;
                }

                if (throughputRewards != null) {
                    researchController.ThroughputRewards = throughputRewards;
                }

                // Older saves may lack star rewards, so missing ones are added from the tier
                // defaults. This runs after the saved list replaces the current one, so only the
                // restored list is checked.
                if (!researchController.ThroughputRewards.Any(reward => reward.RewardedStarType == ResearchType.Green)) {
                    researchController.ThroughputRewards.Add(new ThroughputReward(ResearchType.Green,
                        researchController.TierDefaults.GreenStarThreshold, ResearchType.Green));
                }

                if (!researchController.ThroughputRewards.Any(reward => reward.RewardedStarType == ResearchType.Red)) {
                    researchController.ThroughputRewards.Add(new ThroughputReward(ResearchType.Red,
                        researchController.TierDefaults.RedStarThreshold, ResearchType.Red));
                }

                // The total-score star is recognised only by having neither points nor a star
                // type.
                if (!researchController.ThroughputRewards.Any(reward =>
                        !reward.RewardedPointsAmount.HasValue && !reward.RewardedStarType.HasValue)) {
                    researchController.ThroughputRewards.Add(new ThroughputReward(ResearchType.Green,
                        researchController.TierDefaults.EndlessCompleteStarThreshold));
                }

                // Always overwritten from the save, whatever value the controller held before.
                researchController.IgnoreTierRequirements = ignoreTierRequirements;
                Ctx.Deps.EventManager.TriggerStartingResearchStateChanged();
            }
        }

        /// <summary>
        /// The saved state of one ResearchItem, keyed by its Id rather than by its Research value.
        /// </summary>
        [System.Serializable]
        public class SavedResearchItem {
            private string id;
            private bool researched;
            private bool locked;
            /// <summary>
            /// A null reason means Load restores no lock for this entry, even when locked is true.
            /// </summary>
            private ResearchLockedReason? lockedReason;

            /// <summary>
            /// Kept only in memory to refer back to the live item. It is excluded from both Unity
            /// and data-contract serialization.
            /// </summary>
            [System.NonSerialized]
            [IgnoreDataMember]
            private ResearchItem original;

            private SavedResearchItem() {
            }

            /// <summary>
            /// Copies the flags at the time of saving and keeps a reference to the live item.
            /// </summary>
            public SavedResearchItem(ResearchItem researchItem) {
                id = researchItem.Id;
                researched = researchItem.Researched;
                locked = researchItem.Locked;
                lockedReason = researchItem.LockedReason;
                original = researchItem;
            }

            public void Load(IResearchController researchController) {
                // Saved items whose id no longer exists are skipped. SingleOrDefault throws if two
                // current items share an id.
                ResearchItem researchItem = researchController.ResearchItems.SingleOrDefault(item => item.Id == id);
                if (researchItem == null) {
                    return;
                }

                // A saved Demo lock is never restored, and a live Demo lock is never overwritten,
                // so demo restrictions come from the running build and not from the save.
                if (locked && lockedReason.HasValue && lockedReason != ResearchLockedReason.Demo) {
                    // Only adding a lock is restored. When the saved item was unlocked, the live
                    // lock state stays as it is.
                    if (!researchItem.Locked || researchItem.LockedReason != ResearchLockedReason.Demo) {
                        researchItem.Locked = locked;
                        researchItem.LockedReason = lockedReason.Value;
                    }
                }

                if (researched) {
                    // Finish does nothing while the item is locked, so a saved researched flag has
                    // no effect on an item locked at load time. The automation flag is still set
                    // from the saved state in that case.
                    researchItem.Finish();
                    if (researchItem.EnablesAutomation) {
                        researchController.IsAutomationEnabled = true;
                    }
                } else {
                    // The saved false is written directly, which undoes any completion made before
                    // the load, even on a locked item.
                    researchItem.Researched = false;
                }
            }

            /// <summary>
            /// Drops the in-memory reference to the live item. The saved flags stay.
            /// </summary>
            public void DumpOriginal() {
                original = null;
            }
        }

        protected override void Awake() {
            base.Awake();
            // Items with a Value are gradual upgrades; they are grouped per Research and ordered
            // by Value, so the first unresearched entry is always the next step up, for example
            // station_count 7, 12, 999. A Research may appear many times here.
            gradualResearchLookup = ResearchItems.Where(item => item.Value.HasValue).OrderBy(item => item.Value).ToLookup(item => item.Research); 
            // Items without a Value are binary upgrades. ToDictionary throws on a duplicate key,
            // so at most one valueless item may exist per Research.
            binaryResearchDict = ResearchItems.Where(item => !item.Value.HasValue).ToDictionary(item => item.Research);
            // Both start empty. GetCurrentTier returns tier 0 and GetTierMaximum returns 0 until
            // Reset or a load fills them, and GetCurrentStars throws while the reward list is
            // empty.
            ThroughputRewards = new List<ThroughputReward>();
            UpgradeTiersConfigurations = new Dictionary<ResearchType, SystemUpgradeTierConfiguration>();
        }

        /// <summary>
        /// Each subscription here is removed in OnDisable, so disabling and enabling again does not
        /// register the handlers twice.
        /// </summary>
        private void OnEnable() {
            StringTable.TableChanged += LoadStrings;
            Deps.EventManager.ExperiencePointsAwarded += OnExperiencePointsAwarded;
            Deps.EventManager.NewUpgradeTierReached += OnTierReached;
        }

        private void OnDisable() {
            StringTable.TableChanged -= LoadStrings;
            Deps.EventManager.ExperiencePointsAwarded -= OnExperiencePointsAwarded;
            Deps.EventManager.NewUpgradeTierReached -= OnTierReached;
        }

        /// <summary>
        /// For each item, this starts one coroutine for the title, one for the long description,
        /// and one more for the tutorial text if the item has a tutorial button. StartCoroutine
        /// runs up to the first yield, so a text already in the table is assigned before it
        /// returns, and a text that needs the asynchronous lookup arrives on a later frame.
        /// </summary>
        private void LoadStrings(StringTable stringTable) {
            foreach (var item in ResearchItems) {
                int? value = item.Value;
                object shownValue = null;
                if (value.HasValue) {
                    // Track speed values are shown converted with Kmph. Other values are passed to
                    // the string format unchanged, for example a station limit of 7.
                    if (item.Id.StartsWith("track_speed")) {
                        shownValue = value.Value.Kmph();
                    } else {
                        shownValue = value.Value;
                    }
                }

                if (item.Id.StartsWith("contracts_advfreight")) {
                    shownValue = 5;
                }

                if (item.AdditionalContent != null) {
                    // Only the kind before the first comma is compared, so
                    // "PlayTutorialButton,relaySensorTutorial" counts as a match.
                    if (item.AdditionalContent.Any(content => content.Split(',')[0] == "PlayTutorialButton")) {
                        StartCoroutine(SetLocalization(stringTable, "research_item_" + item.Id + "_tutorial_description", (s) => { item.TutorialDescription = s;},
                            new object[] { shownValue }));
                    }
                }

                // shownValue goes through params as a single argument, giving the same one-element
                // array as the explicit array above. A null shownValue becomes an array holding
                // null.
                StartCoroutine(SetLocalization(stringTable, "research_item_" + item.Id + "_title", s => {
                        item.Title = s;
                    },
                    shownValue));
                StartCoroutine(SetLocalization(stringTable, "research_item_" + item.Id + "_description_long", s => {
                        item.DescriptionLong = s;
                    },
                    shownValue));
            }
        }

        /// <summary>
        /// The synchronous lookup is tried first. The async Localization lookup with FallbackLocale
        /// is used only when that result is null or blank. The callback is skipped if the handle is
        /// no longer valid.
        /// </summary>
        private IEnumerator SetLocalization(StringTable stringTable, string entry, Action<string> callback, params object[] args) {
            string preloaded = GetLocalizedString(stringTable, entry, args);

            if (!StringUtils.IsNullEmptyOrWhiteSpace(preloaded)) {
                callback(preloaded);
                yield break;
            }

            // The request uses the StringTable field's table reference rather than the stringTable
            // argument, and passes FallbackLocale as the locale.
            AsyncOperationHandle<string> asyncOperation = LocalizationSettings.StringDatabase.GetLocalizedStringAsync(
                StringTable.TableReference, entry, args, FallbackLocale);

            // Checks once per frame, at the end of the frame, until the operation completes.
            while (!asyncOperation.IsDone) {
                yield return new WaitForEndOfFrame();
            }

            // If the handle has become invalid, the callback does not run and the field keeps its
            // previous value, which is null if it was never set.
            if (asyncOperation.IsValid()) {
                callback(asyncOperation.Result);
            }
        }

        /// <summary>
        /// A missing entry logs a warning and returns null, which makes SetLocalization fall back
        /// to the asynchronous lookup.
        /// </summary>
        private string GetLocalizedString(StringTable stringTable, string entry, params object[] args) {
            StringTableEntry stringTableEntry = stringTable.GetEntry(entry);
            if (stringTableEntry == null) {
                Debug.LogWarning("Entry " + entry + " not found in the research strings.");
                return null;
            }
            return stringTableEntry.GetLocalizedString(args);
        }

        /// <summary>
        /// Answers only for on/off upgrades. A stepped Research such as StationCount is never in
        /// binaryResearchDict, so it reads false here, and ResearchedValue should be used for it.
        /// Lock state is not considered.
        /// </summary>
        public bool HasResearched(Research research) {
            if (binaryResearchDict == null) {
                return false;
            }

            if (!binaryResearchDict.ContainsKey(research)) {
                return false;
            }

            return binaryResearchDict[research].Researched;
        }

        /// <summary>
        /// Returns the level reached for a stepped upgrade, or its base value from InitialValue.
        /// </summary>
        public int ResearchedValue(Research research) {
            if (gradualResearchLookup == null) {
                // Before Awake builds the lookup, and whenever nothing has been researched yet,
                // the base value comes from InitialValue. A Research with neither a researched
                // item nor an entry there throws KeyNotFoundException.
                return InitialValue[research];
            }

            // The lookup is ordered by Value, so the last researched item holds the highest value
            // reached so far, for example track_speed2 once track_speed1 and track_speed2 are both
            // done.
            ResearchItem lastResearched = gradualResearchLookup[research].LastOrDefault(item => item.Researched);
            if (lastResearched == null) {
                return InitialValue[research];
            }

            if (!lastResearched.Value.HasValue) {
                throw new ArgumentException($"{research} is not a value-based Research");
            }

            // With station_count1 and station_count2 researched, this returns 12.
            return lastResearched.Value.Value;
        }

        /// <summary>
        /// Outside the editor, the item's colour must have reached its tier. For example, tunnels,
        /// a red tier-2 item, needs GetCurrentTier(Red) to be at least 2. With
        /// IgnoreTierRequirements set, every item passes.
        /// </summary>
        public bool IsAvailable(ResearchItem item) {
            if (Deps.CurrentMode == GameMode.Editor) {
                return true;
            }

            return GetCurrentTier(item.Type) >= item.Tier;
        }

        /// <summary>
        /// Checks only the next unfinished step. It returns false when every step is done or when
        /// no item has this Research.
        /// </summary>
        public bool CanResearch(Research research) {
            ResearchItem itemToCheck = GetNotResearchedItem(research);
            return itemToCheck != null && CanResearch(itemToCheck);
        }

        /// <summary>
        /// Tier is not checked here; IsAvailable covers it separately.
        /// </summary>
        public bool CanResearch(ResearchItem item) {
            if (Deps.CurrentMode == GameMode.Editor) {
                // In the editor, any item that is not Demo-locked can be researched, whatever its
                // cost or prerequisites.
                return !item.Locked || (item.Locked && item.LockedReason != ResearchLockedReason.Demo);
            }
            
            if (item.Locked) {
                return false;
            }
            
            var wallet = Deps.GameControllers.Wallet;
            // Each balance must cover its own cost. For example, shunting_track costs 5 red and
            // nothing else, so it needs at least 5 secondary points whatever the green balance is.
            if (item.PrimaryPointsNeeded > wallet.ResearchPointsPrimary ||
                item.SecondaryPointsNeeded > wallet.ResearchPointsSecondary ||
                item.TertiaryPointsNeeded > wallet.ResearchPointsTertiary) {
                return false;
            }
            
            // A parent that is neither researched nor removed by the level configuration blocks
            // the item.
            if (GetUpgradeRequiredForUnlock(item) != null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Outside the editor, an unmet parent already makes CanResearch false, so this reduces to
        /// having an unmet parent. In the editor, it is true only for a Demo-locked item with an
        /// unmet parent.
        /// </summary>
        public bool HasPrerequisiteLocked(ResearchItem item) {
            return GetUpgradeRequiredForUnlock(item) != null && !CanResearch(item);
        }

        /// <summary>
        /// Returns the prerequisite that still blocks the item, or null when the item has no parent
        /// or the parent counts as satisfied.
        /// </summary>
        public ResearchItem GetUpgradeRequiredForUnlock(ResearchItem item) {
            if (string.IsNullOrEmpty(item.Parent))
                return null;

            ResearchItem itemParent = null;
            // Takes the first item whose Id matches.
            foreach (var researchItem in researchItems) {
                if (researchItem.Id == item.Parent) {
                    itemParent = researchItem;
                    break;
                }
            }

            // && binds tighter than ||. The parent counts as satisfied when it is researched, or
            // when it was locked by the level configuration, so a level that removes a parent does
            // not block its children. If no item has the Parent id, itemParent is null and the
            // second clause dereferences it.
            if (itemParent != null && itemParent.Researched ||
                itemParent.Locked && itemParent.LockedReason == ResearchLockedReason.LevelConfiguration)
                return null;

            // Only the direct parent is checked. loco_coupling depends on shunting_sensor and is
            // not blocked here by shunting_commands, even though shunting_sensor itself depends on
            // shunting_commands.
            return itemParent;
        }

        /// <summary>
        /// Works on the next unfinished step of the Research rather than on a particular item.
        /// Calling it twice with StationCount completes station_count1 and then station_count2.
        /// </summary>
        public void CompleteResearch(Research research, bool ignoreLockedState = false) {
            ResearchItem item = GetNotResearchedItem(research);

            // An on/off upgrade that is already finished yields null, so a repeat call raises no
            // event and shows no popup.
            if (item == null || (item.Locked && !ignoreLockedState)) {
                return;
            }

            item.Finish(ignoreLockedState);

            // Side effects on stations and interface preferences are applied only when a level is
            // loaded and it does not use the Score scoring model.
            if (Deps.GameControllers != null && Deps.LevelController.CurrentLevel != null &&
                Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel != ScoringModel.Score) {
                switch (research) {
                    case Research.AutomationAutoAccept:
                        // Changes only the stations returned at this moment.
                        Deps.StationRepository.GetStations().ForEach(station => station.AutoAccept = true);
                        break;
                    case Research.AutomationAutoReverse:
                        Deps.StationRepository.GetStations().ForEach(station => station.AutoReverse = true);
                        break;
                    // Conversion upgrades are consumables: they pay out and then clear Researched
                    // so they can be bought again.
                    case Research.SecondaryToPrimaryConvert:
                        Deps.GameControllers.Wallet.AddResearchPointsPrimary(5);
                        item.Researched = false;
                        break;
                    case Research.PrimaryToSecondaryConvert:
                        Deps.GameControllers.Wallet.AddResearchPointsSecondary(1);
                        item.Researched = false;
                        break;
                    case Research.TrainAlerts:
                        Deps.InterfaceController.SetBrakingTrainAlertPreference(true, true);
                        Deps.InterfaceController.SetStoppedTrainAlertPreference(true, true);
                        Deps.InterfaceController.SetArrivedTrainAlertPreference(true, true);
                        break;
                    case Research.ManualSignalRoutePreview:
                        Deps.InterfaceController.SetManualSignalRoutePreview(true, true);
                        break;
                    case Research.SignallingSafety:
                        Deps.InterfaceController.SetSignallingSafety(true, true);
                        break;
                }
            }

            // Raised after the side effects, for every scoring model, and carries the step that
            // was just completed.
            Deps.EventManager.TriggerResearchCompleted(item);

            // The popup appears only during normal play after loading, and not while the upgrade
            // screen is shown, so bulk completion during setup stays silent.
            if (Deps.CurrentMode == GameMode.Play && Deps.GameController.Loaded && !Deps.MenuController.SystemUpgradesShown) {
                // CreateCustom may return null, and then no popup is shown.
                ModalDialogUiController
                    .CreateCustom<UnlockPopup>()
                    ?.Show(item.Title,
                        null, UnlockPopup.UnlockableType.SystemUpgrade, item.IconCode, null);
            }
            
            // Runs even in Score levels and in the editor, whenever the completed item enables
            // automation.
            if (item.EnablesAutomation) {
                IsAutomationEnabled = true;
            }
        }

        /// <summary>
        /// The lock test applies to the item being iterated, but CompleteResearch acts on the
        /// lowest unfinished step of that Research, which then runs its own lock check. For the
        /// three station_count items, the three calls complete 7, 12 and 999 in that order.
        /// </summary>
        public void ResearchAll() {
            foreach (var item in ResearchItems) {
                if (!item.Locked) {
                    CompleteResearch(item.Research);
                }
            }
        }

        /// <summary>
        /// Economy levels start with nothing researched. Score levels complete every unlocked item,
        /// except that SwitchSpeed is included only for map version 1.2.0 or later. A null
        /// mapVersion leaves SwitchSpeed out.
        /// </summary>
        public void InitDefaults(ScoringModel scoringModel, string mapVersion) {
            if (scoringModel == ScoringModel.Economy)
                return;
            foreach (var item in ResearchItems) {
                if (!item.Locked) {
                    // Score levels skip SwitchSpeed when mapVersion is null or older than 1.2.0.
                    // For example, "1.1.0" leaves it out and "1.2.0" includes it. Any scoring
                    // model other than Economy and Score completes every unlocked item.
                    if (scoringModel != ScoringModel.Score || (item.Research != Research.SwitchSpeed
                                                               || mapVersion != null && StringUtils.CompareVersions(mapVersion, "1.2.0") >= 0)) {
                        CompleteResearch(item.Research);
                    }
                }
            }
        }

        /// <summary>
        /// Results are sorted by Depth with a stable sort, so items of equal depth keep their
        /// catalogue order.
        /// </summary>
        public IEnumerable<ResearchItem> GetResearchItemsByCategory(ResearchCategory category) {
            return ResearchItems.Where(item => item.Category == category).OrderBy(item => item.Depth);
        }

        /// <summary>
        /// A Parent id that matches no item gives null. Unlike GetUpgradeRequiredForUnlock, this
        /// ignores whether the parent has been researched.
        /// </summary>
        public ResearchItem GetResearchByParent(ResearchItem item) {
            if (item.Parent == null) {
                return null;
            }

            return ResearchItems.FirstOrDefault(researchItem => researchItem.Id == item.Parent);
        }

        /// <summary>
        /// For gradual upgrades this returns the lowest unfinished step, so repeated
        /// CompleteResearch calls move through the chain in value order. It returns null once every
        /// step is done.
        /// </summary>
        private ResearchItem GetNotResearchedItem(Research research) {
            // Needs Awake to have run, because binaryResearchDict has no null check here. Locked
            // items are returned like any other.
            if (binaryResearchDict.ContainsKey(research)) {
                var researchItem = binaryResearchDict[research];
                if (!researchItem.Researched) {
                    return researchItem;
                }

                return null;
            }

            // If track_speed1 is done and track_speed2 is not, this returns track_speed2. A
            // Research with no items gives an empty sequence and so null.
            return gradualResearchLookup[research].FirstOrDefault(researchItem => !researchItem.Researched);
        }

        public ResearchItem GetResearchItem(Research research) {
            if (binaryResearchDict.ContainsKey(research)) {
                return binaryResearchDict[research];
            }

            // For gradual upgrades this is the lowest-value step. Indexing an ILookup with an
            // absent key gives an empty sequence, so an unknown Research yields null here rather
            // than throwing.
            return gradualResearchLookup[research].FirstOrDefault();
        }

        /// <summary>
        /// With exactMatch, the step whose Value equals researchValue is returned. Otherwise, the
        /// lowest step at or above it is returned. For StationCount, a target of 10 gives
        /// station_count2 (12) when the match need not be exact, and null when it must be exact.
        /// </summary>
        public ResearchItem GetResearchItem(Research research, int researchValue, bool exactMatch = true) {
            if (exactMatch) {
                return gradualResearchLookup[research]
                    .FirstOrDefault(researchItem => researchItem.Value == researchValue);
            }

            return gradualResearchLookup[research]
                .FirstOrDefault(researchItem => researchItem.Value >= researchValue);
        }
        
        /// <summary>
        /// Returns the lowest step whose Value is strictly greater, ignoring whether it is
        /// researched. For StationCount, 12 gives station_count3, and 999 gives null.
        /// </summary>
        public ResearchItem GetNextResearchItem(Research research, int researchValueGreaterThen) {
            return gradualResearchLookup[research]
                .FirstOrDefault(researchItem => researchItem.Value > researchValueGreaterThen);
        }

        public void OverrideInitialResearchState(ResearchItem item, bool locked, bool unlockedOnStart) {
            // Demo locks are left untouched. Any other change of lock state is tagged
            // LevelConfiguration so that ResearchItem.Reset can undo it.
            if (item.Locked && item.LockedReason == ResearchLockedReason.Demo) {
                return;
            }

            if (item.Locked != locked) {
                item.Locked = locked;
                item.LockedReason = ResearchLockedReason.LevelConfiguration;
            }

            // CompleteResearch acts on the lowest unfinished step of the item's Research, which
            // need not be this item. Passing station_count2 while station_count1 is unfinished
            // completes station_count1. It also does nothing if the item has just been locked.
            if (unlockedOnStart) {
                CompleteResearch(item.Research);
            } else {
                // Written directly, so this clears the flag even on a locked item.
                item.Researched = false;
            }

            // Raised on every call, including when nothing changed.
            Deps.EventManager.TriggerStartingResearchStateChanged();
        }

        /// <summary>
        /// Only the wallet's recorded maxima are compared; the awarded amount itself is not. For
        /// example, a green star with RequiredThroughput 80 is granted on the first award after
        /// PrimaryPointsPerCycleReachedMax reaches 80.
        /// </summary>
        private void OnExperiencePointsAwarded(ResearchType researchType, int amount, int _) {
            // A reward fires once: Granted is set before any effect runs. A reward with no points
            // and no star is checked on every award, whatever the type. It is measured against
            // ScoreReachedMax rather than the green per-cycle maximum.
            ThroughputRewards.Where(reward =>
                    !reward.Granted &&
                    (reward.RequiredThroughputType == researchType ||
                     (!reward.RewardedStarType.HasValue && !reward.RewardedPointsAmount.HasValue))
                    && (reward.RequiredThroughput <= (reward.RequiredThroughputType switch {
                        ResearchType.Green => !reward.RewardedStarType.HasValue && !reward.RewardedPointsAmount.HasValue
                            ? Deps.GameControllers.Wallet.ScoreReachedMax
                            : Deps.GameControllers.Wallet.PrimaryPointsPerCycleReachedMax,
                        ResearchType.Red => Deps.GameControllers.Wallet.SecondaryPointsPerCycleReachedMax,
                        ResearchType.Blue => Deps.GameControllers.Wallet.TertiaryPointsPerCycleReachedMax,
                        _ => throw new ArgumentOutOfRangeException()
                    })))
                .ForEach(reward => {
                    reward.Granted = true;
                    // The constructors set the points type and amount together, so a reward with
                    // an amount always has a points type to switch on.
                    if (reward.RewardedPointsAmount.HasValue) {
                        int rewardedValue = reward.RewardedPointsAmount.Value;
                        switch (reward.RewardedPointsType) {
                            case ResearchType.Green:
                                Deps.GameControllers.Wallet.AddResearchPointsPrimary(rewardedValue);
                                break;
                            case ResearchType.Red:
                                Deps.GameControllers.Wallet.AddResearchPointsSecondary(rewardedValue);
                                LsRedUpgradesUnlocked.FillLocalizedStringOnce(s => {
                                    ModalDialogUiController
                                        .CreateCustom<UnlockPopup>()
                                        ?.Show(s,
                                            null, UnlockPopup.UnlockableType.ProgressionMilestone, "\uF2DB", null);
                                });
                                break;
                            case ResearchType.Blue:
                                Deps.GameControllers.Wallet.AddResearchPointsTertiary(rewardedValue);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                    else {
                        // The star is submitted for the current level under a key derived from its
                        // start settings. The total-score star passes a null star type.
                        string command = Ctx.Deps.StorageController.LevelDiscriminator(Ctx.Deps.LevelController.StartSettings);
                        StorageController.SubmitStar(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, command, reward.RewardedStarType);

                        if (reward.RewardedStarType.HasValue) {
                            string program;
                            switch (reward.RewardedStarType.Value) {
                                case ResearchType.Green:
                                    program = "green star achieved";
                                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.EarnEndlessGreenTrafficStar);
                                    break;
                                case ResearchType.Red:
                                    program = "red star achieved";
                                    Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.EarnEndlessRedTrafficStar);
                                    break;
                                // A blue star unlocks no achievement but still triggers the
                                // autosave below.
                                case ResearchType.Blue: program = "blue star achieved"; break;
                                default: throw new NotImplementedException();
                            }
                            Deps.GameController.ForceAutoSave(program);
                        }
                        else {
                            Deps.GameController.ForceAutoSave("score star achieved");
                            Ctx.Deps.AchievementController.UnlockAchievement(AchievementController.AchievementIdentifier.EarnEndlessTotalScoreStar);
                        }
                        // Every star shape, including the total-score star, shows this panel and
                        // raises the StarAwarded event after saving.
                        var panel = new StarRewardInfoPanelModel(reward, InfoPanelModel.PanelLocation.Right,
                            InfoPanelModel.PanelOwnership.User);
                        Deps.InfoPanelsController.ShowInfoPanel(panel);
                        Deps.EventManager.TriggerStarAwarded(Deps.LevelController.CurrentLevel.LevelDefinition);
                    }
                });
        }

        /// <summary>
        /// The colour is passed as its enum number, with Green 0, Red 1 and Blue 2, so red reaching
        /// tier 2 formats with 1 and 2.
        /// </summary>
        private void OnTierReached(ResearchType researchType, int tier) {
            LsTierReachedNotification.FillLocalizedStringOnce(s => {
                ModalDialogUiController
                    .CreateCustom<UnlockPopup>()
                    ?.Show(s, null, UnlockPopup.UnlockableType.ProgressionMilestone, "\uF2DB", null);
            }, (int)researchType, tier);
        }

        /// <summary>
        /// Restores the starting state of a level. Items are reset with Demo locks kept, automation
        /// is switched off, thresholds are rebuilt from TierDefaults, and the reward list is
        /// rebuilt with every Granted set to false.
        /// </summary>
        public void Reset() {
            ResearchItems.ForEach(item => item.Reset());
            UnlockingConstraint = null;
            IsAutomationEnabled = false;
            UpgradeTiersConfigurations = new Dictionary<ResearchType, SystemUpgradeTierConfiguration> {
                {
                    ResearchType.Green, new SystemUpgradeTierConfiguration(
                        ResearchType.Green, 
                        TierDefaults.GreenT1Threshold, 
                        TierDefaults.GreenT2Threshold,
                        TierDefaults.GreenT3Threshold)
                },
                {
                    ResearchType.Red, new SystemUpgradeTierConfiguration(
                        ResearchType.Red, 
                        TierDefaults.RedT1Threshold, 
                        TierDefaults.RedT2Threshold,
                        TierDefaults.RedT3Threshold)
                },
                {
                    ResearchType.Blue, new SystemUpgradeTierConfiguration(
                        ResearchType.Blue, 
                        TierDefaults.BlueT1Threshold, 
                        TierDefaults.BlueT2Threshold,
                        TierDefaults.BlueT3Threshold)
                }
            };
            // The first entry grants 3 red points once green throughput reaches RedT0Threshold.
            // OnExperiencePointsAwarded shows the "red upgrades unlocked" popup when it is
            // granted.
            ThroughputRewards = new List<ThroughputReward> {
                new ThroughputReward(ResearchType.Green, TierDefaults.RedT0Threshold, 
                    ResearchType.Red, 3),
                new ThroughputReward(ResearchType.Green, TierDefaults.GreenStarThreshold, 
                    ResearchType.Green),
                new ThroughputReward(ResearchType.Red, TierDefaults.RedStarThreshold, 
                    ResearchType.Red),
                new ThroughputReward(ResearchType.Green, TierDefaults.EndlessCompleteStarThreshold)
            };
        }
        
        /// <summary>
        /// When the flag is false, IgnoreTierRequirements forces tier 3. Passing true reports the
        /// tier actually earned from throughput.
        /// </summary>
        public int GetCurrentTier(ResearchType researchType, bool dontIgnoreTierRequirements = false) {
            if (!dontIgnoreTierRequirements) {
                if (IgnoreTierRequirements) {
                    return 3;
                }
            }

            // The progress value is the best per-cycle throughput for this colour, or 0 in the
            // editor.
            var progress = GetCurrentTierProgress(researchType);
            // Red is at tier 1 with no red throughput at all once green reaches tier 2. The inner
            // green check also obeys IgnoreTierRequirements.
            if (researchType == ResearchType.Red 
                && progress == 0 
                && GetCurrentTier(ResearchType.Green) >= 2) {
                return 1;
            }
            
            // An empty configuration means Reset or a load has not populated it yet, so every type
            // reads as tier 0. A filled dictionary that lacks this type throws.
            if (UpgradeTiersConfigurations.Count == 0) {
                return 0;
            }
            // Thresholds are checked in nested order, so they are assumed to rise from tier 1 to
            // tier 3. With thresholds 10, 30 and 60, a progress of 35 gives tier 2.
            if (progress >= UpgradeTiersConfigurations[researchType].Tier1UnlockThreshold) {
                if (progress >= UpgradeTiersConfigurations[researchType].Tier2UnlockThreshold) {
                    if (progress >= UpgradeTiersConfigurations[researchType].Tier3UnlockThreshold) {
                        return 3;
                    } else {
                        return 2;
                    }
                } else {
                    return 1;
                }
            } else {
                return 0;
            }
        }

        /// <summary>
        /// Returns the highest per-cycle points value the wallet has recorded for this colour. An
        /// unknown colour gives 0.
        /// </summary>
        public int GetCurrentTierProgress(ResearchType researchType) {
            if (Deps.CurrentMode == GameMode.Editor)
                return 0;
            
            // This cast throws if the wallet is any other implementation.
            var wallet = (CryptoCurrencyWallet) Deps.GameControllers.Wallet;
            return researchType switch {
                ResearchType.Green => wallet.PrimaryPointsPerCycleReachedMax,
                ResearchType.Red => wallet.SecondaryPointsPerCycleReachedMax,
                ResearchType.Blue => wallet.TertiaryPointsPerCycleReachedMax,
                _ => 0
            };
        }

        /// <summary>
        /// Returns the top of the progress bar for a colour. ignorePointReward leaves out points
        /// rewards, so only the tier-3 threshold and the star count.
        /// </summary>
        public int GetTierMaximum(ResearchType researchType, bool ignorePointReward = false) {
            if (UpgradeTiersConfigurations.Count == 0 || ThroughputRewards.Count == 0) {
                return 0;
            }
            
            // The bar's maximum is the largest of the tier-3 threshold, the star threshold and the
            // highest points-reward threshold. With a tier-3 threshold of 60, a star at 80 and
            // points at 20, the result is 80.
            int? starThreshold = ThroughputRewards.FirstOrDefault(reward 
                => reward.RewardedStarType == researchType)?.RequiredThroughput;
            
            int? pointsThreshold = null;
            if (!ignorePointReward) {
                var pointItems = 
                    ThroughputRewards.Where(reward 
                        => reward.RequiredThroughputType == researchType && reward.RewardedPointsAmount.HasValue);
                // The Count check keeps Max from throwing on an empty sequence when this colour
                // has no points reward.
                pointsThreshold = pointItems.Count() > 0 ? pointItems?.Max(val => val.RequiredThroughput) : null;
            }
            
            int threshold = Math.Max(starThreshold ?? 0, pointsThreshold ?? 0);

            // A filled dictionary that lacks this colour throws here.
            return Math.Max(UpgradeTiersConfigurations[researchType].Tier3UnlockThreshold, threshold);
        }
        
        public void SetTierUnlockThreshold(ResearchType researchType, int tier, int threshold) {
            // SystemUpgradeTierConfiguration is a struct. Edits change a copy, so the copy must be
            // written back to the dictionary.
            var old = UpgradeTiersConfigurations[researchType];
            if (tier == 1) {
                old.Tier1UnlockThreshold = threshold;
            }
            else if (tier == 2) {
                old.Tier2UnlockThreshold = threshold;
            }
            else if (tier == 3) {
                old.Tier3UnlockThreshold = threshold;
            }
            else {
                // Only tiers 1 to 3 exist. A colour missing from the dictionary throws
                // KeyNotFoundException before this point.
                throw new IndexOutOfRangeException($"Tier {tier} not supported");
            }


            UpgradeTiersConfigurations[researchType] = old;
        }
        
        /// <summary>
        /// After Reset, the only points reward is the green one that pays 3 red points, so passing
        /// Green moves the threshold at which red upgrades unlock.
        /// </summary>
        public void ModifyThroughputPointReward(ResearchType requiredThroughputType, int newRequiredThroughput) 
        {
            // First throws when no points reward exists for this colour. Only the first match is
            // replaced.
            var reward = ThroughputRewards.First(reward => 
                reward.RequiredThroughputType == requiredThroughputType && 
                reward.RewardedPointsAmount.HasValue);

            // The reward fields are readonly, so the entry is replaced with a new reward at the
            // same index. The new reward's Granted starts as false, which means a reward already
            // granted can fire again.
            ThroughputRewards[ThroughputRewards.IndexOf(reward)] =
                new ThroughputReward(reward.RequiredThroughputType, newRequiredThroughput,
                    reward.RewardedPointsType!.Value, reward.RewardedPointsAmount!.Value);
        }
        
        /// <summary>
        /// Replaces the colour's star reward with the same star and a new threshold, keeping its
        /// position in the list. The new entry starts with Granted false.
        /// </summary>
        public void ModifyThroughputStarReward(ResearchType requiredThroughputType, int newRequiredThroughput)
        {
            var reward = ThroughputRewards
                .First(reward => reward.RequiredThroughputType == requiredThroughputType
                                 && reward.RewardedStarType == requiredThroughputType);

            // The cast cannot fail, because the filter matched a star type equal to
            // requiredThroughputType.
            ThroughputRewards[ThroughputRewards.IndexOf(reward)] =
                new ThroughputReward(reward.RequiredThroughputType, newRequiredThroughput,
                    (ResearchType) reward.RewardedStarType);
        }
        
        /// <summary>
        /// Moves the total-score star's threshold. The replacement starts with Granted false.
        /// </summary>
        public void ModifyThroughputStarReward(int newRequiredThroughput)
        {
            var reward = ThroughputRewards
                .First(reward => reward.RequiredThroughputType == ResearchType.Green
                                 && !reward.RewardedStarType.HasValue && !reward.RewardedPointsAmount.HasValue);

            ThroughputRewards[ThroughputRewards.IndexOf(reward)] =
                new ThroughputReward(reward.RequiredThroughputType, newRequiredThroughput);
        }

        /// <summary>
        /// Maps each colour to the matching upgrade colour in the shared colour set. Any other
        /// value throws.
        /// </summary>
        public Color GetResearchTypeColor(ResearchType researchType) {
            return researchType switch {
                ResearchType.Green => Ctx.Deps.Colors.Upgrade1Color,
                ResearchType.Red => Ctx.Deps.Colors.Upgrade2Color,
                ResearchType.Blue => Ctx.Deps.Colors.Upgrade3Color,
                _ => throw new NotImplementedException()
            };
        }

        /// <summary>
        /// Counts granted stars from 0 to 3. If green and the total-score star are granted, the
        /// result is 2. Each First throws when its reward is missing, for example while the list is
        /// still empty after Awake.
        /// </summary>
        public int GetCurrentStars() {
            var greenPtn = ThroughputRewards.First(reward
                => reward.RequiredThroughputType == ResearchType.Green
                   && reward.RewardedStarType == ResearchType.Green);

            var redPtn = ThroughputRewards.First(reward
                => reward.RequiredThroughputType == ResearchType.Red
                   && reward.RewardedStarType == ResearchType.Red);

            // Despite its name, this is the total-score star, identified by having no points and
            // no star type.
            var bluePtn = ThroughputRewards.First(reward
                => reward.RequiredThroughputType == ResearchType.Green
                   && !reward.RewardedPointsAmount.HasValue
                   && !reward.RewardedStarType.HasValue);

            return
                (greenPtn.Granted ? 1 : 0)
                + (redPtn.Granted ? 1 : 0)
                + (bluePtn.Granted ? 1 : 0);
        }
    }
}
