/*
 * Shows a hints screen made of a category list and one hint's content. ShowHint rebuilds the list
 * from the hints visible in the menu, selects the requested hint and can open the fullscreen
 * panel, and clicking a category also selects its hint. Selecting releases the previous content
 * instance through Addressables before requesting the next one, and reselecting the hint already
 * shown keeps its content.
 */
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Game.Context;
using Game.Hints;
using Game.Hud.InGame.PanelControllers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using Utils;

namespace Game.Hud.InGame.FullscreenPanel.Variants
{
    /// <summary>
    /// Fullscreen hints panel: a category list of the hints visible in the menu and the content
    /// of the selected hint, loaded from the hint's address.
    /// </summary>
    public class HintsView : MonoBehaviour
    {
        private const float FadeDuration = 0.3f;

        [SerializeField] private CanvasGroup panelGroup;
        [SerializeField] private Transform categoriesHolder;
        [SerializeField] private HintCategoryItem categoryItemPrefab;
        [SerializeField] private Transform contentHolder;

        private readonly List<HintCategoryItem> categoryItems = new List<HintCategoryItem>();
        /// <summary>
        /// Handle of the content instance now shown, or null when there is none; it is kept so that
        /// instance can be released on the next change.
        /// </summary>
        private AsyncOperationHandle<GameObject>? shownContent;
        private string shownHintId;

        /// <summary>
        /// Selects the hint; with open set, the fullscreen hints panel is opened as well.
        /// </summary>
        public void ShowHint(string id, bool open)
        {
            RefreshCategories();
            SelectHint(id);

            if (open && !Ctx.Deps.UI.FullscreenPanelController.IsFullscreenPanelShown(FullscreenPanelController.FullscreenPanelType.Hints))
            {
                Ctx.Deps.UI.FullscreenPanelController.ShowFullscreenPanel(FullscreenPanelController.FullscreenPanelType.Hints);
            }
        }

        public void ShowPanel()
        {
            // Killing the running tween first stops an unfinished hide from fading against this
            // show; input is enabled at once, before the fade ends.
            panelGroup.DOKill();
            panelGroup.interactable = true;
            panelGroup.blocksRaycasts = true;
            panelGroup.DOFade(1f, FadeDuration).Play();
        }

        public void HidePanel(bool instant = false)
        {
            // Input is cut off immediately while the fade runs; instant skips the tween and sets
            // alpha straight to 0.
            panelGroup.DOKill();
            panelGroup.interactable = false;
            panelGroup.blocksRaycasts = false;
            if (instant)
            {
                panelGroup.alpha = 0f;
                return;
            }

            panelGroup.DOFade(0f, FadeDuration).Play();
        }

        private void RefreshCategories()
        {
            foreach (var item in categoryItems)
            {
                Destroy(item.gameObject);
            }

            categoryItems.Clear();

            foreach (IHint hint in Ctx.Deps.GameControllers.HintsController.Hints.Where(hint => hint.VisibleInMenu))
            {
                HintCategoryItem item = Instantiate(categoryItemPrefab, categoriesHolder);
                item.SetItem(hint.Id, hint.Icon, hint.Title);
                string hintId = hint.Id;
                item.SetAction(() => SelectHint(hintId));
                categoryItems.Add(item);
            }
        }

        private void SelectHint(string id)
        {
            foreach (var item in categoryItems)
            {
                if (item.HintId == id)
                {
                    item.Highlight();
                }
                else
                {
                    item.ClearHighlight();
                }
            }

            // When no hint has the requested id, shownContent stays null, so a later call with
            // that id searches and loads again.
            if (shownHintId == id && shownContent.HasValue)
            {
                return;
            }

            if (shownContent.HasValue)
            {
                // ReleaseInstance frees the instance behind the handle, and it must run before
                // shownContent is overwritten, or the old handle would be lost.
                Addressables.ReleaseInstance(shownContent.Value);
                shownContent = null;
            }

            IHint hint = Ctx.Deps.GameControllers.HintsController.Hints.FirstOrDefault(h => h.Id == id);
            shownHintId = id;
            if (hint != null)
            {
                shownContent = hint.ContentObject(contentHolder);
            }
        }
    }
}
