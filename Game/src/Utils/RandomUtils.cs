using System;

namespace Utils
{
    public static class RandomUtils
    {
        /// <summary>The game's shared generator for draws that need no fixed seed.</summary>
        public static readonly Random Random = new Random();

        /// <summary>Thrown when a roulette wheel has no slot with a positive weight.</summary>
        public class WheelFailedException : Exception
        {
            public WheelFailedException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Picks an index with a chance proportional to its weight, e.g. weights 6 and 4 give index
        /// 0 six times in ten. Negative weights count as zero.
        /// </summary>
        public static int RouletteWheel(params double[] weights)
        {
            return RouletteWheel(Random, weights);
        }

        public static int RouletteWheel(Random random, double[] weights)
        {
            double total = 0;
            foreach (double weight in weights)
            {
                total += Math.Max(0, weight);
            }
            if (!(total > 0))
            {
                throw new WheelFailedException($"No positive weight among {weights.Length} slots");
            }

            double point = random.NextDouble() * total;
            int last = -1;
            for (int i = 0; i < weights.Length; i++)
            {
                if (weights[i] <= 0)
                {
                    continue;
                }
                last = i;
                point -= weights[i];
                if (point < 0)
                {
                    return i;
                }
            }
            // Rounding can leave a tiny remainder; it belongs to the last positive slot.
            return last;
        }

        /// <summary>A normally distributed value (Box-Muller).</summary>
        public static double Gaussian(Random random, double mean, double standardDeviation)
        {
            double u1 = 1.0 - random.NextDouble();
            double u2 = random.NextDouble();
            double standardNormal = Math.Sqrt(-2.0 * Math.Log(u1)) * Math.Cos(2.0 * Math.PI * u2);
            return mean + standardDeviation * standardNormal;
        }

        /// <summary>A normally distributed whole number from the shared generator.</summary>
        public static int GaussianRounded(int mean, int standardDeviation)
        {
            return (int)Math.Round(Gaussian(Random, mean, standardDeviation));
        }

        /// <summary>A log-normal value with the given median; sigma is the spread of its logarithm.</summary>
        public static double LogNormal(Random random, double median, double sigma)
        {
            return Math.Exp(Gaussian(random, Math.Log(median), sigma));
        }

        /// <summary>
        /// A hash of the text that is the same on every run and machine (FNV-1a), for seeding
        /// per-object generators; string.GetHashCode differs between runs.
        /// </summary>
        public static int StableHash(string text)
        {
            unchecked
            {
                uint hash = 2166136261;
                foreach (char c in text ?? string.Empty)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}
