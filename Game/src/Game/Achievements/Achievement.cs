/*
 * Achievement types hold a string id, a game-side identifier and an optional linked stat, and
 * mirror an unlocked flag between the locally saved player settings and Steam. Load reads the
 * saved flag and, when the Steam client is valid, creates the Steam achievement handle and
 * reconciles the two sides so that an achievement unlocked on either side ends up unlocked on
 * both. Unlock sets and saves the flag and triggers Steam only if Load already created a handle,
 * so Load must run first for Steam to be told.
 */
using System;
using Game;
using Steamworks;
using Steamworks.Data;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game.Achievements
{
    public class ManualAchievement : Achievement
    {
        public ManualAchievement(string id, AchievementController.AchievementIdentifier identifier)
            : base(id, identifier, AchievementController.StatIdentifier.None)
        {
        }
    }

    public class FloatAchievement : Achievement<float>
    {
        public FloatAchievement(string id, AchievementController.AchievementIdentifier identifier, float completionValue,
            AchievementController.StatIdentifier linkedStatId) : base(id, identifier, completionValue, linkedStatId)
        {
        }

        /// <summary>
        /// A missing linked stat is only logged and does not stop loading, so the achievement still
        /// gets its saved state.
        /// </summary>
        public override void Load()
        {
            if (LinkedStat == AchievementController.StatIdentifier.None)
            {
                Debug.LogError("Float Achievement " + Id + " does not have a linked stat");
            }
            base.Load();
        }
    }

    public class IntAchievement : Achievement<int>
    {
        public IntAchievement(string id, AchievementController.AchievementIdentifier identifier, int completionValue,
            AchievementController.StatIdentifier linkedStatId) : base(id, identifier, completionValue, linkedStatId)
        {
        }

        /// <summary>
        /// As with the float variant, a missing linked stat is logged but loading continues.
        /// </summary>
        public override void Load()
        {
            if (LinkedStat == AchievementController.StatIdentifier.None)
            {
                Debug.LogError("Int Achievement " + Id + " does not have a linked stat");
            }

            base.Load();
        }
    }

    public class Achievement<T> : Achievement
        where T : IComparable
    {
        /// <summary>
        /// The threshold value for this achievement; the IComparable constraint lets it be compared
        /// against a stat value of the same type.
        /// </summary>
        public readonly T CompletionValue;

        public Achievement(string id, AchievementController.AchievementIdentifier identifier, T completionValue,
            AchievementController.StatIdentifier linkedStatId = AchievementController.StatIdentifier.None) : base(id,
            identifier, linkedStatId)
        {
            CompletionValue = completionValue;
        }
    }

    public abstract class Achievement
    {
        public readonly string Id;
        public readonly AchievementController.AchievementIdentifier Identifier;
        public string Title;
        public string Description;
        public bool Unlocked;
        public readonly AchievementController.StatIdentifier LinkedStat;

        /// <summary>
        /// Stays null until Load runs with a valid Steam client, and Unlock skips Steam while it is
        /// null.
        /// </summary>
        public Steamworks.Data.Achievement? SteamAchievement;

        public Achievement(string id, AchievementController.AchievementIdentifier identifier,
            AchievementController.StatIdentifier linkedStatId = AchievementController.StatIdentifier.None)
        {
            Id = id;
            Identifier = identifier;
            LinkedStat = linkedStatId;
        }

        public virtual void Load()
        {
            Unlocked = PlayerSettings.GetAchievementState(Id);
            if (Steamworks.SteamClient.IsValid)
            {
                SteamAchievement = new Steamworks.Data.Achievement(Id);
                // Nothing happens when the Steam handle has no name or already agrees with the
                // saved flag.
                if (SteamAchievement.HasValue && SteamAchievement.Value.Name != null &&
                    SteamAchievement.Value.State != Unlocked)
                {
                    // Saved as unlocked but locked on Steam: Steam is triggered and the stats are
                    // stored so the unlock is sent.
                    if (Unlocked)
                    {
                        SteamAchievement.Value.Trigger(); 
                        Context.Ctx.Deps.SteamController.StoreUserStats();
                    }
                    else
                    {
                        // Unlocked on Steam but not saved locally: Unlock sets and saves the local
                        // flag, then triggers Steam again.
                        Unlock();
                    }
                }
            }
        }

        public void Unlock()
        {
            // Repeated calls return here, so settings are saved and Steam is triggered at most
            // once for each unlock.
            if (Unlocked)
            {
                return;
            }

            Unlocked = true;
            PlayerSettings.SetAchievementState(Id, Unlocked);
            if (Steamworks.SteamClient.IsValid)
            {
                if (SteamAchievement.HasValue && !string.IsNullOrEmpty(SteamAchievement.Value.Name))
                {
                    SteamAchievement.Value.Trigger();
                    Context.Ctx.Deps.SteamController.StoreUserStats();
                }
            }

        }
    }
}
