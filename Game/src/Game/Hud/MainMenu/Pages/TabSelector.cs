/*
 * Keeps a row of tab name buttons in step with the selected index: the selected name is
 * highlighted, the rest are reset to default, and an indicator slides under the selected name to
 * match its X position and width.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UIElements;
using UnityEngine;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Row of tab names with an indicator under the selected one; the selected name is kept
    /// highlighted.
    /// </summary>
    public class TabSelector : MonoBehaviour
    {
        [SerializeField] private List<TextButton> tabNames = new List<TextButton>();
        [SerializeField] private RectTransform selectedTabIndicator;
        [SerializeField] private float indicatorAnimationTime = 0.2f;

        private int selectedTabIndex;

        public List<TextButton> TabNames => tabNames;

        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                // Any index is stored; an index outside the list leaves every name in its default
                // state and the indicator where it is.
                selectedTabIndex = value;
                for (int i = 0; i < tabNames.Count; i++)
                {
                    tabNames[i].ButtonState = i == selectedTabIndex ? CustomButtonState.Highlighted : CustomButtonState.Default;
                }

                MoveIndicator(indicatorAnimationTime);
            }
        }

        /// <summary>
        /// Waits a frame for the tab names' layout, then puts the indicator under the selected tab
        /// at once.
        /// </summary>
        public IEnumerator UpdateSelectedTabIndicator()
        {
            yield return null;
            MoveIndicator(0f);
        }

        private void MoveIndicator(float duration)
        {
            if (selectedTabIndicator == null || selectedTabIndex < 0 || selectedTabIndex >= tabNames.Count)
            {
                return;
            }

            RectTransform tabRect = (RectTransform)tabNames[selectedTabIndex].transform;
            // Killing any running tween stops two moves from fighting, and a zero duration snaps
            // the indicator into place instead of tweening.
            selectedTabIndicator.DOKill();
            if (duration <= 0f)
            {
                // Only X and width follow the tab, while the indicator keeps its own Y, Z and
                // height; position is in world space, so the indicator need not share the tab's
                // parent.
                selectedTabIndicator.position = new Vector3(tabRect.position.x, selectedTabIndicator.position.y, selectedTabIndicator.position.z);
                selectedTabIndicator.sizeDelta = new Vector2(tabRect.rect.width, selectedTabIndicator.sizeDelta.y);
                return;
            }

            selectedTabIndicator.DOMove(new Vector3(tabRect.position.x, selectedTabIndicator.position.y, selectedTabIndicator.position.z), duration).Play();
            selectedTabIndicator.DOSizeDelta(new Vector2(tabRect.rect.width, selectedTabIndicator.sizeDelta.y), duration).Play();
        }
    }
}
