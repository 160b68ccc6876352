/*
 * Adds a click bounce to the base class's hover shake. Each click restarts a sequence that scales
 * Target to 0.91 over 0.06 s and back over 0.1 s to the x scale read in Awake. The sequence is
 * rebuilt on every enable, then completed and killed on disable.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud
{
    public class ButtonJuice : ButtonJuiceWithoutClick, IPointerClickHandler
    {
        private Sequence clickSequence;
        private float initialScale;

        protected override void Awake()
        {
            base.Awake();
            initialScale = transform.localScale.x;
        }

        protected override void OnEnable()
        {
            base.OnEnable();

            clickSequence = DOTween.Sequence()
                .Append(Target.DOScale(0.91f, 0.06f))
                .Append(Target.DOScale(initialScale, 0.1f))
                .SetAutoKill(false);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            clickSequence.Restart();
        }

        private void OnDisable()
        {
            base.OnDisable();
            clickSequence.Complete();
            clickSequence.Kill();
        }
    }
}
