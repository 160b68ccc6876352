/*
 * Defines the base of achievement stats. The non-generic GameStat gives callers an Id, an
 * identifier and a scoring model, plus abstract complete, reset, load and threshold operations.
 * GameStat<T> holds current, default, min and max values and implements those operations. Every
 * change goes through StoreStat, which writes the local copy, then the Steam copy, then asks the
 * Steam controller to store user stats. Subclasses supply only the four storage hooks, the
 * increment and the threshold check.
 */
using Extensions;
using Game.Context;
using Game.Level;
using UnityEngine;
using static Game.Achievements.AchievementController;

namespace Game.Achievements {

    public abstract class GameStat {
        public readonly string Id;

        public StatIdentifier StatIdentifier;
        public readonly ScoringModel RelatedScoringModel;

        public abstract void CompleteStat();

        public abstract void ResetStat();

        public abstract void LoadStat();

        public abstract bool PassedCompletionValue(System.IComparable achievementCompletionValue);

        public GameStat(string id, StatIdentifier statIdentifier, ScoringModel relatedScoringModel) {
            Id = id;
            StatIdentifier = statIdentifier;
            RelatedScoringModel = relatedScoringModel;
        }
    }

    public abstract class GameStat<
    // Must be IStatValue because otherwise the comparison to be used in the implementing classes couldn't be found
    T> : GameStat where T : IStatValue {
        public T CurrentValue;
        public T DefaultValue;
        public T MinValue;
        public T MaxValue;

        public GameStat(string id, StatIdentifier statIdentifier, T defaultValue, T minValue, T maxValue, ScoringModel relatedScoringModel) : base(id, statIdentifier, relatedScoringModel) {
            CurrentValue = defaultValue;
            DefaultValue = defaultValue;
            MinValue = minValue;
            MaxValue = maxValue;
        }
        protected abstract T GetStoredValue();

        protected abstract void StoreValue(T value);

        protected abstract T GetExternallyStoredValue();
        
        protected abstract void StoreValueExternally(T value);

        protected abstract void IncreaseValueOfStat(T increment);
        
        public void UpdateStat(T newValue) {
            // The update is dropped once the stat sits at MaxValue or when newValue is below
            // CurrentValue, so stats only rise. For example, with current 5 and max 10, a new
            // value of 3 is ignored and 12 is stored as 10.
            if (CurrentValue.CompareTo(MaxValue) == 0 || newValue.CompareTo(CurrentValue) < 0) {
                return;
            }

            CurrentValue = newValue.CompareTo(MaxValue) < 0 ? newValue : MaxValue;
            StoreStat(CurrentValue);
        }

        // Ignores MaxValue, the increase might add up to more than the MaxValue
        public void IncreaseStat(T increment) {
            if (CurrentValue.CompareTo(MaxValue) == 0) {
                return;
            }
            IncreaseValueOfStat(increment);
            CurrentValue = CurrentValue.CompareTo(MaxValue) > 0 ? MaxValue : CurrentValue;      // Restrict CurrentValue to MaxValue
            StoreStat(CurrentValue);
        }

        protected void StoreStat(T newValue) {
            StoreValue(newValue);
            // The local write comes first and sits outside the try, so a Steam failure is only
            // logged and the local value is kept. A failing local write throws before Steam is
            // touched.
            try {
                StoreValueExternally(newValue);
            } catch (System.Exception e) {
                Debug.LogWarning("Exception when storing external state: " + e.Message);
                Debug.LogException(e);
            }

            // The Steam controller is asked to store user stats only while the Steam client is
            // valid.
            if (Steamworks.SteamClient.IsValid) {
                Ctx.Deps.SteamController.StoreUserStats();
            }
        }

        public override void CompleteStat() {
            if (CurrentValue.CompareTo(MaxValue) == 0) {
                return;
            }
            CurrentValue = MaxValue;
            StoreStat(CurrentValue);
        }

        public override void ResetStat() {
            CurrentValue = DefaultValue;
            StoreStat(CurrentValue);
        }

        /*
         * Should be called on initialization only, as its result depends on the state of a stat, which is only initially live from the gamestate
         */
        public override void LoadStat() {
            T steamValue = GetExternallyStoredValue();
            T storedValue = GetStoredValue();

            // Keeps the larger of the Steam and local values and writes it back to both, so
            // progress recorded in either place is not lost. For example, Steam 7 and local 4 load
            // as 7.
            CurrentValue = steamValue.CompareTo(storedValue) > 0 ? steamValue : storedValue;
            StoreStat(CurrentValue);
        }
    }
}
