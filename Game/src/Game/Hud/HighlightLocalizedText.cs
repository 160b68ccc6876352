using Game.Hud.Menu;
using TMPro;
using UnityEngine;
using Utils;

namespace Game.Hud {
	/// Component used for displaying highlighted text
	[RequireComponent(typeof(TextMeshProUGUI))]
	public class HighlightLocalizedText : MonoBehaviour {
		/// Optional assignment, uses getComponent call if not assigned
		[SerializeField, Tooltip("Optional assignment, uses getComponent call if not assigned")]
		TextMeshProUGUI cachedTextComponent;

		public string Text {
			get => textComponent.text;
			// Every assigned string passes through ReplaceHighlight, so the getter returns the
			// converted text, not the original.
			set => textComponent.text = StringUtils.ReplaceHighlight(value);
		}

		/// <summary>
		/// Looked up lazily, so the serialized field may be left empty.
		/// </summary>
		TextMeshProUGUI textComponent {
			get {
				if (cachedTextComponent == null) {
					cachedTextComponent = GetComponent<TextMeshProUGUI>();
				}

				return cachedTextComponent;
			}
		}
	}
}
