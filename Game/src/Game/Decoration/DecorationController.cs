/*
 * Scatters decorative diamonds around moving trains. Each frame, every train that is moving and
 * lies on the positive-x side may drop a diamond near itself, and a crowded spot grows an existing
 * diamond instead of adding another. All diamonds are children of DiamondParent. RefreshDiamonds
 * recolours them when settings change, Clear destroys them, and the save class reads them and
 * rebuilds them through the public PlaceDiamond.
 */
using System;
using Game.GameIcons;
using Game.GameIcons.CustomContract;
using Game.GameIcons.Demand;
using Game.GameIcons.OfferedContract;
using Game.Placeables;
using Game.Train;
using UnityEngine;

namespace Game.Decoration {
    public class DecorationController : Controller.AbstractController, IDecorationController {
		
		private readonly float MEAN_PLACEMENT_DISTANCE = 15000f;
		private const float PlacementOffsetUnit = 20f;
		public const int MaxSize = 7;
		
		public TrainSpawnController TrainSpawnController;
		
		public Transform DiamondParent;
		public Diamond DiamondPrefab;

		private int diamondsLayer;

        protected override void Awake() {
	        base.Awake();
	        diamondsLayer = LayerMask.GetMask("Diamonds");
        }
        /// <summary>
        /// Awake runs before OnEnable, so Deps is already filled here; unsubscribing in OnDisable
        /// stops a disabled controller from recolouring.
        /// </summary>
        private void OnEnable() {
	        Deps.EventManager.SettingsChanged += UpdateSettings;
        }
        private void OnDisable() {
	        Deps.EventManager.SettingsChanged -= UpdateSettings;
        }

		private void UpdateSettings()
		{
			RefreshDiamonds();
		}

		private void Update() {
			if (DiamondParent == null) {
				return;
			}
			foreach (Game.Train.Train train in TrainSpawnController.TrainsOnBoard) {
				if (train.CurrentSpeed>0 && train.BoardTrain != null && train.BoardTrain.transform.position.x > 0) {
					// The chance of placing is 1 - exp(-StepLength / 15000), so longer steps place
					// more often. For example, StepLength 1500 gives a skip probability of about
					// 0.905, which is roughly a 9.5% chance this frame.
					double skipProbability = Math.Exp(-(double)(train.StepLength / MEAN_PLACEMENT_DISTANCE));
					if (!(UnityEngine.Random.value < skipProbability)) {
						PlaceDiamond(train.BoardTrain.transform.position);
					}
				}
			}
		}

		/// <summary>
		/// sizeIndex is 0, 1 or 2, and spread is (4.5 - sizeIndex) * 20, which is 90, 70 or 50, so
		/// smaller diamonds scatter wider. Z lands between about 1.67 and 2.
		/// </summary>
		private void PlaceDiamond(Vector3 position) {
			int sizeIndex = UnityEngine.Random.Range(0, 3);
			float spread = (3.5f - (float)sizeIndex + 1f) * PlacementOffsetUnit;
			float offsetX = NextGaussianDouble() * spread;
			float offsetY = NextGaussianDouble() * spread;
			position = new Vector3(position.x + offsetX, position.y + offsetY, 2f - UnityEngine.Random.value / 3f);
			Collider2D[] nearbyDiamonds = Physics2D.OverlapCircleAll(position, PlacementOffsetUnit*6, diamondsLayer);
			// With five or more diamonds within 120 units, a random one grows to min(Size + 1, 7)
			// + 1, so Size 3 becomes 5. SetSize ignores the request if it exceeds that diamond's
			// MaxSize.
			if (nearbyDiamonds.Length > 4) {
				Collider2D randomCollider = nearbyDiamonds[UnityEngine.Random.Range(0, nearbyDiamonds.Length)];
				var diamond = randomCollider.GetComponentInParent<Diamond>();
				int newSize = ((diamond.Size + 1 >= MaxSize) ? MaxSize : diamond.Size + 1);
				diamond.SetSize(newSize+1);
				diamond.gameObject.transform.SetAsFirstSibling();
			} else {
				PlaceDiamond(position, sizeIndex);
			}
		}

		/// <summary>
		/// Size becomes index + 1 and is checked against the prefab's MaxSize, because the random
		/// MaxSize of 3 to 7 is assigned afterwards.
		/// </summary>
		public void PlaceDiamond(Vector3 position, int index) {
			Diamond diamond = Instantiate(DiamondPrefab, DiamondParent, false);
			diamond.transform.position = position;
			diamond.SetSize(index+1);
			diamond.SetFillColor(Deps.Colors.DiamondsDefaultColor);
			diamond.gameObject.isStatic = true;
			diamond.MaxSize = UnityEngine.Random.Range(3, 8);
		}

		public void RefreshDiamonds() {
			if (DiamondParent == null) {
				return;
			}
			Diamond[] componentsInChildren = DiamondParent.GetComponentsInChildren<Diamond>();
			foreach (Diamond diamond in componentsInChildren) {
				diamond.SetFillColor(Deps.Colors.DiamondsDefaultColor);
			}
		}

		/// <summary>
		/// Uses the Marsaglia polar method: it draws points in the square until one lies strictly
		/// inside the unit circle, then scales a to a standard normal value. The second normal
		/// value, from b, is discarded.
		/// </summary>
		private static float NextGaussianDouble() {
			double a;
			double b;
			double radiusSquared;
			do {
				a = 2.0 * UnityEngine.Random.value - 1.0;
				b = 2.0 * UnityEngine.Random.value - 1.0;
				radiusSquared = a * a + b * b;
			} while (radiusSquared >= 1.0);
			double scale = Math.Sqrt(-2.0 * Math.Log(radiusSquared) / radiusSquared);
			return (float)(a * scale);
		}

		/// <summary>
		/// Unity defers Destroy to the end of the frame, so these diamonds are still found by
		/// GetComponentsInChildren until then.
		/// </summary>
		public void Clear() {
			if (!(DiamondParent == null)) {
				DiamondParent.GetComponentsInChildren<Diamond>().ForEach(delegate(Diamond diamond)
				{
					UnityEngine.Object.Destroy(diamond.gameObject);
				});
			}
		}
	}
}
