/*
 * Holds the shunting command placeables for one shunting queue, produced by a
 * ShuntingCommandPlaceableFactory starting from an optional semaphore. Each Refresh destroys the
 * previous items and rebuilds the list before calling base.Refresh. Each rebuilt item is flagged
 * for the linear queue view. CommandQueueView reads CommandPlaceables to place them. Destroy tears
 * down the items as well as the placeable.
 */
using System.Collections.Generic;
using Game.Building.StablingSensor;
using Game.Placeables;
using Game.Placeables.Items;
using Game.Railroad;
using Game.Shunting;
using Game.Train;
using UnityEngine;

namespace Game.FocusViews.StablingSensor
{
    public class CommandQueuePlaceable : AddressablePlaceable, IAutoPositionPlaceable
    {
        /// <summary>
        /// The same list instance is reused; holders of a reference see its contents replaced on
        /// each Refresh.
        /// </summary>
        public readonly List<IShuntingCommandPlaceable> CommandPlaceables = new List<IShuntingCommandPlaceable>();
        private readonly Semaphore startingPoint;
        private readonly ShuntingCommandPlaceableFactory model;

        public override bool UsingCanvas => true;
        public Vector3 PlacingPosition { get; }

        public CommandQueuePlaceable(ShuntingQueue shuntingQueue, Semaphore startingPoint = null)
            : base("Assets/Prefabs/Placeables/Focus Views/Stabling Sensor/Stabling Sensor Command Queue View.prefab")
        {
            this.startingPoint = startingPoint;
            this.model = new ShuntingCommandPlaceableFactory(shuntingQueue);
        }

        public override void Refresh()
        {
            this.CreateCommandPlaceableList();
            base.Refresh();
        }

        private void CreateCommandPlaceableList()
        {
            this.DestroyCommandPlaceables();
            foreach (var placeable in this.model.QueuedPlaceables(this.startingPoint))
            {
                placeable.InLinearQueueView = true;
                this.CommandPlaceables.Add(placeable);
            }
        }
        
        /// <summary>
        /// Each item is destroyed before the list is cleared, so no destroyed placeable stays
        /// referenced.
        /// </summary>
        private void DestroyCommandPlaceables()
        {
            foreach (var placeable in this.CommandPlaceables)
            {
                placeable.Destroy();
            }
            this.CommandPlaceables.Clear();
        }
        
        public override void Destroy()
        {
            this.DestroyCommandPlaceables();
            base.Destroy();
        }
    }
}
