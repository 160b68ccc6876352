/*
 * Menu row for one hint category. SetItem binds the hint id, icon glyph and localized label, then
 * resets the highlight, and SetAction adds click listeners. Highlight and ClearHighlight switch
 * the highlight object, the button's highlight and the icon colour together. The stored
 * highlighted flag decides which colour the icon returns to when the pointer leaves.
 */
using Game.Context;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.Localization.Components;
using Utils;

namespace Game.Hints
{
    public class HintCategoryItem : MonoBehaviour
    {
        [SerializeField] private GameObject highlight;
        [SerializeField] private TextMeshProUGUI categoryIcon;
        [SerializeField] private TextMeshProUGUI categoryText;
        [SerializeField] private LocalizeStringEvent categoryTextEvent; 
        [SerializeField] private TextButton categoryButton;

        public string HintId { get; private set; }
        
        /// <summary>
        /// Remembered so PointerExited keeps the highlighted colour instead of falling back to the
        /// surface colour.
        /// </summary>
        private bool highlighted;

        public void SetItem(string hintId, string iconCode, CachedLocalizedString text)
        {
            HintId = hintId;
            categoryIcon.text = iconCode;
            categoryTextEvent.SetTable(text.TableReference);
            categoryTextEvent.SetEntry(text.TableEntryReference);
            ClearHighlight();
        }

        public void PointerEntered()
        {
            categoryIcon.color = Ctx.Deps.Colors.HighlightedColor;
        }
        
        public void PointerExited()
        {
            categoryIcon.color = highlighted ? Ctx.Deps.Colors.HighlightedColor : Ctx.Deps.Colors.SurfaceContentColor;
        }

        /// <summary>
        /// Listeners accumulate, so calling this twice makes one click run both actions.
        /// </summary>
        public void SetAction(UnityEngine.Events.UnityAction action)
        {
            categoryButton.OnClick.AddListener(action);
        }

        public void Highlight()
        {
            highlighted = true;
            highlight.SetActiveWithCheck(true);
            categoryButton.Highlight();
            categoryIcon.color = Ctx.Deps.Colors.HighlightedColor;
        }
    
        public void ClearHighlight()
        {
            highlighted = false;
            highlight.SetActiveWithCheck(false);
            categoryButton.ClearHighlight();
            // Reuses the pointer-exit logic, which now sees highlighted as false and restores the
            // surface content colour.
            PointerExited();
        }
    }
}
