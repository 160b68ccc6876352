/*
 * Describes a marker drawn over a shunting circuit on the board, with its rotation, position and a
 * colour chosen by whether it is a warning.
 */
using Game.Building;
using Game.Context;
using Game.Placeables;
using Game.Placeables.Items;
using UnityEngine;

namespace Game.FocusViews.Placeables.ShuntingQueue
{
    public class ShuntingCircuitPlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {

        private readonly Color? color;
        
        public Vector3 PlacingPosition { get; }
        public Color Color { get; }
        public Quaternion Rotation { get; }
        public bool ShowMissingTooltip { get; }

        /// <summary>
        /// Reads the sprite rotation from the model's board object and places the marker 2 units
        /// along Vector3.back from that object. A warning switches the colour to the critical
        /// colour and enables the missing tooltip.
        /// </summary>
        public ShuntingCircuitPlaceable(IModelObject modelObject, bool warning = false) : this ()
        {
            var shuntingCircuit = modelObject.BoardObject as ILodSpriteHolder;
            ShowMissingTooltip = warning;
            Rotation = shuntingCircuit.SpriteRotation;
            PlacingPosition = modelObject.BoardObject.Position + Vector3.back * 2;
            Color = warning ? Ctx.Deps.Colors.ContentCriticalColor : Ctx.Deps.Colors.DefaultColor;
        }
        
        /// <summary>
        /// Supplies the prefab address; the public constructor chains here before filling in the
        /// values.
        /// </summary>
        private ShuntingCircuitPlaceable() : base("Assets/Prefabs/Placeables/Focus Views/Shunting Queue/Missing Shunting Circuit View.prefab")
        {
        }
    }
}
