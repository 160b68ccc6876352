using System.Collections.Generic;
using System.Diagnostics;

namespace Utils
{
    /// <summary>
    /// Named stopwatches for timing pieces of work: Restart begins a fresh measurement, Stop pauses
    /// it and logs the time so far, Start goes on from there.
    /// </summary>
    public static class StopwatchUtils
    {
        private static readonly Dictionary<string, Stopwatch> Stopwatches = new Dictionary<string, Stopwatch>();

        private static Stopwatch Get(string name)
        {
            if (!Stopwatches.TryGetValue(name, out Stopwatch stopwatch))
            {
                stopwatch = new Stopwatch();
                Stopwatches[name] = stopwatch;
            }
            return stopwatch;
        }

        public static void Restart(string name)
        {
            Get(name).Restart();
        }

        public static void Start(string name)
        {
            Get(name).Start();
        }

        public static void Stop(string name)
        {
            Stopwatch stopwatch = Get(name);
            stopwatch.Stop();
            UnityEngine.Debug.Log($"[Stopwatch] {name}: {stopwatch.Elapsed.TotalMilliseconds:0.0} ms");
        }
    }
}
