/*
 * Positions, rotates and ticks the shunting circuit's board object relative to its semaphore, and
 * saves and loads it. Interlink gives the model its board object, and the sparse fixed update
 * drives the circuit's tick retries. The saved form stores the model's own snapshot together with
 * the placing position.
 */
using System;
using Game.Context;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.Building.ShuntingCircuit
{
	public class ShuntingCircuitPlaceable : BuildablePlaceable<Game.Building.ShuntingCircuit.ShuntingCircuit>, IGameTickReceiver
	{
		/// <summary>
		/// The circuit sits back from the semaphore's scaled point, against the semaphore's grid
		/// direction, by 96 / 2.5 = 38.4 units.
		/// </summary>
		public override Vector3 PlacingPosition => GameBoard.ScalePoint(ShuntingCircuit.GridPoint, 0.5f) 
		                                           - (Vector3) ShuntingCircuit.Semaphore.GridDirection.AsVector.normalized * 96 / 2.5f;
		
		/// <summary>
		/// An azimuth of 90 gives no rotation. A missing azimuth counts as 0 and gives a 90 degree
		/// rotation.
		/// </summary>
		public Quaternion Rotation => Quaternion.Euler(new Vector3(0, 0, 90 - ShuntingCircuit.Semaphore.GridDirection.GetAzimuth().GetValueOrDefault()));
		public bool IsConfigurationValid => ShuntingCircuit.IsConfigurationValid;
		/// <summary>
		/// False while the semaphore's board object is a ghost or hidden, which stops the board
		/// circuit from following it.
		/// </summary>
		public bool FollowSignal => !(ShuntingCircuit.Semaphore.BoardSemaphore.State == VisualState.Ghost ||
		                              ShuntingCircuit.Semaphore.BoardSemaphore.State == VisualState.Hidden);
        
		public ShuntingCircuit ShuntingCircuit => modelObject;
		
		public ShuntingCircuitPlaceable(string uuid, Game.Building.ShuntingCircuit.ShuntingCircuit modelObject) : base(uuid, modelObject, "Assets/Prefabs/Shunting Circuit Prefab.prefab") { }

		public override string Name { get; }

		protected override void Interlink()
		{
			base.Interlink();
			// Links the model to its board object, so the model's BoardObject, upkeep text
			// position and bulldozing can reach it.
			modelObject.BoardShuntingCircuit = BoardPlaceable as Game.Building.ShuntingCircuit.BoardShuntingCircuit;
		}

		public override void ConfigureAction()
		{
			
		}

		public override void PlaceObject(GameObject ghostObject, Vector3 position, bool inBuildMode = true)
		{
			base.PlaceObject(ghostObject, position, inBuildMode);
			// The ghost gets the same rotation as the placed object, so it matches the semaphore's
			// direction while building.
			ghostObject.transform.rotation = Rotation;
		}

		public void OnSparseFixedUpdate()
		{
			ShuntingCircuit?.OnNextTick();
		}

		public override SavedPlaceableState GetSavedState() => new SavedShuntingCircuitPlaceable(this);
		
		[Serializable]
		public class SavedShuntingCircuitPlaceable : AddressablePlaceable.SavedAddressablePlaceable
		{
			private ShuntingCircuit.SavedShuntingCircuit shuntingCircuit;
			
			private SavedShuntingCircuitPlaceable() {}

			public SavedShuntingCircuitPlaceable(ShuntingCircuitPlaceable shuntingCircuitPlaceable): base(shuntingCircuitPlaceable)
			{
				shuntingCircuit = new ShuntingCircuit.SavedShuntingCircuit(shuntingCircuitPlaceable.ShuntingCircuit);
				// Overwrites the position with the one derived from the semaphore.
				Position = shuntingCircuitPlaceable.PlacingPosition;
			}
			
			public override IPlaceable Load()
			{
				base.Load();
				ShuntingCircuit loadedShuntingCircuit = shuntingCircuit.Load();
				return new ShuntingCircuitPlaceable(uuid, loadedShuntingCircuit);
			}
		}
	}
}
