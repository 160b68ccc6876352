/*
 * Builds one child sprite renderer for each vehicle snapshot in a train sprite placeable. All of
 * them share one copy of the material, made for this view.
 */
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.FocusViews.Placeables {
	public class TrainSpriteView : BoardPlaceable {
		[SerializeField]
		private Material spriteMaterial;
		
		private Material materialInstance;
		public override void SetPlaceable(IPlaceable placeable) {
			// The copy is made before any early return, so Destroy always has one to release.
			// Because it is shared, one property change such as _Alpha, which starts at 1, reaches
			// every vehicle.
			materialInstance = new Material(spriteMaterial);
			
			materialInstance.SetFloat(Shader.PropertyToID("_Alpha"), 1); //Initialize Alpha 

			base.SetPlaceable(placeable);
			var trainSpritePlaceable = ((TrainSpritePlaceable) placeable);

			if (trainSpritePlaceable.BoardVehiclePlaceables.Count == 0) {
				return;
			}
			
			foreach (var boardVehiclePlaceable in trainSpritePlaceable.BoardVehiclePlaceables) {
				var vehicleObject = new GameObject("Vehicle", typeof(SpriteRenderer));
				vehicleObject.transform.SetParent(transform);
				vehicleObject.transform.localScale = Vector3.one;
				// Snapshot positions and rotations are world values, so they are applied after
				// parenting.
				vehicleObject.transform.SetPositionAndRotation(boardVehiclePlaceable.Position, boardVehiclePlaceable.Rotation);
				var vehicleSpriteRenderer = vehicleObject.GetComponent<SpriteRenderer>();
				// Sliced mode lets the renderer take the snapshot's size.
				vehicleSpriteRenderer.drawMode = SpriteDrawMode.Sliced;
				vehicleSpriteRenderer.sprite = boardVehiclePlaceable.Sprite;
				vehicleSpriteRenderer.color = boardVehiclePlaceable.SpriteColor;
				vehicleSpriteRenderer.size = boardVehiclePlaceable.Size;
				vehicleSpriteRenderer.sharedMaterial = materialInstance;
				vehicleSpriteRenderer.sortingOrder = 280;
			}
		}
		
		public override void Destroy() {
			Object.Destroy(materialInstance);
			base.Destroy();
		}
	}
}
