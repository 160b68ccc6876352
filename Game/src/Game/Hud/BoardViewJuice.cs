/*
 * Plays a 0.25 s punch-scale on the transform (0.2 per axis by default, 10 vibrations) each time
 * the object is enabled. The tween is built once and kept alive for restarts; on disable it is
 * completed and killed, and OnKill clears the field so the next enable builds a fresh one.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Hud
{
    public class BoardViewJuice : MonoBehaviour
    {
        [SerializeField] private Vector3 punchAxis = Vector3.one * 0.2f;

        private Tweener onShowAnimation;

        private void OnEnable()
        {
            PlayPunchAnimation();
        }

        private void OnDisable()
        {
            onShowAnimation?.Complete();
            onShowAnimation?.Kill();
        }

        public void PlayPunchAnimation()
        {
            if (onShowAnimation == null)
            {
                onShowAnimation = transform.DOPunchScale(punchAxis, 0.25f, 10)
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
