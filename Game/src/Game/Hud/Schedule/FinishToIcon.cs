/*
 * Shows or hides a highlighter object and reports whether it is active in the hierarchy.
 */
using UnityEngine;

namespace Game.Hud.Schedule
{
    public class FinishToIcon : MonoBehaviour
    {
        [SerializeField]
        private GameObject highlighter;

        public bool Highlighted => highlighter.activeInHierarchy;

        public void UpdateHighlighter(bool highlight)
        {
            highlighter.gameObject.SetActiveWithCheck(highlight);
        }
    }
}
