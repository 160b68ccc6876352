/*
 * Shows or hides a "saving" canvas group with 0.2 s fades. Fullscreen mode centres the content and
 * turns on the overlay. Otherwise the content sits bottom-right without an overlay. Hide
 * deactivates the object once its fade-out finishes.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Hud
{
    public class SavingIndicator : MonoBehaviour
    {
        public RectTransform RectTransform;
        public VerticalLayoutGroup VerticalLayoutGroup;
        public Image Overlay;
        public CanvasGroup Group;

        private void Awake()
        {
            Group.alpha = 0;
        }

        public void Show(bool fullscreen)
        {
            if (fullscreen)
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.MiddleCenter;
                VerticalLayoutGroup.padding.right = 0;
                Overlay.enabled = true;
            }
            else
            {
                VerticalLayoutGroup.childAlignment = TextAnchor.LowerRight;
                // The right padding copies the bottom padding, so the corner content keeps the
                // same gap from both edges.
                VerticalLayoutGroup.padding.right = VerticalLayoutGroup.padding.bottom;
                Overlay.enabled = false;
            }

            // Completing pending tweens fires a running Hide's OnComplete, which deactivates the
            // object, before it is activated again on the next line.
            Group.DOComplete();
            Group.gameObject.SetActive(true);
            Group.DOFade(1, 0.2f).Play();
        }

        public void Hide()
        {
            Group.DOComplete();
            Group.DOFade(0, 0.2f).OnComplete(() => Group.gameObject.SetActive(false)).Play();
        }
    }
}
