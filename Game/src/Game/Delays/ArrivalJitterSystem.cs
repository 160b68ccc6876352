/*
 * Rolls a per-train arrival offset, returning zero when the balance profile or train is missing,
 * the train is a prototype or not a border train, or the level's setting maps to no scale.
 * Otherwise the scale and a seeded generator go to the balance profile, which does the actual
 * sampling.
 */
using System;
using Game.Configuration;
using Game.Context;
using Game.Level;
using Game.Train;
using UnityEngine;

namespace Game.Delays
{
    /// <summary>
    /// Bounded small arrival jitter. Applied only to regular Border arrivals with non-zero amount.
    /// </summary>
    public static class ArrivalJitterSystem
    {
        private const int JitterSeedSalt = 77690853;

        public static TimeSpan RollJitter(
            Train.Train train,
            DelaysBalanceProfile balance)
        {
            if (balance == null)
            {
                return TimeSpan.Zero;
            }

            if (train == null || train.IsPrototype)
            {
                return TimeSpan.Zero;
            }

            if (!LateBorderArrivalSystem.IsBorderTrain(train))
            {
                return TimeSpan.Zero;
            }

            var scale = ScaleFor(GetArrivalJitterAmount());

            if (scale <= 0f)
            {
                return TimeSpan.Zero;
            }

            // Seeding from a stable hash of the UUID, XORed with the salt, makes the same train
            // draw the same jitter on every call.
            var seed = Utils.RandomUtils.StableHash(train.Uuid) ^ JitterSeedSalt;
            var rng = new System.Random(seed);
            var seconds = balance.SampleArrivalJitterSeconds(rng, scale);

            return TimeSpan.FromSeconds(seconds);
        }

        private static ArrivalJitterAmount GetArrivalJitterAmount()
        {
            // With no level controller, no start settings, or expected delays switched off, jitter
            // counts as Off whatever amount is stored.
            var startSettings = Ctx.Deps.LevelController?.StartSettings;

            if (startSettings == null || !startSettings.ExpectDelaysEnabled)
            {
                return ArrivalJitterAmount.Off;
            }

            return startSettings.ArrivalJitterAmount;
        }

        private static float ScaleFor(ArrivalJitterAmount amount)
        {
            // Off and any unlisted amount give 0, which RollJitter treats as no jitter; High is
            // 2.4 times Normal.
            return amount switch
            {
                ArrivalJitterAmount.Subtle => 0.5f,
                ArrivalJitterAmount.Normal => 1.0f,
                ArrivalJitterAmount.High => 2.4f,
                _ => 0f
            };
        }
    }
}
