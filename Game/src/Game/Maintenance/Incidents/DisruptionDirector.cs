using System;
using System.Collections.Generic;

namespace Game.Maintenance.Incidents
{
    /// <summary>
    /// Random-disruption director. Each frame, every enabled minor module accumulates its
    /// exposure-weighted hazard H and fires once H reaches an Exp(1) target (= -ln(U)) or its hard
    /// ceiling passes. Major headlines are driven by a season machine: a Calm window ends with a
    /// telegraphed PreStorm, whose end fires the chosen headline and opens a Storm.
    /// Tick/delta driven (never wall-clock). Not thread-safe.
    /// </summary>
    public class DisruptionDirector
    {
        /// <summary>One impactful gameplay hazard's exposure clock (minor modules only).</summary>
        public class HazardClock
        {
            /// <summary>Which module this clock drives.</summary>
            public RandomIncidentTypes Type;

            /// <summary>Accumulated exposure-weighted hazard since the last fire.</summary>
            public double H;

            /// <summary>Target hazard for the next fire; Exp(1) (= -ln(U)) drawn on (re)arm.</summary>
            public double Target;

            /// <summary>Elapsed seconds since the last fire of this module.</summary>
            public double SecondsSinceLast;
        }

        /// <summary>
        /// Persisted form of one <see cref="HazardClock"/>. Kept as a separate plain class (rather
        /// than serializing the clock objects directly) so the save format stays a stable, explicit
        /// contract decoupled from the runtime type.
        /// </summary>
        [Serializable]
        public class SavedHazardClock
        {
            public RandomIncidentTypes Type;
            public double H;
            public double Target;
            public double SecondsSinceLast;
        }

        /// <summary>
        /// The director's complete persisted snapshot.
        /// </summary>
        [Serializable]
        public class DirectorState
        {
            public int DifficultyIndex;
            public DisruptionFrequency Frequency;
            public List<SavedHazardClock> Clocks;
            public SeasonPhase Phase;
            public double SecondsInPhase;
            public double PhaseDurationSeconds;
            public double NextCalmDurationSeconds;
            public double StormMult;

            /// <summary>
            /// Identifies which major module a pending (telegraphed but unfired) headline will fire
            /// as. None when there isn't one. Rehydrated via the module resolver, not serialized as
            /// a divergent enum copy.
            /// </summary>
            public RandomIncidentTypes ChosenMajorType;
        }

        /// <summary>Season phase machine: Calm → PreStorm (telegraph) → Storm → back to Calm.</summary>
        public enum SeasonPhase
        {
            Calm,
            PreStorm,
            Storm
        }

        /// <summary>
        /// The impactful hazards this director rolls, one clock each.
        /// </summary>
        private static readonly RandomIncidentTypes[] minorTypes =
        {
            RandomIncidentTypes.LateArrivals,
            RandomIncidentTypes.TrainBreakdown
        };

        /// <summary>
        /// The major Storm headlines; at most one is "chosen" per storm window and fires at the
        /// PreStorm→Storm boundary.
        /// </summary>
        private static readonly RandomIncidentTypes[] majorTypes =
        {
            RandomIncidentTypes.Weather,
            RandomIncidentTypes.Electrical
        };

        /// <summary>
        /// Re-checks whether any enabled major can actually FIRE at most this often; <c>CanFire()</c>
        /// builds an area selection and is too heavy to run every sim tick. While nothing can fire,
        /// the season is held in Calm.
        /// </summary>
        private const double StormCapableRecheckSeconds = 5.0;

        private readonly MaintenanceBalanceProfile balanceProfile;
        private readonly DisruptionsController controller;
        private readonly Func<double> rollUnit01;
        private readonly Random rng;
        private readonly Func<RandomIncidentTypes, IIncidentModule> moduleResolver;
        private readonly Func<RandomIncidentTypes> enabledIncidentsProvider;
        private readonly Func<DisruptionFrequency> frequencyProvider;
        private readonly HazardClock[] clocks;

        private int difficultyIndex;
        private DisruptionFrequency frequency = DisruptionFrequency.Normal;

        private SeasonPhase phase = SeasonPhase.Calm;
        private double secondsInPhase;
        private double phaseDurationSeconds;
        private double nextCalmDurationSeconds = -1;
        private double stormMult = 1.0;
        private IIncidentModule chosenMajor;

        // Calm-window capability cache (see Tick):
        private bool stormCapableCached;
        private double stormCapableRecheckIn;

        // Enabled set the cache was last probed against (invalidate on a host EnabledIncidents change).
        private RandomIncidentTypes stormCapableProbedWith;

        /// <summary>Current season phase (test/diagnostic observability).</summary>
        public SeasonPhase Phase => phase;

        /// <summary>Seconds spent in the current phase (test/diagnostic observability).</summary>
        public double SecondsInPhase => secondsInPhase;

        /// <summary>Current storm-only effective-rate multiplier (test/diagnostic observability).</summary>
        public double StormMult => stormMult;

        /// <summary>
        /// Per-module hazard clocks. Exposed read-only for persistence and tests.
        /// </summary>
        public HazardClock[] Clocks => clocks;

        /// <summary>
        /// Current difficulty rung index, used as the pacing preset key.
        /// </summary>
        public int DifficultyIndex => difficultyIndex;

        /// <summary>Disruption frequency set at initialization or restore.</summary>
        public DisruptionFrequency Frequency => frequency;

        /// <summary>
        /// Snapshots the director's complete persisted state. Pure read — doesn't touch the runtime
        /// state.
        /// </summary>
        public DirectorState GetState()
        {
            List<SavedHazardClock> clocksState = new List<SavedHazardClock>(clocks.Length);
            // Each clock is copied into a new object, so a later Tick does not change a returned
            // snapshot.
            for (int i = 0; i < clocks.Length; i++)
            {
                HazardClock clock = clocks[i];
                clocksState.Add(new SavedHazardClock
                {
                    Type = clock.Type,
                    H = clock.H,
                    Target = clock.Target,
                    SecondsSinceLast = clock.SecondsSinceLast
                });
            }

            return new DirectorState
            {
                DifficultyIndex = difficultyIndex,
                Frequency = frequency,
                Clocks = clocksState,
                Phase = phase,
                SecondsInPhase = secondsInPhase,
                PhaseDurationSeconds = phaseDurationSeconds,
                NextCalmDurationSeconds = nextCalmDurationSeconds,
                StormMult = stormMult,
                ChosenMajorType = ChosenMajorTypeOf(chosenMajor)
            };
        }

        /// <summary>
        /// Restores a snapshot. Clocks are matched by module type (a snapshot from a build where the
        /// module list changed still restores what matches). <see cref="SeasonPhase.Storm"/> restores
        /// straight into the persisted remaining duration, not a fresh telegraph.
        /// </summary>
        public void RestoreState(DirectorState state)
        {
            if (state == null)
            {
                return;
            }

            difficultyIndex = state.DifficultyIndex;
            frequency = state.Frequency;

            if (state.Clocks != null)
            {
                for (int i = 0; i < state.Clocks.Count; i++)
                {
                    SavedHazardClock saved = state.Clocks[i];
                    if (saved == null)
                    {
                        continue;
                    }

                    HazardClock clock = FindClock(saved.Type);
                    if (clock == null)
                    {
                        continue;
                    }

                    clock.H = saved.H;
                    clock.Target = saved.Target;
                    clock.SecondsSinceLast = saved.SecondsSinceLast;
                }
            }

            phase = state.Phase;
            secondsInPhase = state.SecondsInPhase;
            phaseDurationSeconds = state.PhaseDurationSeconds;
            nextCalmDurationSeconds = state.NextCalmDurationSeconds;
            // The capability cache is not restored. The first Tick after a restore re-probes only
            // if the countdown has expired or the enabled set differs.
            stormMult = state.StormMult;
            // Clocks whose type is absent from the snapshot keep their current values, and saved
            // clocks for unknown types are dropped. Restore does not re-arm or zero anything.
            chosenMajor = null;
            if (state.ChosenMajorType != RandomIncidentTypes.None)
            {
                chosenMajor = moduleResolver(state.ChosenMajorType);
            }

            // If the persisted chosen major can't be rehydrated, a Storm/PreStorm window has to
            // resolve somehow — falling back to an immediate fresh Calm rather than crashing or
            // pinning a storm forever.
            if (chosenMajor == null && (phase == SeasonPhase.PreStorm || phase == SeasonPhase.Storm))
            {
                phase = SeasonPhase.Calm;
                secondsInPhase = 0;
                phaseDurationSeconds = RollCalm();
                // Fallback Calm starts counting from zero. nextCalmDurationSeconds keeps the saved
                // value.
                stormMult = balanceProfile.Season.CalmStormMult;
            }
        }

        private HazardClock FindClock(RandomIncidentTypes type)
        {
            for (int i = 0; i < clocks.Length; i++)
            {
                if (clocks[i].Type == type)
                {
                    return clocks[i];
                }
            }

            return null;
        }

        private static RandomIncidentTypes ChosenMajorTypeOf(IIncidentModule module)
        {
            if (module == null)
            {
                return RandomIncidentTypes.None;
            }

            // A single type bit per major lets a saved value round-trip through moduleResolver.
            return module.Type; // Electrical/Weather are each a single concrete bit
        }

        /// <summary>
        /// <paramref name="balanceProfile"/> is the caller's resolved profile.
        /// <paramref name="rollUnit01"/> defaults to the director's own Random, which is seeded with
        /// <paramref name="seed"/> or, when none is given, with <c>Environment.TickCount</c>.
        /// Callers control reproducibility by passing an explicit seed or a custom rollUnit01.
        /// </summary>
        public DisruptionDirector(
            DisruptionsController controller,
            MaintenanceBalanceProfile balanceProfile,
            Func<double> rollUnit01 = null,
            int? seed = null,
            Func<RandomIncidentTypes, IIncidentModule> moduleResolver = null,
            Func<RandomIncidentTypes> enabledIncidentsProvider = null,
            Func<DisruptionFrequency> frequencyProvider = null)
        {
            this.controller = controller;
            this.balanceProfile = balanceProfile;
            // This Random also supplies the fire-context seeds and headline picks, even when a
            // custom rollUnit01 is injected. With a custom rollUnit01 and no seed, those picks
            // still vary from run to run.
            this.rng = new Random(seed ?? Environment.TickCount);
            this.rollUnit01 = rollUnit01 ?? (() => rng.NextDouble());
            this.moduleResolver = moduleResolver ?? DefaultResolveModule;
            this.enabledIncidentsProvider = enabledIncidentsProvider ?? DefaultEnabledIncidents;
            // The frequency is read live every tick from the controller. The stored frequency
            // field is only persisted and reported; Tick and RollCalm do not read it.
            this.frequencyProvider = frequencyProvider ?? (() => this.controller != null ? this.controller.CurrentFrequency : DisruptionFrequency.Normal);
            this.clocks = new HazardClock[minorTypes.Length];
            for (int i = 0; i < minorTypes.Length; i++)
            {
                this.clocks[i] = new HazardClock { Type = minorTypes[i] };
            }
        }

        /// <summary>
        /// (Re)arms every clock, zeroes its exposure, and applies the initial grace (a clock whose
        /// own grace is shorter than the initial grace starts at -(initialGrace − grace_m) so no minor
        /// lands before the initial grace has passed). Resets the season to a fresh <c>Calm</c>
        /// window (no inherited mid-storm/prestorm state from the previous run).
        /// </summary>
        public void Initialize(int difficultyIndex, DisruptionFrequency frequency)
        {
            this.difficultyIndex = difficultyIndex;
            this.frequency = frequency;

            for (int i = 0; i < clocks.Length; i++)
            {
                ResetClock(clocks[i]);
            }

            for (int i = 0; i < clocks.Length; i++)
            {
                MaintenanceBalanceProfile.MinorHazardParams hp = balanceProfile.GetMinorHazard(clocks[i].Type);
                // Example: an initial grace of 120 s and a module grace of 30 s start the clock at
                // -90 s, so its ramp begins only after 120 s of play. A longer module grace gets
                // no offset.
                double headStart = balanceProfile.MinorInitialGraceSeconds - hp.GraceSeconds;
                if (headStart > 0)
                {
                    clocks[i].SecondsSinceLast = -headStart;
                }
            }

            phase = SeasonPhase.Calm;
            secondsInPhase = 0;
            phaseDurationSeconds = RollCalm();
            nextCalmDurationSeconds = -1; // no inherited consecutive-storm duration at run start
            chosenMajor = null;
            stormMult = balanceProfile.Season.CalmStormMult; // "start in calm"
            // The next Tick probes at once because the countdown is already at or below zero.
            // stormCapableProbedWith is not reset, which only matters if the recheck timer has not
            // expired.
            stormCapableRecheckIn = 0; // force an immediate probe at the top of the first Calm window
        }

        /// <summary>
        /// One director frame. <paramref name="dtReal"/> is the delta the caller already computed —
        /// never a fresh engine read here. Nothing effectful while <paramref name="dtReal"/> &lt;= 0
        /// (paused).
        /// </summary>
        public void Tick(TimeSpan dtReal)
        {
            double dt = dtReal.TotalSeconds;
            // A zero or negative delta, as while paused, returns before any provider, resolver or
            // CanFire call.
            if (dt <= 0)
            {
                return;
            }

            RandomIncidentTypes enabled = enabledIncidentsProvider();
            float hazardRateMult = balanceProfile.GetDisruptionRateMultiplier(frequencyProvider());
            // A zero multiplier (for example an "off" frequency) freezes the season and every
            // clock; nothing accumulates.
            if (hazardRateMult <= 0f) // no new random rolls
            {
                return;
            }

            // The season advances before the clocks, so this frame's minors already use the
            // stormMult of any phase change made in this call.
            TickSeason(dt, enabled);

            for (int i = 0; i < clocks.Length; i++)
            {
                HazardClock clock = clocks[i];
                if ((enabled & clock.Type) == 0)
                {
                    continue; // disabled modules never accumulate or fire.
                }

                MaintenanceBalanceProfile.MinorHazardParams hp = balanceProfile.GetMinorHazard(clock.Type);
                clock.SecondsSinceLast += dt;
                // Ramp factor: 0 until the clock's grace has elapsed, then linear up to 1 over
                // RampSeconds. A negative SecondsSinceLast (the initial head start) keeps it at 0
                // for longer. RampSeconds of 0 divides by zero; the clamp holds for positive
                // infinity but not for NaN, which arises when the numerator is also 0.
                double grace = Clamp01((clock.SecondsSinceLast - hp.GraceSeconds) / hp.RampSeconds);
                // Effective hazard rate for this frame. Example: BaseHazard 0.001/s, half-way
                // through the ramp (grace 0.5), rate multiplier 2 and storm multiplier 1.5 give
                // 0.0015/s, so dt = 0.2 s adds 0.0003 to H.
                double hazard = hp.BaseHazard * grace * hazardRateMult * 1.0 * this.stormMult; // exposure-weighted, storm-gated
                clock.H += hazard * dt;

                IIncidentModule module = moduleResolver(clock.Type);
                if (module == null)
                {
                    // Hazard still accumulates, so a module that resolves later may fire on its
                    // very first resolved frame.
                    continue; // unresolved module: accumulate only (clean no-op)
                }

                // Either the Exp(1) target is reached or the hard ceiling forces a fire. Because
                // of the ceiling, an enabled, resolvable and firable module fires at the latest
                // HardCeilingSeconds after its last fire.
                if (clock.H >= clock.Target || clock.SecondsSinceLast >= hp.HardCeilingSeconds)
                {
                    if (module.CanFire())
                    {
                        module.Fire(new IncidentFireContext(rng.Next(), isDebug: false));
                        // A successful fire re-arms the clock with a fresh target and zero
                        // exposure. A failed CanFire leaves SecondsSinceLast running.
                        ResetClock(clock);
                    }
                    else
                    {
                        // H is capped at Target, so a blocked fire does not bank extra hazard. The
                        // condition stays true, so the fire is retried every frame until CanFire
                        // succeeds.
                        clock.H = Math.Min(clock.H, clock.Target); // re-try next frame
                    }
                }
            }
        }

        private void ResetClock(HazardClock clock)
        {
            clock.H = 0;
            clock.SecondsSinceLast = 0;
            // Drawing the target as -ln(U) with U in (0,1] gives an Exp(1) threshold. With H
            // accumulating at rate λ, the time to fire is exponential with mean 1/λ. Example: U =
            // 0.5 gives Target ≈ 0.693.
            clock.Target = -Math.Log(ClampUnitOpen(rollUnit01()));
        }

        private void TickSeason(double dt, RandomIncidentTypes enabled)
        {
            // Re-probe CanFire()-capability only every few seconds (it builds an area selection —
            // too heavy per sim tick), and hold the season in Calm while nothing is firable.
            stormCapableRecheckIn -= dt;
            // The probe is rerun when the timer runs out or the enabled set differs from the last
            // probe. Because the comparison uses the whole flag value, toggling any incident,
            // minor included, forces a re-probe.
            if (stormCapableRecheckIn <= 0 || enabled != stormCapableProbedWith) // a host EnabledIncidents change refreshes the cache before the next boundary
            {
                stormCapableCached = IsStormCapable(enabled);
                stormCapableProbedWith = enabled;
                stormCapableRecheckIn = StormCapableRecheckSeconds;
            }

            // With nothing firable, the season is pinned in Calm with a neutral multiplier of 1.0,
            // not CalmStormMult. phaseDurationSeconds is kept, and secondsInPhase restarts from
            // zero once capability returns.
            if (!stormCapableCached)
            {
                phase = SeasonPhase.Calm;
                secondsInPhase = 0;
                // Any telegraphed headline is abandoned silently; no telegraph survives a
                // capability loss.
                chosenMajor = null;
                stormMult = 1.0;
                return;
            }

            MaintenanceBalanceProfile.SeasonParams season = balanceProfile.Season;
            secondsInPhase += dt;

            switch (phase)
            {
                case SeasonPhase.Calm:
                    stormMult = season.CalmStormMult;
                    if (secondsInPhase >= phaseDurationSeconds)
                    {
                        // Selection re-runs CanFire on every enabled major. The cached capability
                        // can be up to StormCapableRecheckSeconds old, so a null result is still
                        // possible here.
                        chosenMajor = SelectMajorHeadline(enabled);
                        if (chosenMajor == null)
                        {
                            // No CanFire() right now (headlines can all go dark after the probe
                            // cache was filled): recycle the calm window without a telegraph.
                            secondsInPhase = 0;
                            phaseDurationSeconds = RollCalm();
                            break;
                        }

                        phase = SeasonPhase.PreStorm;
                        secondsInPhase = 0;
                        phaseDurationSeconds = season.TelegraphLeadSeconds;
                    }
                    break;

                case SeasonPhase.PreStorm:
                    stormMult = season.CalmStormMult;
                    if (secondsInPhase >= phaseDurationSeconds)
                    {
                        // The chosen headline is checked again at the boundary, because its area
                        // or sensor preconditions may have changed during the telegraph lead.
                        if (chosenMajor != null && chosenMajor.CanFire())
                        {
                            chosenMajor.Fire(new IncidentFireContext(rng.Next(), isDebug: false));
                            phase = SeasonPhase.Storm;
                            secondsInPhase = 0;
                            phaseDurationSeconds = RollStorm();
                            stormMult = season.StormMult;
                        }
                        else
                        {
                            // CanFire recheck at the boundary (the headline's preconditions may have
                            // been broken between selection and now): drop this storm entirely and
                            // start a fresh Calm window rather than firing a no-op.
                            chosenMajor = null;
                            phase = SeasonPhase.Calm;
                            secondsInPhase = 0;
                            phaseDurationSeconds = RollCalm();
                            stormMult = season.CalmStormMult;
                        }
                    }
                    break;

                case SeasonPhase.Storm:
                    stormMult = season.StormMult;
                    if (secondsInPhase >= phaseDurationSeconds)
                    {
                        // Per-rung chance to chain right back into another storm instead of the
                        // usual calm gap.
                        float chainChance = balanceProfile.GetPacingPreset(difficultyIndex).ConsecutiveBurstChance;
                        // A consecutive storm yields a zero-length Calm. The next Calm tick then
                        // goes straight to headline selection and a telegraph; the PreStorm
                        // telegraph is never skipped.
                        nextCalmDurationSeconds = rollUnit01() < chainChance ? 0 : RollCalm();

                        chosenMajor = null;
                        phase = SeasonPhase.Calm;
                        secondsInPhase = 0;
                        // The Calm length is stored in nextCalmDurationSeconds as well, so a save
                        // taken here keeps the chained or rolled value.
                        phaseDurationSeconds = nextCalmDurationSeconds;
                        stormMult = season.CalmStormMult;
                    }
                    break;
            }
        }

        private double RollCalm()
        {
            MaintenanceBalanceProfile.SeasonParams season = balanceProfile.Season;
            // An inverted min/max range collapses to the minimum instead of producing a negative
            // span.
            double span = Math.Max(0, season.CalmDurationMaxSeconds - season.CalmDurationMinSeconds);
            double rolled = season.CalmDurationMinSeconds + (rollUnit01() * span);
            float windowMult = balanceProfile.GetCalmWindowMultiplier(frequencyProvider());
            // The frequency setting stretches or shrinks calm gaps. Example: 300 s rolled with a
            // multiplier of 1.5 gives 450 s. A negative multiplier is floored at 0, which means an
            // immediate boundary.
            return Math.Max(0, rolled * windowMult); // pacing stretcher
        }

        private double RollStorm()
        {
            MaintenanceBalanceProfile.SeasonParams season = balanceProfile.Season;
            double span = Math.Max(0, season.StormDurationMaxSeconds - season.StormDurationMinSeconds);
            // Storm length is not scaled by frequency, unlike Calm.
            return season.StormDurationMinSeconds + (rollUnit01() * span);
        }

        private bool IsStormCapable(RandomIncidentTypes enabled)
        {
            for (int i = 0; i < majorTypes.Length; i++)
            {
                RandomIncidentTypes type = majorTypes[i];
                if ((enabled & type) == 0)
                {
                    continue;
                }

                IIncidentModule module = moduleResolver(type);
                if (module != null && module.CanFire())
                {
                    return true;
                }
            }

            return false;
        }

        private IIncidentModule SelectMajorHeadline(RandomIncidentTypes enabled)
        {
            IIncidentModule[] candidates = new IIncidentModule[majorTypes.Length];
            int count = 0;
            for (int i = 0; i < majorTypes.Length; i++)
            {
                RandomIncidentTypes type = majorTypes[i];
                if ((enabled & type) == 0)
                {
                    continue;
                }

                IIncidentModule module = moduleResolver(type);
                if (module != null && module.CanFire())
                {
                    candidates[count++] = module;
                }
            }

            if (count == 0)
            {
                return null;
            }

            // Each firable enabled major has the same chance, drawn from the director's own Random
            // rather than rollUnit01.
            return candidates[rng.Next(count)];
        }

        private IIncidentModule DefaultResolveModule(RandomIncidentTypes type)
        {
            if (controller == null)
            {
                return null;
            }

            switch (type)
            {
                case RandomIncidentTypes.LateArrivals:
                    return controller.GetIncidentModule<InNetworkDelayModule>();
                case RandomIncidentTypes.TrainBreakdown:
                    return controller.GetIncidentModule<CleanBreakdownModule>();
                case RandomIncidentTypes.Weather:
                    return controller.GetIncidentModule<WeatherIncidentModule>();
                case RandomIncidentTypes.Electrical:
                    return controller.GetIncidentModule<ElectricalIncidentModule>();
                default:
                    return null;
            }
        }

        private static RandomIncidentTypes DefaultEnabledIncidents()
        {
            // Returns None when no level or start settings exist, which disables every minor and
            // major.
            return Game.Context.Ctx.Deps.LevelController?.StartSettings?.EnabledIncidents ?? RandomIncidentTypes.None;
        }

        private static double ClampUnitOpen(double u)
        {
            // -ln(U) requires U ∈ (0, 1]; tiny floor (double.Epsilon) guards the U == 0 edge so
            // Target stays finite rather than +Infinity.
            if (u <= 0)
            {
                // Example: U = ε gives a Target of about 744.4, which is large but finite.
                return double.Epsilon;
            }

            if (u > 1)
            {
                // U above 1 would make the target negative and trigger an immediate fire; capping
                // it at 1 gives Target 0, which fires at the first positive hazard.
                return 1;
            }

            return u;
        }

        private static double Clamp01(double v)
        {
            if (v < 0)
            {
                return 0;
            }

            if (v > 1)
            {
                return 1;
            }

            return v;
        }
    }
}
