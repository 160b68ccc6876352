/*
 * A pooled on-screen "+N" label that a DOTween tween moves to a target point. When the tween
 * starts, the label fades in, plays a start sound and calls the caller's start callback. When the
 * tween finishes, it plays an end sound, calls the completion callback and returns to the pool.
 * IsStarted and IsCompleted let callers follow the progress.
 */
using Game.Context;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using DG.Tweening;
using FMODUnity;

namespace Game.Score
{
    public class FloatingText : global::Pool.PooledObject
    {
        public bool IsStarted { get; private set; }
        public bool IsCompleted { get; private set; }

        [SerializeField] private CanvasGroup canvasGroup;
        public TextMeshProUGUI Icon;
        public TextMeshProUGUI Text;
        public StudioEventEmitter SoundStart;
        public StudioEventEmitter SoundEnd;

        private System.Action onComplete;
        private System.Action onStart;

        /// <summary>
        /// Resets the state flags and hides the label before the tween starts, so a pooled instance
        /// can be reused. onComplete must not be null, because AddAndDestroy calls it directly.
        /// </summary>
        public void Init(Vector3 target, float timeToReachTarget, int amountToAdd, float startDelay, int textSize, System.Action onStart, System.Action onComplete)
        {
            IsCompleted = false;
            IsStarted = false;
            Text.text = $"+ {amountToAdd}";

            Text.fontSize = textSize;
            this.onStart = onStart;
            this.onComplete = onComplete;
            canvasGroup.alpha = 0;

            // Moves from the current position to the target after startDelay; SetLink ties the
            // tween to this GameObject.
            DOTween.To(() => transform.position, x => transform.position = x, target, timeToReachTarget)
            .SetDelay(startDelay)
            .OnStart(AddAndStart)
            .SetEase(Ease.InOutSine)
            .OnComplete(AddAndDestroy)
            .SetLink(gameObject)
            .Play();
        }
        /// <summary>
        /// Colours the icon red for secondary points and green for primary points, then delegates
        /// to the main Init.
        /// </summary>
        public void Init(Vector3 target, float timeToReachTarget, int researchPointsToAdd, float startDelay, int textSize, System.Action onStart, System.Action onComplete, bool secondaryInsteadOfPrimaryPoints)
        {
            Icon.color = secondaryInsteadOfPrimaryPoints ? Ctx.Deps.Colors.UiRed : Ctx.Deps.Colors.UiGreen;
            canvasGroup.alpha = 0;
            Init(target, timeToReachTarget, researchPointsToAdd, startDelay, textSize, onStart, onComplete);
        }

        private void AddAndStart()
        {
            IsStarted = true;
            canvasGroup.DOFade(1, 0.2f)
                .SetLink(gameObject)
                .Play();
            SoundStart.Play();
            onStart?.Invoke();
        }

        /// <summary>
        /// IsCompleted is set only after the callback runs, just before the object returns to the
        /// pool.
        /// </summary>
        private void AddAndDestroy()
        {
            SoundEnd.Play();
            onComplete();
            IsCompleted = true;
            ReturnToPool();
        }
    }
}
