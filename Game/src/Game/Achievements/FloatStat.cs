/*
 * Supplies the float variant of a game stat. FloatStatVal wraps a mutable float that compares
 * against either another FloatStatVal or a boxed float. FloatStat plugs it into GameStat by
 * reading and writing the raw value under its Id through PlayerSettings and Steam user stats.
 * GameStat decides when these hooks run, and this class only converts between raw floats and
 * wrapped values.
 */
using Extensions;

namespace Game.Achievements {

    public class FloatStatVal : IStatValue<float> {
        private float value;

        public float Value => value;

        protected FloatStatVal(float val) {
            this.value = val;
        }

        public static FloatStatVal Of(float value) {
            return new FloatStatVal(value);
        }

        public void Add(float incrementValue) {
            value += incrementValue;
        }

        /// <summary>
        /// Another FloatStatVal compares by its Value. Any other argument is unboxed as float, so a
        /// threshold must be a boxed float. For example, Value 10 against 12.5f gives a negative
        /// result.
        /// </summary>
        public int CompareTo(object obj) {
            return obj is FloatStatVal bvalCast
                ? Value.CompareTo(bvalCast.Value)
                : Value.CompareTo((float) obj);
        }
    }

    public class FloatStat : GameStat<IStatValue<float>> {

        public FloatStat(string id, AchievementController.StatIdentifier statIdentifier, float defaultValue, float minValue, float maxValue, Level.ScoringModel relatedScoringModel) : base(id,
            statIdentifier, FloatStatVal.Of(defaultValue), FloatStatVal.Of(minValue), FloatStatVal.Of(maxValue), relatedScoringModel) {
        }

        protected override IStatValue<float> GetStoredValue() {
            return FloatStatVal.Of(PlayerSettings.GetStatFloat(Id));
        }

        protected override IStatValue<float> GetExternallyStoredValue() {
            return FloatStatVal.Of(Steamworks.SteamUserStats.GetStatFloat(Id));
        }

        protected override void StoreValue(IStatValue<float> value) {
            PlayerSettings.SetStatFloat(Id, value.Value);
        }

        protected override void StoreValueExternally(IStatValue<float> value) {
            Steamworks.SteamUserStats.SetStat(Id, value.Value);
        }

        /// <summary>
        /// Replaces CurrentValue with a new value holding the sum. IncreaseStat clamps the sum to MaxValue afterwards.
        /// </summary>
        protected override void IncreaseValueOfStat(IStatValue<float> increment) {
            CurrentValue = FloatStatVal.Of(CurrentValue.Value + increment.Value);
        }

        /// <summary>
        /// True once CurrentValue is at or above the threshold, so reaching it exactly counts as
        /// passed.
        /// </summary>
        public override bool PassedCompletionValue(System.IComparable achievementCompletionValue) {
            return CurrentValue.CompareTo(achievementCompletionValue) >= 0;
        }
    }
}
