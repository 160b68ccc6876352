/*
 * Shows a sort-direction glyph in a list header. OnEnable gives the parent's TextMeshProUGUI a
 * 20-unit left margin, and OnDisable sets all its margins back to zero; both do nothing when the
 * parent has no such component. Default, Ascending and Descending only swap the glyph shown in
 * Icon.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud
{
    //add or remove margin to the header label when using a sorting icon
    public class SortingIcon : MonoBehaviour
    {
        private const string DefaultIcon = "\uF0DC";
        private const string OrderAscIcon = "\uF0DE";
        private const string OrderDescIcon = "\uF0DD";

        public TextMeshProUGUI Icon;

        private void OnEnable()
        {
            var tm = transform.parent.GetComponent<TextMeshProUGUI>();
            if (tm == null)
            {
                return;
            }

            tm.margin = new Vector4(20f, 0f, 0f, 0f);
        }

        private void OnDisable()
        {
            var tm = transform.parent.GetComponent<TextMeshProUGUI>();
            if (tm == null)
            {
                return;
            }

            // All four margins are zeroed, not only the left one, so any other margin set on the
            // label is replaced too.
            tm.margin = new Vector4(0f, 0f, 0f, 0f);
        }

        public void Default()
        {
            Icon.text = DefaultIcon;
        }

        public void Ascending()
        {
            Icon.text = OrderAscIcon;
        }

        public void Descending()
        {
            Icon.text = OrderDescIcon;
        }
    }
}
