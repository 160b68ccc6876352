/*
 * Placeable that carries one intermission duration for a timeline and loads its view prefab from a
 * fixed addressable path.
 */
using System;
using UnityEngine;

namespace Game.Placeables.Items {
    public class TimelineIntermissionPlaceable : AddressablePlaceable, IAutoPositionPlaceable {
        public TimeSpan Intermission { get; }

        public Vector3 PlacingPosition { get; }

        public TimelineIntermissionPlaceable(TimeSpan intermission)
            : base("Assets/Prefabs/UI/Board/Timeline Intermission View.prefab") {
            Intermission = intermission;
        }
    }
}
