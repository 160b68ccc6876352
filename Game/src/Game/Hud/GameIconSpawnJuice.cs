/*
 * Plays scale animations when an icon appears or disappears, using two DOTween sequences built
 * once in Awake. Spawn grows the icon to 1.5 times its scale, then back, taking 0.6 s, and enables
 * the collider at the end. Collapse grows it to 1.1 times, then shrinks it to zero over 0.45 s,
 * and deactivates the object. Auto-kill is off, so both sequences are restarted on every play.
 * OnDestroy kills them, and OnKill clears the fields.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Hud {
    public class GameIconSpawnJuice : MonoBehaviour {
        private Vector3 initialScale;
        private Sequence spawnTween;
        private Sequence collapseTween;
        private Collider2D collider;
        
        /// <summary>
        /// True only while the spawn sequence is playing. It is false once the sequence has been
        /// killed.
        /// </summary>
        public bool IsSpawning => spawnTween?.IsPlaying() == true;

        private void Awake() {
            // The rest scale is captured once here; both sequences scale relative to it.
            initialScale = transform.localScale;
            collider = GetComponent<Collider2D>();
            
            spawnTween = DOTween.Sequence()
                .Join(transform.DOScale(initialScale *1.5f, 0.3f)).SetEase(Ease.InOutSine)
                .Append(transform.DOScale(initialScale, 0.3f)).SetEase(Ease.InOutSine)
                .OnComplete(() => {
                    if (collider == null) {
                        return;
                    }
                    collider.enabled = true;
                })
                .SetAutoKill(false)
                .OnKill(() => spawnTween = null);
            collapseTween = DOTween.Sequence()
                .Join(transform.DOScale(initialScale *1.1f, 0.15f)).SetEase(Ease.InOutSine)
                .Append(transform.DOScale(Vector3.zero, 0.3f)).SetEase(Ease.InOutSine)
                .OnComplete(() => gameObject.SetActive(false))
                .SetAutoKill(false)
                .OnKill(() => collapseTween = null);
        }

        private void OnDestroy() {
            spawnTween?.Kill();
            collapseTween?.Kill();
        }

        public void PlaySpawnAnimation() {
            if (collider != null) {
                collider.enabled = false;
            }
            // Completing the collapse runs its OnComplete, which deactivates the object. The
            // object must therefore be activated after this call, not before.
            collapseTween?.Complete();
            gameObject.SetActive(true);
            transform.localScale = Vector3.zero;
            spawnTween.Restart();
        }

        public void PlayCollapseAnimation() {
            if (collider != null) {
                collider.enabled = false;
            }
            // Finishes a running spawn so it does not fight the collapse over the scale.
            spawnTween?.Complete();
            collapseTween.Restart();
        }
    }
}
