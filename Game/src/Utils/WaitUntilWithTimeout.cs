using System;
using UnityEngine;

namespace Utils
{
    /// <summary>
    /// Like WaitUntil, but gives up after the timeout (real time, so a paused game still times
    /// out). TimedOut tells which of the two ended the wait.
    /// </summary>
    public class WaitUntilWithTimeout : CustomYieldInstruction
    {
        private const float DefaultTimeout = 30f;

        private readonly Func<bool> predicate;
        private readonly float timeout;
        private readonly bool logTimeout;
        private readonly float startTime;

        public bool TimedOut { get; private set; }

        public WaitUntilWithTimeout(Func<bool> predicate, float timeout = DefaultTimeout, bool logTimeout = true)
        {
            this.predicate = predicate;
            this.timeout = timeout;
            this.logTimeout = logTimeout;
            startTime = Time.realtimeSinceStartup;
        }

        public override bool keepWaiting
        {
            get
            {
                if (predicate())
                {
                    return false;
                }
                if (Time.realtimeSinceStartup - startTime >= timeout)
                {
                    TimedOut = true;
                    if (logTimeout)
                    {
                        Debug.LogWarning($"WaitUntilWithTimeout timed out after {timeout} s");
                    }
                    return false;
                }
                return true;
            }
        }
    }
}
