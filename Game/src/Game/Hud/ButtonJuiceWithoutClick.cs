/*
 * Shakes Target's scale briefly (0.13 s, strength 0.05) when the pointer enters, using this
 * object's own transform when no Target is set. The tween is created on enable and kept alive, so
 * hovering restarts it only while it is not already playing; it is killed on disable, and OnKill
 * clears the field.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud
{
    public class ButtonJuiceWithoutClick : MonoBehaviour, IPointerEnterHandler
    {
        public Transform Target;
        private Tweener shake;

        protected virtual void Awake()
        {
            if (Target == null)
            {
                Target = GetComponent<Transform>();
            }
        }

        protected virtual void OnEnable()
        {
            shake = Target.DOShakeScale(0.13f, 0.05f, 15, 10f)
                .SetAutoKill(false)
                .OnKill(() => shake = null);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (shake != null && !shake.IsPlaying())
            {
                shake.Restart();
            }
        }

        protected virtual void OnDisable()
        {
            shake?.Kill();
        }


    }
}
