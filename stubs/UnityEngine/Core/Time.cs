// Stand-in for Unity (UnityEngine): Time, a clock that the player loop advances by a fixed step per frame. Unity is not on these machines; see README.
namespace UnityEngine
{
    public static class Time
    {
        private static float frameTime;
        private static float frameDelta;
        private static bool inFixedStep;

        public static float time
        {
            get { return inFixedStep ? fixedTime : frameTime; }
        }

        public static float deltaTime
        {
            get { return inFixedStep ? fixedDeltaTime : frameDelta; }
        }

        public static float fixedTime { get; private set; }

        public static float fixedUnscaledTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 0.3333333f;

        public static float unscaledTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        /// <summary>
        /// Follows the simulated unscaledTime, not the wall clock as in Unity, so it moves only
        /// when BeginFrame runs.
        /// </summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale { get; set; } = 1f;

        internal static void BeginFrame(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            frameDelta = System.Math.Min(step, maximumDeltaTime) * timeScale;
            frameTime += frameDelta;
        }

        internal static void BeginFixedStep()
        {
            fixedTime += fixedDeltaTime;
            fixedUnscaledTime += timeScale > 0f ? fixedDeltaTime / timeScale : 0f;
            inFixedStep = true;
        }

        internal static void EndFixedStep()
        {
            inFixedStep = false;
        }
    }
}
