/*
 * Base class for game controller components. It resolves a shared dependency context from a
 * ControllersFinder on the same GameObject and spreads a low-frequency update over ten frame
 * slots. It tracks a per-frame real-time budget, and when TestContext is set it turns coroutine
 * start and stop into logged no-ops. Awake assigns the frame slot and fills Deps, and the Deps
 * getter also fills it on first read if that read comes before Awake.
 */
using System.Collections;
using Game.Context;
using UnityEngine;

namespace Game.Controller {
    using Time = UnityEngine.Time;

    public abstract class AbstractController : MonoBehaviour {
        /// <summary>
        /// When true, StartCoroutine returns null and StopCoroutine does nothing, so callers must
        /// accept a null Coroutine.
        /// </summary>
        [HideInInspector]
        public bool TestContext = false;
        
        protected const int sparseUpdateFrameModulus = 10;
        /// <summary>
        /// Static round-robin counter shared by every controller, so successive Awake calls get
        /// slots 0, 1, ... 9, 0 and so on.
        /// </summary>
        private static int nextFixedUpdateFrameReminder;
        protected int sparseUpdateFrameReminder;

        private IControllers deps;
        public IControllers Deps {
            get {
                if (deps == null) InitDeps();
                return deps;
            }
            set => deps = value;
        }
        public UnityEngine.Coroutine StartCoroutine(IEnumerator routine) {
            if (TestContext) {
                Debug.LogWarning("No Coroutine is being run in TESTS. You should not see this in the Editor nor Build.");
                return null;
            }
            return base.StartCoroutine(routine);
        }

        public new void StopCoroutine(UnityEngine.Coroutine routine) {
            if (TestContext) {
                Debug.LogWarning("No Coroutine is being run in TESTS. You should not see this in the Editor nor Build.");
                return;
            }
            base.StopCoroutine(routine);
        }
        

        private const float FrameYieldTime = 0.025f;
        private int? currentFrame;
        private float frameStart;

        /// <summary>
        /// Becomes true once more than 25 ms of real time has passed since the first read in the
        /// current frame, and the first read of each frame restarts the clock. For example, a first
        /// read at 10.000 s and another at 10.030 s in the same frame gives true.
        /// </summary>
        public virtual bool IsEnoughForFrame {
            get {
                if (!currentFrame.HasValue || currentFrame.Value != Time.frameCount) {
                    currentFrame = Time.frameCount;
                    frameStart = Time.realtimeSinceStartup;
                }
                return Time.realtimeSinceStartup - frameStart > FrameYieldTime;
            }
        }

        protected virtual void Awake() {
            sparseUpdateFrameReminder = nextFixedUpdateFrameReminder++;
            nextFixedUpdateFrameReminder %= sparseUpdateFrameModulus;
            InitDeps();
        }

        private void InitDeps() {
            var finder = GetComponent<ControllersFinder>();
            if (finder == null) finder = gameObject.AddComponent<ControllersFinder>();
            Deps = finder.Ctx;
        }

        protected virtual void SparseFixedUpdate() { }

        protected virtual void FixedUpdate() {
            // Time.frameCount counts rendered frames, so in a frame whose number matches this slot
            // SparseFixedUpdate runs once per physics step taken in that frame, which can be zero
            // or several times.
            if (Time.frameCount % sparseUpdateFrameModulus == sparseUpdateFrameReminder) {
                SparseFixedUpdate();
            }
        }
    }
}
