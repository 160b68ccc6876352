/*
 * Sizes a panel every frame so its left edge clears the bottom-left buttons row and its right edge
 * sits under the top-right buttons or at a fixed margin. Awake caches the panel, its parent rect,
 * the enclosing canvas and the play-mode clock. LateUpdate measures world-space X edges, converts
 * them into the parent's local space through the canvas camera, and writes the results into the
 * panel's horizontal offsets. Running in LateUpdate lets it read button layouts that other code
 * has already settled during the frame.
 */
using UnityEngine;

namespace Game.Hud.Detail
{
    [RequireComponent(typeof(RectTransform))]
    public class OverviewPanelLeftEdge : MonoBehaviour
    {
        [SerializeField, Tooltip("The bottom-left tool buttons container (MenuButtonsController.bottomLeftButtonsSection).")]
        private RectTransform buttonsSection;

        [SerializeField, Tooltip("Optional: the top-right tool buttons container. When set, the panel's right edge aligns under its right edge instead of hugging the screen's right edge.")]
        private RectTransform topRightButtonsSection;

        [SerializeField, Tooltip("Gap between the rightmost visible button and the panel's left edge, in this panel's canvas units.")]
        private float gap = 60f;

        [SerializeField, Tooltip("Minimum inset from the screen's right edge to the panel's right edge, in this panel's canvas units. The full inset when no top-right buttons are wired.")]
        private float rightMargin = 40f;

        [SerializeField, Tooltip("Minimum left inset (parent-local units), as a safety floor.")]
        private float minLeftInset = 1100f;

        /// <summary>
        /// The panel's own transform; its offsets are the only thing this component writes.
        /// </summary>
        private RectTransform rt;
        private RectTransform parentRt;
        private Canvas parentCanvas;
        /// <summary>
        /// Can be null when no TimePanels exists, and LateUpdate then leaves the clock out.
        /// </summary>
        private RectTransform timeClock;

        private void Awake()
        {
            rt = (RectTransform)transform;
            parentRt = rt.parent as RectTransform;
            parentCanvas = GetComponentInParent<Canvas>();
            timeClock = FindObjectOfType<TimePanels>(true)?.PlayModeClockRect;
        }

        /// <summary>
        /// Scratch buffer shared by every instance and every GetWorldCorners call. Each call
        /// overwrites it, so values are read before the next call, and nothing is allocated per
        /// frame. Unity orders the corners bottom-left, top-left, top-right, bottom-right, so
        /// indices 2 and 3 are the right edge and 0 and 1 the left.
        /// </summary>
        private static readonly Vector3[] corners = new Vector3[4];

        private void LateUpdate()
        {
            if (buttonsSection == null || parentRt == null)
            {
                return;
            }

            // Rightmost visible direct child, so sections whose visibility flips per selection (or whose items aren't laid out
            // until now, e.g. Navigate) keep this right.
            float buttonsRightWorldX = float.NegativeInfinity;
            for (int i = 0; i < buttonsSection.childCount; i++)
            {
                if (buttonsSection.GetChild(i) is not RectTransform child || !child.gameObject.activeInHierarchy)
                {
                    continue;
                }
                child.GetWorldCorners(corners);
                buttonsRightWorldX = Mathf.Max(buttonsRightWorldX, corners[2].x, corners[3].x);
            }
            // No child was active, so the whole section's own right edge is used instead.
            if (float.IsNegativeInfinity(buttonsRightWorldX))
            {
                buttonsSection.GetWorldCorners(corners);
                buttonsRightWorldX = Mathf.Max(corners[2].x, corners[3].x);
            }
            if (timeClock != null)
            {
                // The expect-delays clock rides the buttons row in the bottom-left, under the panel too; clear whichever reaches further.
                buttonsSection.GetWorldCorners(corners);
                float buttonsLeftWorldX = Mathf.Min(corners[0].x, corners[1].x);
                timeClock.GetWorldCorners(corners);
                // The clock's width is added to the section's left edge, as if the clock started
                // there. For example, a section starting at world x 10 with a 300-wide clock gives
                // 310, which wins over a button edge at 250.
                buttonsRightWorldX = Mathf.Max(buttonsRightWorldX, buttonsLeftWorldX + (corners[2].x - corners[0].x));
            }

            // An overlay canvas uses a null camera, and any other render mode projects through the
            // canvas's world camera.
            Camera cam = parentCanvas != null && parentCanvas.renderMode != RenderMode.ScreenSpaceOverlay
                ? parentCanvas.worldCamera
                : null;

            // If the point can't be mapped, the offsets keep last frame's values.
            if (!WorldXToParentLocalX(buttonsRightWorldX, cam, out float edgeLocalX))
            {
                return;
            }
            // This measures from the parent's left edge. With xMin -960 and an edge at local 200:
            // 200+960+60 = 1220, which beats the 1100 floor. An edge at local 0 gives 1020, so the
            // floor of 1100 applies.
            float leftInset = Mathf.Max(edgeLocalX - parentRt.rect.xMin + gap, minLeftInset);

            // The top-right section shares this panel's inset (same branch) on the opposite side, when wired.
            float rightInset = rightMargin;
            if (topRightButtonsSection != null)
            {
                topRightButtonsSection.GetWorldCorners(corners);
                if (WorldXToParentLocalX(Mathf.Max(corners[2].x, corners[3].x), cam, out float topRightLocalX))
                {
                    // With xMax 960 and the top-right section ending at local 900, the inset is
                    // 60. If that section reaches past 920, the 40 margin wins.
                    rightInset = Mathf.Max(parentRt.rect.xMax - topRightLocalX, rightMargin);
                }
            }

            rt.offsetMin = new Vector2(leftInset, rt.offsetMin.y);
            // offsetMax is measured from the upper anchor, so a positive inset from the right
            // becomes a negative X.
            rt.offsetMax = new Vector2(-rightInset, rt.offsetMax.y);
        }

        private bool WorldXToParentLocalX(float worldX, Camera cam, out float localX)
        {
            // A null camera maps world to screen directly, which matches the overlay canvas case; otherwise the canvas camera projects it.
            Vector3 parentPos = parentRt.position;
            // Only X matters. The parent's own Y and Z are used so that the projected point lies
            // in the parent's plane.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(cam, new Vector3(worldX, parentPos.y, parentPos.z));
            bool ok = RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRt, screenPoint, cam, out Vector2 localPoint);
            localX = localPoint.x;
            return ok;
        }
    }
}
