/*
 * Renders one route-step chip: an ordinal, an icon chosen by step kind, and a tooltip with the
 * step's text. Bind stores the remove and hover callbacks that the chip forwards from clicks and
 * pointer events. OnDestroy drops those callbacks.
 */
using System;
using Game.Maintenance.Routes;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Components;

namespace Game.Hud.InGame.BottomBar.Variants
{
    public class ServiceRouteStepChipView : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Icon font glyphs, one per step kind.
        /// </summary>
        private const string GoToSignalGlyph = "\uE016";
        private const string ReverseGlyph = "\uF2F1";
        private const string ExitViaSinkGlyph = "\uF33E";
        private const string ReenterAtGlyph = "\uF090";

        [SerializeField] private TextMeshProUGUI ordinalLabel;
        [SerializeField] private TextMeshProUGUI iconGlyph;
        [SerializeField] private Tooltip iconTooltip;

        private Action onRemove;
        private Action onHoverStart;
        private Action onHoverEnd;

        public void Bind(int ordinal, EServiceRouteStepKind kind, string text, Action onRemove, Action onHoverStart, Action onHoverEnd)
        {
            this.onRemove = onRemove;
            this.onHoverStart = onHoverStart;
            this.onHoverEnd = onHoverEnd;

            SetText(ordinalLabel, $"{ordinal}.");
            // Any kind not listed, including go-to-signal, gets the go-to-signal glyph.
            SetText(iconGlyph, kind switch
            {
                EServiceRouteStepKind.Reverse => ReverseGlyph,
                EServiceRouteStepKind.ExitViaSink => ExitViaSinkGlyph,
                EServiceRouteStepKind.ReenterAt => ReenterAtGlyph,
                _ => GoToSignalGlyph
            });
            if (iconTooltip != null)
            {
                iconTooltip.TooltipText = text;
            }
        }

        /// <summary>
        /// Public so a button can call it; it runs the remove callback given to Bind.
        /// </summary>
        public void OnRemoveClicked()
        {
            onRemove?.Invoke();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            onHoverStart?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            onHoverEnd?.Invoke();
        }

        /// <summary>
        /// Drops the callbacks so a destroyed chip no longer holds the closures over the route
        /// placeable.
        /// </summary>
        private void OnDestroy()
        {
            onRemove = null;
            onHoverStart = null;
            onHoverEnd = null;
        }

        /// <summary>
        /// Disables any LocalizeStringEvent on the label first so that it can't replace the literal
        /// text. A missing label is skipped.
        /// </summary>
        private static void SetText(TextMeshProUGUI t, string s)
        {
            if (t == null) return;
            LocalizeStringEvent ls = t.GetComponent<LocalizeStringEvent>();
            if (ls != null) ls.enabled = false;
            t.text = s;
        }
    }
}
