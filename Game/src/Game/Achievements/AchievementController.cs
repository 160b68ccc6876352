/*
 * Keeps a registry of game stats and achievements, keyed by enum, and unlocks an achievement once
 * the stat linked to it passes that achievement's completion value. Awake fills both dictionaries,
 * Start loads their stored state and unlocks whatever the loaded values already pass, and each
 * stat method changes one stat and then rechecks only the achievements linked to it. Every unlock
 * goes through UnlockAchievement, which skips achievements already unlocked, so the popup shows
 * once per achievement.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Level;
using UnityEngine;

namespace Game.Achievements
{
    /// <summary>
    /// Holds every achievement and stat by identifier. Stats are kept locally (PlayerSettings) and
    /// on Steam; an achievement linked to a stat unlocks once the stat passes its completion value.
    /// </summary>
    public class AchievementController : MonoBehaviour, IAchievementController
    {
        /// <summary>
        /// Each member becomes a ManualAchievement whose Id is the member's name, so adding a
        /// member registers a new achievement and renaming one changes its Id.
        /// </summary>
        public enum AchievementIdentifier
        {
            StoryStarted,
            StoryTrackBuilder,
            StoryPlatformSignaller,
            StoryGoldDigger,
            StoryLoyal,
            StoryManOfHonor,
            StoryBetrayer,
            StoryBoringPerson,
            StorySinger,
            StoryRiddlesSolver,
            StoryRustyPlayer,
            StoryReplacement,
            StoryPocketWatch,
            TrainCrash,
            CollectEndless10MCash,
            CollectEndless100MCash,
            EndlessOperationalTurnover100K,
            Dispatch100TrainsOnTimePerCycle,
            Dispatch200TrainsOnTimePerCycle,
            EarnEndlessGreenTrafficStar,
            EarnEndlessRedTrafficStar,
            EarnEndlessTotalScoreStar,
        }

        /// <summary>
        /// None is never added to Stats, so the public stat methods ignore it; it must not reach
        /// CheckLinkedAchievements, which indexes Stats directly.
        /// </summary>
        public enum StatIdentifier
        {
            None,
            StatDispatchTrainsOnTime,
            StatDispatchOneOffTrains,
            StatDispatchUrbanTrains,
            StatDispatchIntercityTrains,
            StatDispatchCommuterTrains,
            StatDispatchRegionalTrains,
            StatDispatchFreightTrains,
            StatDispatchTrainsFromCoachyard,
            StatContractsOngoing,
            StatEarnTimetableStars,
            StatEarnRushHourStars,
            StatReachEndlessScoreNew,
            StatFinishEndlessCycles,
        }

        public Dictionary<AchievementIdentifier, Achievement> Achievements { get; } = new Dictionary<AchievementIdentifier, Achievement>();

        public Dictionary<StatIdentifier, GameStat> Stats { get; } = new Dictionary<StatIdentifier, GameStat>();

        /// <summary>
        /// The dictionaries are filled here and loaded only in Start, so every entry exists before
        /// any Start in the scene runs even though its stored value has not been read yet.
        /// </summary>
        private void Awake()
        {
            // Each stat's name string equals its enum member's name; the two star stats use 3
            // where the others use int.MaxValue.
            AddStat(new IntStat("StatDispatchTrainsOnTime", StatIdentifier.StatDispatchTrainsOnTime, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchOneOffTrains", StatIdentifier.StatDispatchOneOffTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchUrbanTrains", StatIdentifier.StatDispatchUrbanTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchIntercityTrains", StatIdentifier.StatDispatchIntercityTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchCommuterTrains", StatIdentifier.StatDispatchCommuterTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchRegionalTrains", StatIdentifier.StatDispatchRegionalTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchFreightTrains", StatIdentifier.StatDispatchFreightTrains, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatDispatchTrainsFromCoachyard", StatIdentifier.StatDispatchTrainsFromCoachyard, 0, 0, int.MaxValue, ScoringModel.None));
            AddStat(new IntStat("StatContractsOngoing", StatIdentifier.StatContractsOngoing, 0, 0, int.MaxValue, ScoringModel.Economy));
            AddStat(new IntStat("StatEarnTimetableStars", StatIdentifier.StatEarnTimetableStars, 0, 0, 3, ScoringModel.Score));
            AddStat(new IntStat("StatEarnRushHourStars", StatIdentifier.StatEarnRushHourStars, 0, 0, 3, ScoringModel.RushHour));
            AddStat(new IntStat("StatReachEndlessScoreNew", StatIdentifier.StatReachEndlessScoreNew, 0, 0, int.MaxValue, ScoringModel.Economy));
            AddStat(new IntStat("StatFinishEndlessCycles", StatIdentifier.StatFinishEndlessCycles, 0, 0, int.MaxValue, ScoringModel.Economy));

            foreach (AchievementIdentifier identifier in System.Enum.GetValues(typeof(AchievementIdentifier)))
            {
                AddAchievement(new ManualAchievement(identifier.ToString(), identifier));
            }
        }

        private void Start()
        {
            Initialize();
        }

        private void AddStat(GameStat stat)
        {
            // Indexer assignment replaces an earlier entry with the same identifier instead of
            // throwing as Add would; AddAchievement does the same.
            Stats[stat.StatIdentifier] = stat;
        }

        private void AddAchievement(Achievement achievement)
        {
            Achievements[achievement.Identifier] = achievement;
        }

        /// <summary>
        /// Reconciles every stat and achievement with the local and external stores, then unlocks
        /// what the loaded stats already pass.
        /// </summary>
        private void Initialize()
        {
            // Stats and achievements are both loaded before any check, because the check compares
            // loaded stat values against achievements that must already know whether they are
            // unlocked.
            foreach (var stat in Stats.Values)
            {
                stat.LoadStat();
            }
            foreach (var achievement in Achievements.Values)
            {
                achievement.Load();
            }
            // Every stat is checked, so progress that was stored earlier and already passes a
            // completion value unlocks its achievement at start-up.
            foreach (var identifier in Stats.Keys.ToList())
            {
                CheckLinkedAchievements(identifier);
            }
        }

        /// <summary>
        /// GOG signs in after start-up, so the stores are read again once it has.
        /// </summary>
        public void InitializeLateForGoG()
        {
            // On this second run, achievements unlocked the first time are filtered out in
            // CheckLinkedAchievements, so no popup repeats.
            Initialize();
        }

        public void UnlockAchievement(AchievementIdentifier achievement)
        {
            // Returning here for an unlocked achievement keeps Unlock from being called a second
            // time.
            if (!Achievements.TryGetValue(achievement, out var item) || item.Unlocked)
            {
                return;
            }
            item.Unlock();
            ShowAchievementUnlockedPopup(item);
        }

        public void ShowAchievementUnlockedPopup(Achievement achievement)
        {
            // Title falls back to Id only when it is null.
            Debug.Log("Achievement unlocked: " + (achievement.Title ?? achievement.Id));
        }

        public bool IsAchievementUnlocked(AchievementIdentifier achievement)
        {
            return Achievements.TryGetValue(achievement, out var item) && item.Unlocked;
        }

        /// <summary>
        /// A known stat is completed and its linked achievements are rechecked at once.
        /// </summary>
        public void CompleteStat(StatIdentifier statIdentifier)
        {
            if (Stats.TryGetValue(statIdentifier, out var stat))
            {
                stat.CompleteStat();
                CheckLinkedAchievements(statIdentifier);
            }
        }

        /// <summary>
        /// Unlike the other stat methods, this one does not recheck linked achievements, and
        /// nothing here locks an achievement again, so unlocked achievements stay unlocked after a
        /// reset.
        /// </summary>
        public void ResetStat(StatIdentifier statIdentifier)
        {
            if (Stats.TryGetValue(statIdentifier, out var stat))
            {
                stat.ResetStat();
            }
        }

        public void IncreaseStat<T>(StatIdentifier statIdentifier, T amount) where T : IStatValue
        {
            if (!Stats.TryGetValue(statIdentifier, out var stat))
            {
                return;
            }
            // The amount's value type must match the stat's. An IStatValue<float> amount given to
            // an int stat matches neither case, so the error is logged and the method returns
            // before the achievement check, leaving the stat unchanged.
            switch (stat)
            {
                case GameStat<IStatValue<int>> intStat when amount is IStatValue<int> intAmount:
                    intStat.IncreaseStat(intAmount);
                    break;
                case GameStat<IStatValue<float>> floatStat when amount is IStatValue<float> floatAmount:
                    floatStat.IncreaseStat(floatAmount);
                    break;
                default:
                    Debug.LogError("Stat " + stat.Id + " does not take a value of type " + typeof(T).Name);
                    return;
            }
            CheckLinkedAchievements(statIdentifier);
        }

        /// <summary>
        /// The dispatch is the same as in IncreaseStat, except that the value goes to UpdateStat; a
        /// mismatched type is logged and ignored in the same way.
        /// </summary>
        public void UpdateStat<T>(StatIdentifier statIdentifier, T value) where T : IStatValue
        {
            if (!Stats.TryGetValue(statIdentifier, out var stat))
            {
                return;
            }
            switch (stat)
            {
                case GameStat<IStatValue<int>> intStat when value is IStatValue<int> intValue:
                    intStat.UpdateStat(intValue);
                    break;
                case GameStat<IStatValue<float>> floatStat when value is IStatValue<float> floatValue:
                    floatStat.UpdateStat(floatValue);
                    break;
                default:
                    Debug.LogError("Stat " + stat.Id + " does not take a value of type " + typeof(T).Name);
                    return;
            }
            CheckLinkedAchievements(statIdentifier);
        }

        /// <summary>
        /// Unlocks every achievement linked to the stat whose completion value the stat has reached.
        /// </summary>
        private void CheckLinkedAchievements(StatIdentifier statIdentifier)
        {
            // Indexing throws for an identifier that is not in Stats; every caller in this class
            // passes a key it knows is there.
            var stat = Stats[statIdentifier];
            // The list of locked, linked achievements is taken before any of them is unlocked
            // inside the loop.
            foreach (var achievement in Achievements.Values.Where(a => a.LinkedStat == statIdentifier && !a.Unlocked).ToList())
            {
                // The completion value is boxed as IComparable, so int and float achievements
                // share one PassedCompletionValue call; an achievement of any other kind gives
                // null, is skipped here, and can only be unlocked through UnlockAchievement.
                System.IComparable completionValue = achievement switch
                {
                    Achievement<int> intAchievement => intAchievement.CompletionValue,
                    Achievement<float> floatAchievement => floatAchievement.CompletionValue,
                    _ => null
                };
                if (completionValue != null && stat.PassedCompletionValue(completionValue))
                {
                    UnlockAchievement(achievement.Identifier);
                }
            }
        }
    }
}
