/*
 * Flashes a canvas group: it fades in over 0.5 s, holds for 0.5 s, then fades out over 0.5 s. The
 * sequence is built once and restarted on every Show, and it is killed with the object.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Hud
{
    public class SavedIndicator : MonoBehaviour
    {
        public CanvasGroup Group;

        private Sequence flashSavedIndicator;

        private void Awake()
        {
            Group.alpha = 0;
        }

        public void Show()
        {
            // Starting from zero ensures a repeat call flashes from invisible.
            Group.alpha = 0;

            if (flashSavedIndicator == null)
            {
                // With auto-kill off the sequence survives its end, so Restart can replay it. The
                // whole flash lasts 1.5 s.
                flashSavedIndicator = DOTween.Sequence()
                    .Join(Group.DOFade(1, 0.5f))
                    .Append(Group.DOFade(0, 0.5f).SetDelay(0.5f))
                    .SetAutoKill(false)
                    .OnKill(() =>
                    {
                        flashSavedIndicator.Complete();
                        flashSavedIndicator = null;
                    });
            }

            flashSavedIndicator?.Restart();
        }

        private void OnDestroy()
        {
            flashSavedIndicator?.Kill();
        }
    }
}
