/*
 * Runs an endless DOTween animation that slides a train graphic across the loading bar. Awake
 * starts the tween and rebuilds it whenever the TweensKilled event fires. It also hands
 * TopologySearchProgress a check that is true while neither the game nor the editor has loaded.
 */
using DG.Tweening;
using Game.Context;
using UnityEngine;

namespace Game.Hud
{
    /// <summary>
    /// Animated indefinite loading bar
    /// </summary>
    public class LoadingBar : MonoBehaviour
    {
        [SerializeField] private RectTransform trainRect;
        [SerializeField] private RectTransform loadingBarRect;
        [Space] [SerializeField] private float animationSpeed = 1.5f;

        private float endPosition;
        private Tween loadingAnimation;
        
        private void Awake()
        {
            Ctx.Deps.EventManager.TweensKilled += SetupAnimation;
                
            // The train starts and ends 50 units beyond each half of the bar, so a 600-wide bar
            // gives a path from -350 to 350.
            endPosition = loadingBarRect.sizeDelta.x / 2f + 50;
            trainRect.anchoredPosition = new Vector2(-endPosition, 0);

            SetupAnimation();

            GetComponent<TopologySearchProgress>().Init(() =>
            {
                bool loadingToPlay = !Ctx.Deps.GameController.Loaded;
                bool loadingToEdit = !Ctx.Deps.EditorController.Loaded;
                return loadingToPlay && loadingToEdit;
            });
        }

        private void OnDestroy()
        {
            loadingAnimation?.Kill();
            // Unsubscribing stops TweensKilled from calling into this destroyed object.
            Ctx.Deps.EventManager.TweensKilled -= SetupAnimation;
        }

        private void SetupAnimation()
        {
            // A loop count of -1 repeats the tween forever after the 1 s delay; OnKill clears the
            // field so OnDestroy does not kill a tween that is already dead.
            loadingAnimation = trainRect.DOAnchorPosX(endPosition, animationSpeed).SetDelay(1).OnComplete(() =>
                {
                    trainRect.anchoredPosition = new Vector2(-endPosition, 0);
                })
                .SetLoops(-1)
                .OnKill(() => loadingAnimation = null)
                .Play();   
        }
    }
}
