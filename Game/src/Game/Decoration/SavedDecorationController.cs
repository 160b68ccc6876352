/*
 * Snapshot of every diamond under the controller's DiamondParent. Load passes Size - 1 because
 * PlaceDiamond adds one back, gives each diamond the default colour and a new random MaxSize, and
 * adds to existing diamonds without clearing them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Game.Decoration {
	[Serializable]
	public class SavedDecorationController {
		private readonly List<Diamond.SavedDiamond> savedDiamonds = new List<Diamond.SavedDiamond>();
		private SavedDecorationController() {}
		public SavedDecorationController(DecorationController controller) {
			controller.DiamondParent.GetComponentsInChildren<Diamond>().Select((Diamond diamond) => new Diamond.SavedDiamond(diamond))
				.ForEach(diamond => savedDiamonds.Add(diamond));
		}
		
		public void Load(DecorationController controller) {
			savedDiamonds.ForEach(savedDiamond => controller.PlaceDiamond(savedDiamond.Position, savedDiamond.Size-1));
		}
	}
}
