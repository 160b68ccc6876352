using Game.Hud;
using TMPro;
using UnityEngine;

namespace Game.Board
{
    /// <summary>
    /// The title label shown over a board connection (track, auto block, tunnel portal, stub): a
    /// standard text, replaced by the hover text while the pointer is over it.
    /// </summary>
    public class TitlePanel : MonoBehaviour, Tag, IFocusable
    {
        [SerializeField] private TextMeshProUGUI text;

        public BoxCollider2D BoxCollider;

        private string standardLabel;
        private string onHoverLabel;
        private bool hovered;

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void SetText(string standardLabel, string onHoverLabel = null)
        {
            this.standardLabel = standardLabel;
            this.onHoverLabel = onHoverLabel;
            RefreshText();
        }

        public void Hide()
        {
            hovered = false;
            gameObject.SetActive(false);
        }

        public void OnPointerEnter()
        {
            hovered = true;
            RefreshText();
        }

        public void OnPointerExit()
        {
            hovered = false;
            RefreshText();
        }

        private void RefreshText()
        {
            if (text != null)
            {
                text.text = hovered && onHoverLabel != null ? onHoverLabel : standardLabel;
            }
        }

        public Bounds GetBounds()
        {
            return BoxCollider != null ? BoxCollider.bounds : new Bounds(transform.position, Vector3.zero);
        }
    }
}
