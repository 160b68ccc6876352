/*
 * Holds the tuning numbers for infrastructure wear, condition bands, speed loss, malfunction and
 * breakdown risk, switch and signal delay, construction and demolition time, service-loco repair
 * speed and costs, late arrivals and disruption pacing, as a Unity asset. It also provides lookup
 * and curve methods that turn a 0–1 condition, a design speed, a node or a frequency setting into
 * a game value. Most risk and delay curves return zero at or above a threshold, take the
 * normalized distance below it, raise it to an exponent and scale it. Table lookups scan an array
 * for an exact key and return a fixed default when nothing matches. The methods only read the
 * serialized fields, so calls can come in any order.
 */
using System;
using UnityEngine;
using Game.Railroad;
using Game.Railroad.Sensor;
using Game.Building;
using Game.Building.Office;
using Game.Building.ShuntingSensor;
using Game.Building.StablingSensor;

namespace Game.Maintenance
{
    /// <summary>
    /// The asset can be created from the Configuration menu. Values saved in an asset override
    /// these field initializers, which only seed a newly created asset.
    /// </summary>
    [CreateAssetMenu(fileName = "Maintenance Balance", menuName = "Configuration/Maintenance Balance")]
    public class MaintenanceBalanceProfile : ScriptableObject
    {
        /// <summary>
        /// Keyed by exact design speed. GetDecayMultiplier matches only equal values, so a track
        /// designed for 100 km/h finds no entry and gets 1.
        /// </summary>
        [Serializable]
        public struct SpeedTierEntry
        {
            [Tooltip("Design speed in km/h")]
            public int DesignSpeed;

            [Tooltip("Decay-rate multiplier relative to BaseDecayRate")]
            public float Multiplier;
        }

        /// <summary>
        /// Also keyed by exact design speed. A design speed with no entry falls back in GetMinSpeed
        /// to half the design speed, rounded.
        /// </summary>
        [Serializable]
        public struct SpeedRetentionEntry
        {
            [Tooltip("Design speed in km/h")]
            public int DesignSpeed;

            [Tooltip("Minimum speed in km/h retained at condition 0.0")]
            public int MinSpeed;
        }

        /// <summary>
        /// GetPacingPreset picks presets by array position, not by DifficultyLabel. The label is
        /// only descriptive, and the order of PacingPresets decides which difficulty index gets
        /// which values.
        /// </summary>
        [Serializable]
        public struct DifficultyPacing
        {
            [Tooltip("Human-readable difficulty label (Easy / Normal / Hard)")]
            public string DifficultyLabel;

            [Tooltip("Minimum number of free cycles in a calm window")]
            public int MinCalmCycles;

            [Tooltip("Maximum number of free cycles in a calm window")]
            public int MaxCalmCycles;

            [Tooltip("Probability (0-1) that the next window is a consecutive pressure burst (0 calm cycles)")]
            [Range(0f, 1f)]
            public float ConsecutiveBurstChance;
        }

        /// <summary>
        /// GetCalmWindowMultiplier and GetDisruptionRateMultiplier return the first entry whose
        /// Frequency matches, so a later duplicate entry for the same setting is never read.
        /// </summary>
        [Serializable]
        public struct FrequencyMultiplierEntry
        {
            [Tooltip("The disruption frequency setting")]
            public DisruptionFrequency Frequency;

            [Tooltip("Multiplier applied to calm window durations (>1 = longer calm = fewer disruptions, <1 = shorter calm = more disruptions)")]
            public float CalmWindowMultiplier;

            [Tooltip("Multiplier applied to disruption event probability (malfunction risk, breakdown risk, late arrival probability)")]
            public float DisruptionRateMultiplier;
        }

        [Header("Degradation")]
        [Tooltip("Condition lost per train passage on any infrastructure element at base speed tier")]
        public float BaseDecayRate = 0.0017f;

        [Tooltip("Speed tier decay multipliers — higher design speed wears track faster")]
        public SpeedTierEntry[] SpeedTierMultipliers = new SpeedTierEntry[]
        {
            new SpeedTierEntry { DesignSpeed = 40,  Multiplier = 1.0f },
            new SpeedTierEntry { DesignSpeed = 80,  Multiplier = 1.25f },
            new SpeedTierEntry { DesignSpeed = 120, Multiplier = 1.5f },
            new SpeedTierEntry { DesignSpeed = 200, Multiplier = 2.0f },
        };

        [Tooltip("Condition lost instantly when a train runs through a switch set against it (facing-point run-through). Applied as a flat subtraction on the 0–1 condition scale.")]
        [Range(0f, 1f)]
        public float RunThroughConditionDrop = 0.3f;

        /// <summary>
        /// GetStatus compares with a strict greater-than, so a condition of exactly 0.8 counts as
        /// Degraded and exactly 0.4 counts as Critical. HealthyThreshold is also the condition at
        /// which GetSpeedRetention reaches full speed.
        /// </summary>
        [Header("Status Thresholds")]
        [Tooltip("Condition above which the element is considered Healthy")]
        [Range(0f, 1f)]
        public float HealthyThreshold = 0.8f;

        [Tooltip("Condition above which the element is Degraded (below Healthy)")]
        [Range(0f, 1f)]
        public float DegradedThreshold = 0.4f;

        [Tooltip("Condition above which the element is Critical (below Degraded)")]
        [Range(0f, 1f)]
        public float CriticalThreshold = 0.15f;

        [Header("Speed Retention")]
        [Tooltip("Minimum speed each design-speed tier retains at condition 0.0")]
        public SpeedRetentionEntry[] SpeedRetention = new SpeedRetentionEntry[]
        {
            new SpeedRetentionEntry { DesignSpeed = 40,  MinSpeed = 25 },
            new SpeedRetentionEntry { DesignSpeed = 80,  MinSpeed = 40 },
            new SpeedRetentionEntry { DesignSpeed = 120, MinSpeed = 50 },
            new SpeedRetentionEntry { DesignSpeed = 200, MinSpeed = 70 },
        };

        /// <summary>
        /// Worked with defaults: a 120 km/h track at condition 0.4 has a ratio of 0.4/0.8 = 0.5,
        /// and 0.5^2.2 ≈ 0.218. GetEffectiveMaxSpeedKmph then gives Lerp(50, 120, 0.218) ≈ 65 km/h.
        /// </summary>
        [Tooltip("Exponent shaping the speed retention curve — higher values keep speed near 100% longer, then drop steeply at low condition")]
        public float SpeedRetentionExponent = 2.2f;

        /// <summary>
        /// Worked with defaults: at condition 0.3, the normalized risk is 1 − 0.3/0.6 = 0.5, and
        /// 0.5^3.5 ≈ 0.088. Multiplied by 0.05, that is about 0.0044 per passage.
        /// </summary>
        [Header("Malfunction Risk")]
        [Tooltip("Condition below which malfunction probability begins to increase")]
        [Range(0f, 1f)]
        public float MalfunctionRiskThreshold = 0.6f;

        [Tooltip("Maximum malfunction probability per train passage at condition 0.0")]
        [Range(0f, 1f)]
        public float MalfunctionMaxProbability = 0.05f;

        [Tooltip("Exponent for the risk curve — higher values concentrate risk at low condition")]
        public float MalfunctionExponent = 3.5f;

        /// <summary>
        /// Worked with defaults: at condition 0.425 (half the threshold), the factor is 0.5^1.5 ≈
        /// 0.354. The delay is Lerp(SwitchDelayMin, 6, 0.354) ≈ 2.1 s when SwitchDelayMin is 0.
        /// </summary>
        [Header("Switch / Signal Delay")]
        [Tooltip("Condition below which switches and signals begin responding slower")]
        [Range(0f, 1f)]
        public float SwitchDelayConditionThreshold = 0.85f;

        [Tooltip("Additional delay (seconds) at condition 0.0")]
        public float SwitchDelayMax = 6f;

        [Tooltip("Exponent shaping the delay curve — higher values keep delay near zero through the worn band, then ramp steeply toward critical")]
        public float SwitchDelayExponent = 1.5f;

        /// <summary>
        /// Has no initializer, so a new asset starts at 0. Just below the threshold the delay is
        /// close to this value, while at or above the threshold GetSwitchDelay returns 0.
        /// </summary>
        [Tooltip("Additional delay (seconds) at the threshold condition")]
        public float SwitchDelayMin;

        [Tooltip("Fixed delay (seconds) when a switch has malfunctioned")]
        public float SwitchMalfunctionDelay = 15f;

        [Tooltip("Fixed delay (seconds) when a signal has malfunctioned")]
        public float SignalMalfunctionDelay = 15f;

        /// <summary>
        /// Worked: a track with GridLength 5 takes 5 × 120 = 600 s. GetBuildTime treats any length
        /// below 1 as 1, so the shortest track still takes 120 s.
        /// </summary>
        [Header("Construction Time")]
        [Tooltip("Build time (in-game seconds — construction ticks on the game clock) per grid square of track (Track.GridLength unit — the same unit track cost is charged in). A track's build time scales with its length; drag segments additionally complete as a cumulative wave outward from the drag origin.")]
        public float BuildTimePerCell = 120f;

        [Tooltip("Build time (in-game seconds) of a new Auto signal")]
        public float BuildTimeSignalAuto = 840f;

        [Tooltip("Build time (in-game seconds) of a new Manual signal")]
        public float BuildTimeSignalManual = 420f;

        [Tooltip("Rewiring time (in-game seconds) when an existing signal changes type (Manual <-> Auto)")]
        public float BuildTimeSignalTypeChange = 420f;

        [Tooltip("Build time (in-game seconds) of a sensor (routing / relay / arrival / departure / shunting / stabling)")]
        public float BuildTimeSensor = 1260f;

        [Tooltip("Build time (in-game seconds) of a building (coach yard, maintenance depot, tunnel portal)")]
        public float BuildTimeBuilding = 1260f;

        /// <summary>
        /// Applies only to nodes that GetBulldozeTime does not list as point-type: tracks, tunnels
        /// and tunnel portals. Worked: a 5-cell track takes 600 × 0.5 = 300 s, and a tunnel takes
        /// 1260 × 0.5 = 630 s.
        /// </summary>
        [Tooltip("Demolition time as a fraction of the element's build time (tracks and tunnels: length-scaled like the build time)")]
        public float BulldozeTimeMultiplier = 0.5f;

        [Tooltip("Flat demolition time (in-game seconds) for point-type elements (signals, sensors, coach yards, maintenance depots) — removal is fast and does not scale with build time")]
        public float BulldozeTimePoint = 300f;

        /// <summary>
        /// Worked with defaults: at track condition 0.2, the normalized risk is (0.4 − 0.2)/0.4 =
        /// 0.5, and 0.5^2.5 ≈ 0.177. Multiplied by 0.001, that is about 0.00018 per segment per
        /// second.
        /// </summary>
        [Header("Train Breakdown")]
        [Tooltip("Maximum breakdown probability per track segment per game-second")]
        public float BreakdownMaxProbPerSegment = 0.001f;

        [Tooltip("Track condition below which breakdown risk begins")]
        [Range(0f, 1f)]
        public float BreakdownRiskThreshold = 0.4f;

        [Tooltip("Exponent for the breakdown risk curve")]
        public float BreakdownExponent = 2.5f;

        [Header("Chronic Anti-Spam Cooldown")]
        [Tooltip("Minimum spacing, in IN-GAME seconds, between two chronic (condition-driven) breakdown/malfunction events. This is the ONLY throttle on the chronic layer — it is light and INDEPENDENT of the acute calm/storm season owned by the Disruption Director (RANDOM_INCIDENTS_DESIGN.md §5.9, §9). A chronic roll on an element under an active area incident (Critical Weather, §7.1 multiplier > 1) bypasses this cooldown so the damaged sector still clusters.")]
        public float ChronicCooldownSeconds = 20f;

        /// <summary>
        /// Worked: 200 km/h gives 20 km/h. At 30 km/h, 3 is raised to SlowOrderMinKmph, which is 4.
        /// </summary>
        [Header("Track Defect (Slow Order)")]
        [Tooltip("Fraction of a track's design speed imposed as the slow order when a Track Defect disruption is active (0.1 = 10% of design speed, so the penalty scales with line class)")]
        [Range(0f, 1f)]
        public float SlowOrderSpeedFraction = 0.1f;

        [Tooltip("Absolute minimum slow-order speed in km/h, so rounding never produces an impassable 0 on low-speed branches")]
        public int SlowOrderMinKmph = 4;

        /// <summary>
        /// These two times and RepairSpeedPenaltyExponent feed GetMaintenanceSpeedMs. Worked:
        /// condition 1 gives 9 s per 100 m ≈ 11.1 m/s, condition 0 gives 45 s ≈ 2.2 m/s, and
        /// condition 0.5 gives 9 + 36 × 0.5^3 = 13.5 s ≈ 7.4 m/s.
        /// </summary>
        [Header("Service Locomotive")]
        [Tooltip("Seconds for a service loco to traverse (clear) 100 m of perfect-condition (1.0) track. Lower = much faster on healthy track.")]
        public float RepairSecondsPer100mHealthy = 9f;

        [Tooltip("Seconds for a service loco to traverse (clear) 100 m of fully malfunctioned (0.0) track. The slow end.")]
        public float RepairSecondsPer100mMalfunctioned = 45f;

        [Tooltip("Nonlinearity of the repair-speed penalty. 1 = linear; higher keeps healthy/worn fast and penalizes critical/malfunctioned much more steeply.")]
        public float RepairSpeedPenaltyExponent = 3f;

        [Tooltip("Speed multiplier while a service loco clears a malfunctioned element. 0.5 = half speed = twice as slow as the same element's wear-based repair speed, since fixing an acute fault is harder than smoothing wear.")]
        [Range(0.1f, 1f)]
        public float MalfunctionedRepairSpeedMultiplier = 0.5f;

        [Tooltip("Flat purchase price for a maintenance depot")]
        [UnityEngine.Serialization.FormerlySerializedAs("DepotBaseCost")]
        public int DepotCost = 5000;

        [Tooltip("Base purchase price for a service locomotive")]
        public int LocoBasePurchasePrice = 25000;

        [Tooltip("Minimum repair duration in game-seconds")]
        public float RepairDurationMin = 10f;

        [Tooltip("Maximum repair duration in game-seconds")]
        public float RepairDurationMax = 30f;

        [Tooltip("Condition restored after a single repair pass (0-1)")]
        [Range(0f, 1f)]
        public float RepairRestorationCondition = 0.5f;

        [Header("Field Efficiency Research")]
        [Tooltip("Speed multiplier applied to a service loco's repair/clearing movement speed when Field Efficiency is researched (2 = twice as fast).")]
        public float FieldEfficiencyRepairSpeedMultiplier = 2.0f;

        [Header("Depot / Upkeep")]
        [Tooltip("Upkeep cost of the first service locomotive per cycle")]
        public int BaseUpkeep = 5000;

        [Tooltip("Each additional loco adds this many BaseUpkeep increments more than the previous one. Marginal cost of loco N = BaseUpkeep * (1 + (N-1) * growth); total = BaseUpkeep * N^2 when growth = 2.")]
        public float UpkeepGrowthPerLoco = 2f;

        [Tooltip("How many service locomotives are free: they cost nothing to buy, incur no upkeep, and refund nothing when sold or bulldozed. Count-based, not tied to a specific loco - sell the free one and the next purchase is free again. 0 disables the free tier.")]
        [Min(0)]
        public int FreeLocoCount = 1;

        [Header("Late Arrivals")]
        [Tooltip("Base probability per train of arriving late")]
        [Range(0f, 1f)]
        public float LateArrivalBaseProbPerTrain = 0.04f;

        [Tooltip("Minimum late-arrival delay in game-seconds")]
        public float LateArrivalDelayMin = 60f;

        [Tooltip("Maximum late-arrival delay in game-seconds")]
        public float LateArrivalDelayMax = 300f;

        /// <summary>
        /// Position matters here: GetPacingPreset reads index 1 as its fallback, which is Normal
        /// only while the Easy, Normal, Hard order is kept.
        /// </summary>
        [Header("Pacing — Calm Windows")]
        [Tooltip("Calm-window parameters per difficulty preset (Easy / Normal / Hard)")]
        public DifficultyPacing[] PacingPresets = new DifficultyPacing[]
        {
            new DifficultyPacing { DifficultyLabel = "Easy",   MinCalmCycles = 1, MaxCalmCycles = 3, ConsecutiveBurstChance = 0.05f },
            new DifficultyPacing { DifficultyLabel = "Normal", MinCalmCycles = 1, MaxCalmCycles = 3, ConsecutiveBurstChance = 0.2f  },
            new DifficultyPacing { DifficultyLabel = "Hard",   MinCalmCycles = 1, MaxCalmCycles = 2, ConsecutiveBurstChance = 0.35f },
        };

        /// <summary>
        /// The Off entry zeroes both multipliers. A frequency missing from this array gets 1 from
        /// both lookup methods, the same as Normal.
        /// </summary>
        [Tooltip("Calm-window compression multipliers per frequency setting. Lower = shorter calm windows = more disruptions.")]
        public FrequencyMultiplierEntry[] FrequencyMultipliers = new FrequencyMultiplierEntry[]
        {
            new FrequencyMultiplierEntry { Frequency = DisruptionFrequency.Off,       CalmWindowMultiplier = 0f,   DisruptionRateMultiplier = 0f },
            new FrequencyMultiplierEntry { Frequency = DisruptionFrequency.Rare,      CalmWindowMultiplier = 1.5f, DisruptionRateMultiplier = 0.5f },
            new FrequencyMultiplierEntry { Frequency = DisruptionFrequency.Normal,    CalmWindowMultiplier = 1f,   DisruptionRateMultiplier = 1f },
            new FrequencyMultiplierEntry { Frequency = DisruptionFrequency.Frequent,  CalmWindowMultiplier = 0.6f, DisruptionRateMultiplier = 1.5f },
            new FrequencyMultiplierEntry { Frequency = DisruptionFrequency.Relentless, CalmWindowMultiplier = 0.3f, DisruptionRateMultiplier = 2f },
        };

        /// <summary>
        /// GetMinorHazard returns this struct for RandomIncidentTypes.LateArrivals.
        /// </summary>
        [Header("Acute Incidents — Late Arrivals hazard (in-network delay)")]
        [Tooltip("Per-type integrated-hazard 'pity clock' for the in-network Late Arrivals incident (RANDOM_INCIDENTS_DESIGN.md §5.3). Defaults seed the Normal mean interval (§5.10).")]
        public MinorHazardParams LateArrivalsHazard = new MinorHazardParams
        {
            BaseHazard = 1f / 450f,   // Normal ~7.5 min
            GraceSeconds = 120f,
            RampSeconds = 480f,
            HardCeilingSeconds = 1200f,
        };

        /// <summary>
        /// GetMinorHazard returns this struct for RandomIncidentTypes.TrainBreakdown.
        /// </summary>
        [Header("Acute Incidents — Train Breakdown hazard (clean breakdown)")]
        [Tooltip("Per-type integrated-hazard 'pity clock' for the clean (condition-independent) Train Breakdown incident (RANDOM_INCIDENTS_DESIGN.md §5.3). 'once upon a time' cadence (§5.10).")]
        public MinorHazardParams TrainBreakdownHazard = new MinorHazardParams
        {
            BaseHazard = 1f / 900f,   // Normal ~15 min
            GraceSeconds = 180f,
            RampSeconds = 600f,
            HardCeilingSeconds = 2400f,
        };

        [Tooltip("Progression grace — the clean Train Breakdown incident cannot fire until this many contracts have been FULFILLED in the current game; 0 disables the gate.")]
        public int BreakdownMinFulfilledContracts = 5;

        [Tooltip("One-time extra grace at the start of a BRAND-NEW game — no MINOR incident hazard accrues before this many real seconds; the effective first-cycle grace per type is max(GraceSeconds, this). Does not affect loaded saves or the per-fire GraceSeconds.")]
        [Min(0f)]
        public float MinorInitialGraceSeconds = 300f;

        [Header("Acute Incidents — Calm/Storm season")]
        [Tooltip("Real-play seconds of an assured-calm window between storms (RANDOM_INCIDENTS_DESIGN.md §5.4). Rolled uniformly in [Min, Max] then scaled by the frequency calm-window multiplier (§5.6); mean ≈ 900 s (15 min) at Normal (§5.10).")]
        public SeasonParams Season = new SeasonParams
        {
            CalmDurationMinSeconds = 660f,
            CalmDurationMaxSeconds = 1500f,
            CalmStormMult = 0.65f,
            StormMult = 3.0f,
            TelegraphLeadSeconds = 45f,
            StormDurationMinSeconds = 90f,
            StormDurationMaxSeconds = 240f,
        };

        [Header("Acute Incidents — Critical Weather condition damage")]
        [Tooltip("Condition damage SUBTRACTED at the storm epicenter (hop 0), before jitter (RANDOM_INCIDENTS_DESIGN.md §7.1). Subtractive: well-maintained track survives better than neglected track.")]
        [Range(0f, 1f)]
        public float WeatherEpicenterDamage = 0.40f;

        [Tooltip("Damage shrinks by this per hop distance from the epicenter — farther nodes are damaged less (§7.1).")]
        public float WeatherDamageFalloffPerHop = 0.07f;

        [Tooltip("Rim floor: falloff never reduces the Critical Weather damage below this.")]
        [Range(0f, 1f)]
        public float WeatherMinDamage = 0.25f;

        [Tooltip("Cap on the Critical Weather damage after jitter.")]
        [Range(0f, 1f)]
        public float WeatherMaxDamage = 0.45f;

        [Tooltip("Amplitude of the deterministic per-node jitter (±this value) applied to the Critical Weather damage amount, hashed from the incident seed + node name so every peer reproduces the identical result (§7.1 / §8.1).")]
        public float WeatherJitterAmplitude = 0.07f;

        [Tooltip("Chance a weather storm fires as the damaging Critical variant instead of Bad weather (speed caps) — Critical is meant to be the rarest, most severe event.")]
        [Range(0f, 1f)]
        public float WeatherCriticalChance = 0.3f;

        /// <summary>
        /// Every field is 0 in the default value, which GetMinorHazard returns for incident types
        /// other than the two minor ones. That includes RampSeconds, which the inspector's Min(1)
        /// attribute does not touch.
        /// </summary>
        [Serializable]
        public struct MinorHazardParams
        {
            [Tooltip("Base instantaneous fire rate in events/sec once the ramp plateaus (before frequency/difficulty/storm scaling)")]
            public float BaseHazard;

            [Tooltip("Guaranteed-minimum spacing: no hazard accrues for this many real seconds after the last fire (ramp held at 0)")]
            public float GraceSeconds;

            [Tooltip("Seconds over which the ramp climbs from 0 to 1 after the grace window")]
            [Min(1f)]
            public float RampSeconds;

            [Tooltip("Absolute-age backstop: force-fire if this many real seconds elapse since the last fire (belt-and-suspenders)")]
            public float HardCeilingSeconds;
        }

        [Serializable]
        public struct SeasonParams
        {
            [Tooltip("Minimum assured-calm window in real-play seconds (before frequency scaling)")]
            public float CalmDurationMinSeconds;

            [Tooltip("Maximum assured-calm window in real-play seconds (before frequency scaling)")]
            public float CalmDurationMaxSeconds;

            [Tooltip("Hazard damping applied to the MINOR clocks during Calm/PreStorm (≈0.5–0.8 — calm is mostly quiet)")]
            public float CalmStormMult;

            [Tooltip("Hazard amplification applied to the MINOR clocks during a Storm (≈2–4 — clustering)")]
            public float StormMult;

            [Tooltip("Telegraph lead in real-play seconds: PreStorm announces the MAJOR headline this long before it fires (30–60 s)")]
            public float TelegraphLeadSeconds;

            [Tooltip("Minimum storm duration in real-play seconds (self-clearing MAJOR effects live this long)")]
            public float StormDurationMinSeconds;

            [Tooltip("Maximum storm duration in real-play seconds")]
            public float StormDurationMaxSeconds;
        }

        /// <summary>
        /// Linear scan for an exact design-speed match, returning the first hit. Any unlisted speed
        /// gets 1, the base decay rate unchanged.
        /// </summary>
        public float GetDecayMultiplier(int designSpeed)
        {
            foreach (var entry in SpeedTierMultipliers)
            {
                if (entry.DesignSpeed == designSpeed)
                    return entry.Multiplier;
            }
            return 1f;
        }

        /// <summary>
        /// Worked: 80 returns 40 from the table, while an unlisted 100 returns RoundToInt(50) = 50.
        /// </summary>
        public int GetMinSpeed(int designSpeed)
        {
            foreach (var entry in SpeedRetention)
            {
                if (entry.DesignSpeed == designSpeed)
                    return entry.MinSpeed;
            }
            return Mathf.RoundToInt(designSpeed * 0.5f);
        }

        /// <summary>
        /// Only two comparisons are made, so every condition at or below DegradedThreshold,
        /// including negative values, comes back Critical.
        /// </summary>
        public MaintenanceStatus GetStatus(float condition)
        {
            if (condition > HealthyThreshold)
                return MaintenanceStatus.Healthy;
            if (condition > DegradedThreshold)
                return MaintenanceStatus.Degraded;
            return MaintenanceStatus.Critical;
        }

        public float GetMalfunctionProbability(float condition)
        {
            // Also keeps a zero threshold from reaching the division, because any non-negative
            // condition is then at or above it.
            if (condition >= MalfunctionRiskThreshold)
                return 0f;

            // Condition is not clamped here. Below 0 the normalized risk exceeds 1 and the result
            // rises above MalfunctionMaxProbability.
            var normalizedRisk = 1f - (condition / MalfunctionRiskThreshold);
            return MalfunctionMaxProbability * Mathf.Pow(normalizedRisk, MalfunctionExponent);
        }

        public float GetBreakdownProbability(float trackCondition)
        {
            if (trackCondition >= BreakdownRiskThreshold)
                return 0f;

            // Equal to 1 − condition/threshold, the same shape as the malfunction curve. As there,
            // a zero threshold returns early for non-negative conditions.
            var normalizedRisk = (BreakdownRiskThreshold - trackCondition) / BreakdownRiskThreshold;
            return BreakdownMaxProbPerSegment * Mathf.Pow(normalizedRisk, BreakdownExponent);
        }

        public float GetSwitchDelay(float condition)
        {
            if (condition >= SwitchDelayConditionThreshold)
                return 0f;

            // The factor runs from 0 at the threshold to 1 at condition 0. The exponent above 1
            // keeps the delay small just under the threshold and steep toward 0.
            var factor = Mathf.Pow(1f - (condition / SwitchDelayConditionThreshold), SwitchDelayExponent);
            return Mathf.Lerp(SwitchDelayMin, SwitchDelayMax, factor);
        }

        /// <summary>
        /// Signals share the switch curve and its parameters, so tuning the switch fields changes
        /// both.
        /// </summary>
        public float GetSignalDelay(float condition)
        {
            return GetSwitchDelay(condition);
        }

        /// <summary>
        /// Build time of a node: tracks scale with their length, signals depend on their
        /// type (or the rewiring time on a type change), sensors and buildings are flat.
        /// </summary>
        public float GetBuildTime(Node node, bool isTypeChange = false)
        {
            // Tracks scale with their length (GridLength is the same unit track cost is charged in)
            if (node is Track track)
            {
                // Worked: 3 cells give 360 s.
                return BuildTimePerCell * Mathf.Max(1, track.GridLength);
            }

            if (node is Semaphore semaphore)
            {
                // Checked before the signal type, so a rewire costs the same time whichever way
                // the type changes.
                if (isTypeChange)
                    return BuildTimeSignalTypeChange;
                // Every type other than Auto, not only Manual, gets the manual build time.
                return semaphore.Type != Semaphore.SemaphoreType.Auto
                        ? BuildTimeSignalManual
                        : BuildTimeSignalAuto;
            }

            if (node is AutoSignalSensor || node is ShuntingSensor || node is StablingSensor)
            {
                return BuildTimeSensor;
            }

            // Tunnel and TunnelPortal are flat here, unlike tracks, even though their demolition
            // goes through the multiplier path.
            if (node is CoachYard || node is CoachYardEntry || node is MaintenanceDepot || node is MaintenanceDepotEntry || node is Tunnel || node is TunnelPortal)
            {
                return BuildTimeBuilding;
            }

            // Any other node builds instantly, and GetBulldozeTime then also gives it 0, since 0 ×
            // the multiplier is 0.
            return 0f;
        }

        /// <summary>
        /// IModelObject overload — nodes use the Node overload, offices take the flat
        /// building time.
        /// </summary>
        public float GetBuildTime(IModelObject modelObject)
        {
            if (modelObject is Node node)
            {
                // Goes through the Node overload with isTypeChange false, so a signal reached this
                // way always gets its fresh-build time.
                return GetBuildTime(node);
            }

            // Building — flat BuildTimeBuilding for every Office.
            if (modelObject is Office)
            {
                return BuildTimeBuilding;
            }

            // Model objects that are neither a Node nor an Office get 0.
            return 0f;
        }

        public float GetBulldozeTime(Node node)
        {
            // Point-type elements get a flat bulldoze time
            if (node is Semaphore || node is AutoSignalSensor || node is ShuntingSensor || node is StablingSensor
                || node is CoachYard || node is CoachYardEntry || node is MaintenanceDepot || node is MaintenanceDepotEntry)
            {
                // Flat for these types no matter what their build time is, so a 1260 s coach yard
                // and a 420 s manual signal both take 300 s to remove.
                return BulldozeTimePoint;
            }

            // Tracks and buildings scale with build time
            return GetBuildTime(node) * BulldozeTimeMultiplier;
        }

        public float GetSpeedRetention(float condition)
        {
            // Avoids dividing by zero. With no healthy band configured, speed is never reduced.
            if (HealthyThreshold <= 0f)
                return 1f;

            // Conditions at or above HealthyThreshold clamp to a ratio of 1, so healthy track
            // keeps full design speed. Negative conditions clamp to 0 and give the minimum speed.
            return Mathf.Pow(Mathf.Clamp01(condition / HealthyThreshold), SpeedRetentionExponent);
        }

        public int GetEffectiveMaxSpeedKmph(int designSpeedKmph, float condition)
        {
            // Conditions of 1 or more return the design speed without a table lookup. Lower values
            // go through the min-speed lookup and the retention curve.
            if (condition >= 1f)
                return designSpeedKmph;

            var minSpeed = GetMinSpeed(designSpeedKmph);
            var retention = GetSpeedRetention(condition);
            // Retention 0 gives the tier's minimum speed and 1 gives the design speed. Worked: an
            // 80 km/h track with retention 0.5 gives RoundToInt(60) = 60.
            return Mathf.RoundToInt(Mathf.Lerp(minSpeed, designSpeedKmph, retention));
        }

        public int GetSlowOrderSpeedKmph(int designSpeedKmph)
        {
            // The fraction is applied to the design speed and rounded first, then raised to the
            // floor. The floor therefore wins only on slow lines.
            return Mathf.Max(SlowOrderMinKmph, Mathf.RoundToInt(designSpeedKmph * SlowOrderSpeedFraction));
        }

        public float GetMaintenanceSpeedMs(float condition)
        {
            // Clamping keeps the penalty term between 0 and 1, so the time per 100 m stays between
            // the healthy and malfunctioned values.
            var clampedCondition = Mathf.Clamp01(condition);
            var secondsPer100m = RepairSecondsPer100mHealthy
                + (RepairSecondsPer100mMalfunctioned - RepairSecondsPer100mHealthy) * Mathf.Pow(1f - clampedCondition, RepairSpeedPenaltyExponent);
            // Converts seconds per 100 m into metres per second. The 0.01 floor keeps a zero or
            // negative setting from dividing by zero, capping the result at 10000 m/s.
            return 100f / Mathf.Max(0.01f, secondsPer100m);
        }

        public float GetCalmWindowMultiplier(DisruptionFrequency frequency)
        {
            // First entry with a matching Frequency wins. A missing setting returns 1.
            foreach (var entry in FrequencyMultipliers)
            {
                if (entry.Frequency == frequency)
                    return entry.CalmWindowMultiplier;
            }
            return 1f;
        }

        public float GetDisruptionRateMultiplier(DisruptionFrequency frequency)
        {
            // Same scan as GetCalmWindowMultiplier, but it reads the rate column. An Off entry
            // yields 0 here, and a missing setting yields 1.
            foreach (var entry in FrequencyMultipliers)
            {
                if (entry.Frequency == frequency)
                    return entry.DisruptionRateMultiplier;
            }
            return 1f;
        }

        /// <summary>
        /// True when the disruption frequency setting turns disruptions off.
        /// </summary>
        public static bool IsDisruptionsOff(DisruptionFrequency frequency)
        {
            // Static and independent of the asset's table, so Off counts as off even if its table
            // entry was edited to non-zero multipliers.
            return frequency == DisruptionFrequency.Off;
        }

        /// <summary>Integrated-hazard parameters for a MINOR incident type; empty (zero-hazard)
        /// for all other types.</summary>
        public MinorHazardParams GetMinorHazard(RandomIncidentTypes type)
        {
            switch (type)
            {
                case RandomIncidentTypes.LateArrivals:
                    return LateArrivalsHazard;
                case RandomIncidentTypes.TrainBreakdown:
                    return TrainBreakdownHazard;
                default:
                    // The zero-filled default has BaseHazard 0, so for these types the hazard
                    // stays at zero in the returned value.
                    return default;
            }
        }

        public DifficultyPacing GetPacingPreset(int difficultyIndex)
        {
            // Out-of-range indices, including negatives, fall back to index 1, or to index 0 in a
            // one-entry array. An empty PacingPresets array makes the index 0 access throw
            // IndexOutOfRangeException.
            if (difficultyIndex >= 0 && difficultyIndex < PacingPresets.Length)
                return PacingPresets[difficultyIndex];
            // Default to Normal
            return PacingPresets.Length > 1 ? PacingPresets[1] : PacingPresets[0];
        }

        /// <summary>
        /// Returns the calm-window multiplier, not the disruption-rate one. Worked: Relentless
        /// gives 0.3 and Off gives 0.
        /// </summary>
        public float GetFrequencyScale(DisruptionFrequency frequency)
        {
            return GetCalmWindowMultiplier(frequency);
        }
    }
}
