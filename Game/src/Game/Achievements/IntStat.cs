/*
 * Supplies the integer variant of a game stat. It wraps raw ints with IntStatVal.Of and reads and
 * writes them under the stat's Id through PlayerSettings and Steam user stats. GameStat calls
 * these hooks when loading, storing or increasing the stat.
 */
using Extensions;

namespace Game.Achievements {
    public class IntStat : GameStat<IStatValue<int>> {

        /// <summary>
        /// Default, min and max are each wrapped separately before GameStat keeps them as its
        /// starting and limit values.
        /// </summary>
        public IntStat(string id, AchievementController.StatIdentifier statIdentifier, int defaultValue, int minValue, int maxValue, Level.ScoringModel relatedScoringModel) : base(id,
            statIdentifier, IntStatVal.Of(defaultValue), IntStatVal.Of(minValue), IntStatVal.Of(maxValue), relatedScoringModel) {
        }

        protected override IStatValue<int> GetStoredValue() {
            return IntStatVal.Of(PlayerSettings.GetStatInt(Id));
        }

        protected override IStatValue<int> GetExternallyStoredValue() {
            return IntStatVal.Of(Steamworks.SteamUserStats.GetStatInt(Id));
        }

        protected override void StoreValue(IStatValue<int> value) {
            PlayerSettings.SetStatInt(Id, value.Value);
        }

        protected override void StoreValueExternally(IStatValue<int> value) {
            Steamworks.SteamUserStats.SetStat(Id, value.Value);
        }

        /// <summary>
        /// Replaces CurrentValue with a new value holding the sum. IncreaseStat clamps the sum to MaxValue afterwards.
        /// </summary>
        protected override void IncreaseValueOfStat(IStatValue<int> increment) {
            CurrentValue = IntStatVal.Of(CurrentValue.Value + increment.Value);
        }

        /// <summary>
        /// The threshold goes to CurrentValue's own CompareTo, and reaching it exactly counts as
        /// passed.
        /// </summary>
        public override bool PassedCompletionValue(System.IComparable achievementCompletionValue) {
            return CurrentValue.CompareTo(achievementCompletionValue) >= 0;
        }
    }
}
