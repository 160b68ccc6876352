/*
 * Authored asset holding the tuning for late border arrivals, cosmetic arrival jitter and the
 * delay-recovery bonus, plus two samplers that turn those values into numbers. Callers pass their
 * own System.Random, so a seeded caller gets repeatable draws. The late-arrival sampler draws a
 * log-normal value around the median and retries a fixed number of times to land inside [Min,
 * Max]; if every try misses, it clamps the last draw. The jitter sampler scales its deviation and
 * its cap by the caller's scale.
 */
using Game.Maintenance;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

namespace Game.Configuration {
    /// <summary>
    /// Authored delay-pressure balance values for the late-arrival randomizer.
    /// </summary>
    [CreateAssetMenu(menuName = "Configuration/Delays Balance", fileName = "Delays Balance")]
    public class DelaysBalanceProfile : ScriptableObject {
        /// <summary>
        /// Number of log-normal draws tried before falling back to clamping, which bounds how many
        /// draws one call can take from the caller's generator.
        /// </summary>
        private const int LateArrivalDelaySampleAttempts = 5;

        [Header("Late Border Arrivals")]
        [Tooltip("Probability per border train per arrival of being delayed at Normal disruption frequency (0.04 = 4%). Scaled by the level's disruption frequency setting (Rare 0.5× … Relentless 2.0×, Off disables it).")]
        [Range(0f, 1f)] public float LateArrivalBaseProbPerTrain = 0.04f;

        [Tooltip("Median late-arrival delay in game-time seconds. The delay is drawn from a right-skewed log-normal distribution, so most delays land near (and below) this value while a few run much longer (240 = 4 min).")]
        public float LateArrivalDelayMedian = 240f;

        [Tooltip("Log-space spread of the late-arrival delay. Larger = more variety and a longer tail of big delays; smaller = delays cluster tightly around the median (0.55 → most delays land roughly in the 2–8 min band, with occasional ones up to the max).")]
        public float LateArrivalDelaySigma = 0.55f;

        [Tooltip("Hard floor for a late-arrival delay in game-time seconds. Samples below this are resampled, then clamped (60 = 1 min).")]
        public float LateArrivalDelayMin = 1f * 60f;

        [Tooltip("Hard ceiling (rare extreme) for a late-arrival delay in game-time seconds. Samples above this are resampled, then clamped (1200 = 20 min).")]
        public float LateArrivalDelayMax = 20f * 60f;

        [Header("Arrival Jitter")]
        [Tooltip("Standard deviation (game-time seconds) of the cosmetic arrival jitter at the Normal setting. Jitter is a small symmetric +/- offset applied to every border train's arrival so they don't all land exactly on the whole minute. It is purely cosmetic — never scored (25 → most arrivals within ~+/-30s).")]
        public float ArrivalJitterStdDevSeconds = 25f;

        [Tooltip("Hard cap (game-time seconds) on the magnitude of the cosmetic arrival jitter at the Normal setting. Samples beyond +/- this are clamped (50 = +/-50s).")]
        public float ArrivalJitterMaxSeconds = 50f;

        [Header("Delay Recovery")]
        [FormerlySerializedAs("DelayRecoveryBonusRatio")]
        [Tooltip("Recovery bonus per recovered minute, as a fraction of contract payment (0.15 = each recovered minute pays 15% of the contract payment). Recovering a 20-min delay therefore pays far more than recovering a 5-min one. Capped at the full entry delay.")]
        [Range(0f, 1f)] public float DelayRecoveryBonusRatioPerMinute = 0.15f;

        /// <summary>
        /// With the defaults, a draw of 1500 s is rejected because it is above 1200 and is drawn
        /// again. If all five draws fall outside [60, 1200], the fifth is clamped, so 1500 becomes
        /// 1200.
        /// </summary>
        public float SampleLateArrivalDelaySeconds(System.Random random) {
            // The attempt count is positive, so the first draw always overwrites this starting
            // value before it could reach the clamp.
            double delay = LateArrivalDelayMedian;
            for (int attempt = 0; attempt < LateArrivalDelaySampleAttempts; attempt++) {
                delay = RandomUtils.LogNormal(random, LateArrivalDelayMedian, LateArrivalDelaySigma);
                if (delay >= LateArrivalDelayMin && delay <= LateArrivalDelayMax) {
                    return (float) delay;
                }
            }
            // Pathological tail: clamp instead of rejecting forever (keeps it deterministic).
            return Mathf.Clamp((float) delay, LateArrivalDelayMin, LateArrivalDelayMax);
        }

        /// <summary>
        /// Cosmetic per-train arrival jitter in game-time seconds, drawn from a zero-mean
        /// Gaussian scaled by <paramref name="scale"/>, then hard-clamped. Always
        /// 0 when the scale is 0 or less.
        /// </summary>
        public float SampleArrivalJitterSeconds(System.Random random, float scale) {
            // A non-positive scale returns before touching the generator, so no random draw is
            // used.
            if (scale <= 0f) return 0f;
            double raw = RandomUtils.Gaussian(random, 0.0, (double)(ArrivalJitterStdDevSeconds * scale));
            // Deviation and cap scale together: at scale 2 with the defaults, the deviation is 50
            // s and the cap is ±100 s, so a raw draw of -130 becomes -100.
            float cap = ArrivalJitterMaxSeconds * scale;
            return Mathf.Clamp((float) raw, -cap, cap);
        }
    }
}
