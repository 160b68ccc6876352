/*
 * Tracks how many of each building item the player holds and which items have been added at least
 * once, raising the inventory-changed event after each change. A removal that brings a count to
 * zero deletes the item from both collections only in editor mode. Outside editor mode the zero
 * entry and its presence mark remain. The nested saved form captures both collections for
 * serialization and applies them back through Load.
 */
using System;
using System.Collections.Generic;
using Game.Building;
using Game.Context;
using Game.Controller;
using static Game.LevelStorage.LevelContent;
using UnityEngine;

namespace Game
{
    public class InventoryController : AbstractController, IInventoryController
    {
        private readonly Dictionary<IBuildingItem, int> inventory = new();
        /// <summary>
        /// Holds items added at least once since the last Clear or editor-mode removal; WasOnce
        /// reads it.
        /// </summary>
        private readonly ISet<IBuildingItem> presentOnce = new HashSet<IBuildingItem>();

        public InventoryState InventoryState => new(inventory);

        public void AddItem(IBuildingItem item, int amount)
        {
            if (inventory.ContainsKey(item))
            {
                inventory[item] += amount;
            }
            else
            {
                inventory.Add(item, amount);
                // Presence is recorded only on the first add; later adds just raise the count, so
                // adding 2 then 3 gives 5.
                presentOnce.Add(item);
            }

            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public void RemoveItem(IBuildingItem item, int amount)
        {
            // Unknown items and items already at zero are ignored, and no event is raised.
            if (!inventory.ContainsKey(item) || inventory[item] == 0)
            {
                return;
            }

            inventory[item] -= amount;
            // Outside editor mode the zero entry is kept, so GetAmountInInventory returns 0 and
            // WasOnce still returns true.
            if (inventory[item] == 0 && Deps.CurrentMode == GameMode.Editor)
            {
                presentOnce.Remove(item);
                inventory.Remove(item);
            }

            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public void Clear()
        {
            inventory.Clear();
            presentOnce.Clear();
            Ctx.Deps.EventManager.TriggerInventoryCountChanged();
        }

        public int GetAmountInInventory(IBuildingItem item)
        {
            if (!inventory.ContainsKey(item))
            {
                return 0;
            }

            return inventory[item];
        }

        public bool WasOnce(IBuildingItem buildingItem)
        {
            return presentOnce.Contains(buildingItem);
        }

        [Serializable]
        public class SavedInventoryController
        {
            public InventoryState inventoryState;
            public InventoryState presentOnce;
            private SavedInventoryController() { }

            public SavedInventoryController(InventoryController inventoryController)
            {
                // A null controller leaves both saved fields null.
                if (inventoryController == null)
                {
                    return;
                }

                inventoryState = inventoryController.InventoryState;
                presentOnce = new InventoryState(inventoryController.presentOnce);
            }

            public void Load(InventoryController inventoryController)
            {
                inventoryState.ApplyState(inventoryController);
                inventoryState.ApplyPresence(inventoryController.presentOnce);
            }
        }
    }
}
