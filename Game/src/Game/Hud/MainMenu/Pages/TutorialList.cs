using Game.Controller;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace Game.Hud.MainMenu.Pages
{
    /// <summary>
    /// Scrollable list of tutorial entries on the maps menu's tutorial tab.
    /// </summary>
    public class TutorialList : AbstractUiView
    {
        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private RectTransform itemList;
        [SerializeField] private Selectable fallbackFirstSelected;

        /// <summary>
        /// Puts controller navigation on the first tutorial entry.
        /// </summary>
        public void Activate()
        {
            Deps.InputController.SetNavigationIfActive(GetFirstSelectableTutorialItem());
        }

        public void EnsureSelectedIsVisible(RectTransform selectedItem)
        {
            scrollRect.ScrollToItem(scrollRect.content, selectedItem);
        }

        /// <summary>
        /// The first active entry that can be selected, else the fallback.
        /// </summary>
        public GameObject GetFirstSelectableTutorialItem()
        {
            foreach (TutorialItem item in itemList.GetComponentsInChildren<TutorialItem>())
            {
                Selectable selectable = item.Selectable;
                if (item.gameObject.activeInHierarchy && selectable != null)
                {
                    return selectable.gameObject;
                }
            }

            return fallbackFirstSelected != null ? fallbackFirstSelected.gameObject : null;
        }
    }
}
