/*
 * Holds a mutable integer stat that can be incremented in place and compared against another
 * IntStatVal or a boxed int.
 */
using System;

namespace Game.Achievements
{
    /// <summary>
    /// Integer stat value.
    /// </summary>
    public class IntStatVal : IStatValue<int>
    {
        private int value;

        public int Value => value;

        protected IntStatVal(int val)
        {
            value = val;
        }
        
        /// <summary>
        /// Constructor is protected, so outside subclasses this factory is the way to create one.
        /// </summary>
        public static IntStatVal Of(int value) => new IntStatVal(value);

        public void Add(int incrementValue) => value += incrementValue;

        public int CompareTo(object obj)
        {
            var other = obj as IntStatVal;
            // Non-IntStatVal arguments are unboxed as int, so null or another type throws.
            if (other == null) return Value.CompareTo((int)obj);
            return Value.CompareTo(other.Value);
        }
    }
}
