/*
 * Makes TextMeshPro link tags interactive. Each link's ID must parse as an integer, which is used
 * as an index into tooltips and links. Hovering a link enables its tooltip, clicking opens its
 * URL, and leaving the text or hovering plain text disables every tooltip.
 */
using Castle.Core.Internal;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.Elements {
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextTooltips : MonoBehaviour, IPointerMoveHandler, IPointerClickHandler, IPointerExitHandler {
        [SerializeField]
        private Tooltip[] tooltips;
       
        [SerializeReference]
        private string[] links;
        
        private TMP_Text text;
        
        private void Start() {
            text = GetComponent<TMP_Text>();
            DisableTooltips();
        }

        public void OnPointerMove(PointerEventData eventData) {
            int? id = LinkId(eventData);
            if (id == null) {
                DisableTooltips();
                return;
            }

            // Only the hovered tooltip is enabled here; moving straight from one link to another
            // leaves the earlier one enabled until the pointer leaves links entirely.
            tooltips[(int)id].enabled = true;
            tooltips[(int)id].OnPointerEnter(eventData);
        }

        public void OnPointerClick(PointerEventData eventData) {
            int? id = LinkId(eventData);
            if (id == null) {
                return;
            }

            // links may be shorter than tooltips; an index past its end, or an empty entry,
            // ignores the click.
            if (links.Length <= id) {
                return;
            }

            string link = links[(int)id];
            if (link.IsNullOrEmpty()) {
                return;
            }
            
            Application.OpenURL(link);
        }

        public void OnPointerExit(PointerEventData eventData) {
            DisableTooltips();
        }

        private void DisableTooltips() {
            foreach (Tooltip tooltip in tooltips) {
                if (tooltip.enabled) {
                    tooltip.enabled = false;
                }
            }
        }
        
        /// <summary>
        /// Returns null when no link is under the pointer or its ID is not an integer; a tag such
        /// as &lt;link="2"&gt; yields 2.
        /// </summary>
        private int? LinkId(PointerEventData eventData) {
            int linkIndex = TMP_TextUtilities.FindIntersectingLink(text, eventData.position, null); // If you are not in a Canvas using Screen Overlay, put your camera instead of null
            if (linkIndex == -1) {
                return null;
            }

            if (!int.TryParse(text.textInfo.linkInfo[linkIndex].GetLinkID(), out int id)) {
                return null;
            }

            return id;
        }
    }
}
