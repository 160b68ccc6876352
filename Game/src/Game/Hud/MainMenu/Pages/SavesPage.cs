/*
 * Main-menu page listing the saves of one map. ShowForMap stores the map, start settings and back
 * target, and must run before ShowPage, which fills the map item, name, tooltip and save list from
 * them.
 */
using System.Collections;
using Game.Level;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Hud.MainMenu.Pages {
	public class SavesPage : MenuPage {
		[Header("UI Elements")]
		[SerializeField]
		private MapItem mapItem;

		[SerializeField]
		private TextMeshProUGUI mapName;

		[SerializeField]
		private Tooltip mapNameTooltip;

		[SerializeField]
		private MapListSaves savesList;

		private LevelDefinition shownMap;
		private IMapSettings startSettings;

		private bool backGoesToMapDetail;

		public void ShowForMap(LevelDefinition levelDefinition, IMapSettings startSettings, bool backGoesToMapDetail) {
			this.backGoesToMapDetail = backGoesToMapDetail;

			shownMap = levelDefinition;
			this.startSettings = startSettings;
		}

		public override void ShowPage() {
			base.ShowPage();
			
			mapItem.SetItem(shownMap, false);

			mapName.text = mapNameTooltip.Text = shownMap.Name;

			StartCoroutine(RefreshMapNameTooltip());
			savesList.ShowForMap(shownMap, startSettings);
		}

		protected IEnumerator RefreshMapNameTooltip() {
			// Overflow is known only after the text has been laid out, so the tooltip waits until
			// the end of the frame and is enabled only when the name is cut off.
			yield return new WaitForEndOfFrame();
			mapNameTooltip.enabled = mapName.isTextOverflowing;
		}

		public void BackClicked() {
			// If the save delete button selected don't go back
			if(EventSystem.current.currentSelectedGameObject != null && savesList.AnySaveActionSelected())
				return;
			
			// Back returns to the map detail page with the same start settings when opened from
			// there; otherwise it closes the overlay.
			if(backGoesToMapDetail)
				Deps.MenuController.GameMenu.ShowMapDetail(shownMap, startSettings: startSettings);
			else
				Deps.MenuController.GameMenu.CloseOverlayPage();
		}
	}
}
