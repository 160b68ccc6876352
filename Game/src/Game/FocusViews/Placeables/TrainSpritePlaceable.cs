/*
 * Takes a snapshot of a train's board vehicles, with each one's sprite, colour, world position,
 * rotation, size and material. A train sprite view can then draw a still copy of the train in a
 * focus view.
 */
using System;
using System.Collections.Generic;
using Game.Board;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Train;
using UnityEngine;
using UnityEngine.Serialization;

namespace Game.FocusViews.Placeables {
	public class TrainSpritePlaceable : AddressablePlaceable, IAutoPositionPlaceable, IFocusViewCollisionStaticPlaceable {
		[field: SerializeField] public List<BoardVehiclePlaceable> BoardVehiclePlaceables { get; private set; } = new List<BoardVehiclePlaceable>();
		public Vector3 PlacingPosition { get; }

		public TrainSpritePlaceable(Train.Train train, Color? color = null) : this() {
			// A train whose BoardTrain tests false gives an empty snapshot at the default
			// position.
			if (!train.BoardTrain) {
				return;
			}
			
			PlacingPosition = train.BoardTrain.transform.position;
			BoardVehiclePlaceables.Clear();
			foreach (var vehicle in train.BoardTrain.boardVehicles) {
				var prototype = vehicle.Prototype;
				// Locomotives use their first locomotive sprite, passenger cars their first
				// passenger sprite, and every other vehicle its first cargo sprite.
				var sprite = prototype is Locomotive ? vehicle.SpriteLoco[0] : prototype switch {
						PassengerCar => vehicle.SpritePassenger[0],
						_ => vehicle.SpriteCargo[0]
				};
				// A given colour replaces every vehicle's own sprite colour.
				BoardVehiclePlaceables.Add(new BoardVehiclePlaceable(sprite, color ?? vehicle.SpriteRenderer.color, vehicle.transform.position, vehicle.transform.rotation, vehicle.SpriteRenderer.size, vehicle.MaterialNormal));
			}
		}
		
		private TrainSpritePlaceable() : base("Assets/Prefabs/Placeables/Focus Views/Train Sprite View.prefab") {
		}

		[Serializable]
		public struct BoardVehiclePlaceable{
			public Sprite Sprite;
			public Color SpriteColor;
			public Vector3 Position;
			public Quaternion Rotation;
			public Vector2 Size;
			public Material Material;
			public BoardVehiclePlaceable(Sprite sprite, Color spriteColor, Vector3 position, Quaternion rotation, Vector2 size, Material material){
				Sprite = sprite;
				SpriteColor = spriteColor;
				Position = position;
				Rotation = rotation;
				Size = size;
				Material = material;
			}
		}
	}
}
