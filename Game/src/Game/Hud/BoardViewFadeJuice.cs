/*
 * Fades a CanvasGroup from transparent to opaque over 0.7 s each time the object is enabled,
 * reusing one tween built on the first play and kept alive for restarts. On disable the fade jumps
 * to its end and is killed, and OnKill clears the field so the next enable builds it anew.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Hud
{
    public class BoardViewFadeJuice : MonoBehaviour
    {
        [SerializeField] private CanvasGroup canvasGroup;

        private Tweener onShowAnimation;

        private void Awake()
        {
            canvasGroup.alpha = 0;
        }

        private void OnEnable()
        {
            PlayAnimation();
        }

        private void OnDisable()
        {
            onShowAnimation?.Complete();
            onShowAnimation?.Kill();
        }

        public void PlayAnimation()
        {
            if (onShowAnimation == null)
            {
                canvasGroup.alpha = 0;
                onShowAnimation = canvasGroup.DOFade(1, 0.7f)
                    .SetEase(Ease.InQuart)
                    .SetAutoKill(false)
                    .OnKill(() => onShowAnimation = null);
            }

            onShowAnimation.Restart();
        }

        private void OnDestroy()
        {
            onShowAnimation?.Kill();
        }
    }
}
