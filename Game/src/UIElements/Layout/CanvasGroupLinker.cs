/*
 * Each frame, in edit mode and play mode alike, copies the chosen CanvasGroup properties (alpha,
 * interactable, blocksRaycasts) from the source group to the linked group. A value is written only
 * when the two groups differ.
 */
using UnityEngine;

namespace UIElements.Layout
{
    [ExecuteAlways]
    [RequireComponent(typeof(CanvasGroup))]
    public class CanvasGroupLinker : MonoBehaviour
    {
        [SerializeField] [Tooltip("Reference to the canvas from which to copy state")]
        private CanvasGroup sourceCanvasGroup;
        [SerializeField] private CanvasGroup linkedCanvasGroup;
        [Space]
        [SerializeField] private bool syncAlpha;
        [SerializeField] private bool syncInteractable;
        [SerializeField] private bool syncBlocksRaycast;

        private void Update()
        {
            // Each sync flag works on its own; both group references must be assigned for these
            // reads.
            if (syncAlpha && sourceCanvasGroup.alpha != linkedCanvasGroup.alpha)
            {
                linkedCanvasGroup.alpha = sourceCanvasGroup.alpha;
            }

            if (syncInteractable && sourceCanvasGroup.interactable != linkedCanvasGroup.interactable)
            {
                linkedCanvasGroup.interactable = sourceCanvasGroup.interactable;
            }

            if (syncBlocksRaycast && sourceCanvasGroup.blocksRaycasts != linkedCanvasGroup.blocksRaycasts)
            {
                linkedCanvasGroup.blocksRaycasts = sourceCanvasGroup.blocksRaycasts;
            }
        }
    }
}
