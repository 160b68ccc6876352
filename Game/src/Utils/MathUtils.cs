/*
 * Independent static math helpers for coordinates, angles, percentages and byte conversion. Only a
 * few of them call each other: the int Ceiling forwards to the double overload, and
 * PercentCeiling100 caps the value before calling Percent.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
    public static class MathUtils
    {
        public static int Ceiling(double value, int range)
        {
            // Rounds up to the next multiple of range: 101 with range 50 gives ceil(2.02) = 3,
            // then 150, and exact multiples stay unchanged.
            return (int)Math.Ceiling(value / range) * range;
        }

        public static int Ceiling(this int value, int range)
        {
            return Ceiling((double)value, range);
        }

        public static float Length(this IEnumerable<Vector3> path)
        {
            // Sums the distances between consecutive points by zipping the sequence with itself
            // shifted by one, so fewer than two points give 0, and the path is enumerated twice.
            return path.Zip(path.Skip(1), (v1, v2) => (v1 - v2).magnitude).Sum();
        }

        public static int GridLength(this Vector2 v)
        {
            // Chebyshev distance: (3, -5) gives 5, and fractions are truncated after the max, so
            // (3.7, 1) gives 3.
            return (int) Math.Max(Math.Abs(v.x), Math.Abs(v.y));
        }

        public static TimeSpan DistanceToTime(int distance, float averageSpeed)
        {
            // The quotient is treated as hours and turned into minutes: distance 150 at speed 60
            // gives 150 minutes.
            return TimeSpan.FromMinutes(distance / averageSpeed * 60);
        }

        public static int ToMegabytes(float bytes)
        {
            // Divides by 1024 twice before rounding: 3,670,016 bytes is exactly 3.5 and gives 4,
            // because Math.Round rounds midpoints to even, so 2.5 would give 2.
            return (int) Math.Round(bytes / 1024 / 1024);
        }

        public static float DecibelToLinear(this float dB)
        {
            // Amplitude ratio 10^(dB/20): 0 dB gives 1 and -6 dB gives about 0.501.
            return Mathf.Pow(10.0f, dB / 20.0f);
        }

        public static float Map(this float value, float from1, float to1, float from2, float to2)
        {
            // Linear remap: 5 from 0–10 into 0–100 gives 50, and a source span below 1, including
            // zero or reversed ranges, is replaced by 1, so no division by zero occurs.
            return (value - from1) / Mathf.Clamp(to1 - from1,1f, to1 - from1) * (to2 - from2) + from2;
        }
        /// <summary>
        /// Uses the same source-span clamping to at least 1 as the float overload.
        /// </summary>
        public static int Map(this int value, int from1, int to1, int from2, int to2)
        {
            // Multiplication happens before the integer division, so the result is truncated
            // only once: 5 mapped from 0–10 to 0–100 gives 50.
            return (value - from1) * (to2 - from2) / Mathf.Clamp(to1 - from1, 1, to1 - from1) + from2;
        }

        public static float GetAngleFromVectorFloat(Vector2 direction) {
            // Angle in degrees from -180 to 180, counterclockwise from +x: (0, 1) gives 90.
            return Mathf.Atan2(direction.y, direction.x) * 180f / Mathf.PI;
        }

        // Return a single digit from a number, where digits are numbered from least (1) to most (2,147,483,647) significant
        public static int GetDigit(int value, int place)
        {
            // place is a power of ten: 4721 with place 100 gives (721 - 21) / 100 = 7.
            return (value % (place * 10) - (value % place)) / place;
        }

        // In contrast to the % (remainder) operator, this implements the modulo operation which always returns a number bigger than or equal to zero, even for negative numbers
        public static int Mod(int dividend, int divisor)
        {
            int remainder = dividend % divisor;
            // Example: -7 % 3 is -1, and adding 3 gives 2.
            return remainder >= 0 ? remainder : remainder + divisor;
        }

        public static int ModularAddition(int summand1, int summand2, int modulo)
        {
            // Adding modulo once keeps the result non-negative only while the sum is at least
            // -modulo: (2 - 3 + 5) % 5 = 4.
            return (summand1 + summand2 + modulo) % modulo;
        }

        /// <summary>
        /// Reads up to the first four bytes as a big-endian int, padding missing bytes with zero at
        /// the low end and ignoring extra bytes: {1} gives 16,777,216.
        /// </summary>
        public static int BytesToInt(byte[] byteArray)
        {
            byte[] bytes = { 0, 0, 0, 0 };
            for (int i = 0; i < 4; i++)
            {
                if (byteArray.Length > i)
                {
                    bytes[i] = byteArray[i];
                }
                else
                {
                    bytes[i] = 0;
                }
            }
            // BitConverter uses machine byte order, so on little-endian hosts the array is
            // reversed to read it as big-endian.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);
            return BitConverter.ToInt32(bytes, 0);
        }
    
        public static byte[] IntToBytes(int number)
        {
            var bytes = BitConverter.GetBytes(number);
            // Produces big-endian bytes, the inverse of BytesToInt: 1 gives {0, 0, 0, 1}.
            if (BitConverter.IsLittleEndian) Array.Reverse(bytes);

            return bytes;
        }

        public static double PercentCeiling100(double value, double max)
        {
            // Caps only from above, so values below zero pass through unchanged.
            if (value > max)
            {
                value = max;
            }
            return Percent(value, max);
        }

        public static double Percent(double value, double max)
        {
            if (max == 0) { return 0; }
            // Rounded to a whole percent through float, so 1 out of 3 gives 33.
            double result = Mathf.Round((float)(value / max * 100));
            // When max is negative, a negative ratio is flipped, so both 5 and -5 out of -10 give
            // 50.
            if (result < 0 && max < 0)
            {
                result *= -1;
            }
            return result;
        }

        public static float VectorToAngle(Vector2 v1, Vector2 v2)
        {
            // Negating SignedAngle, adding 360 and taking % 360 gives a clockwise angle in [0,
            // 360): from (1, 0) to (0, 1) is +90, which becomes 270.
            var angle = -Vector2.SignedAngle(v1, v2) + 360;
            return angle % 360;
        }

        public static float AzimuthDiff(float angle1, float angle2)
        {
            // For angles within 0..360, 10 and 350 give min(340, 20) = 20.
            float phi = Math.Abs(angle1 - angle2);
            return Math.Min(phi, 360 - phi);
        }

        /// <summary>
        /// Bring vectors into lexicographical order, so they are invariant by mirroring and rotation.
        /// </summary>
        public static int CompareLexicographically(this Vector2 v1, Vector2 v2)
        {
            // Compares x exactly first and falls back to y only when the x values are equal,
            // returning -1, 0 or 1.
            if (v1.x != v2.x)
            {
                return Math.Sign(v1.x - v2.x);
            }
            return Math.Sign(v1.y - v2.y);
        }
        
        /// <summary>
        /// Returns the smaller difference between two angles modulo 360, e.g. between 0.1 and 359.4 the distance is 0.7
        /// </summary>
        public static float SmallerAngleDifference(float a1, float a2)
        {
            // Swapping keeps diff non-negative, so 359.4 and 0.1 give min(359.3, 0.7) = 0.7.
            if (a1 > a2)
            {
                (a1, a2) = (a2, a1);
            }

            float diff = a2 - a1;

            return Math.Min(diff, 360 - diff);
        }
    }
}
