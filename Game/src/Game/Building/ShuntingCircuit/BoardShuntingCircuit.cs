/*
 * Keeps the circuit's board object on its semaphore every frame and shows a warning icon while the
 * circuit's configuration is invalid.
 */
using FMODUnity;
using Game.Context;
using Game.Board;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.ShuntingCircuit
{
	public class BoardShuntingCircuit : BuildableBoardPlaceable<Game.Building.ShuntingCircuit.ShuntingCircuit>
	{
		public ShuntingCircuitPlaceable ShuntingCircuitPlaceable => Placeable as ShuntingCircuitPlaceable;
		
		[SerializeField]
		private GameObject invalidConfigurationIcon;
		
		private void Update()
		{
			if (ShuntingCircuitPlaceable == null)
			{
				return;
			}

			// While the semaphore is shown as a ghost or is hidden, neither the position nor the
			// icon is updated.
			if (!ShuntingCircuitPlaceable.FollowSignal)
			{
				return;
			}
			
			transform.position = ShuntingCircuitPlaceable.PlacingPosition;
			transform.rotation = ShuntingCircuitPlaceable.Rotation;
			invalidConfigurationIcon.SetActiveWithCheck(!ShuntingCircuitPlaceable.IsConfigurationValid);
		}
	}
}
