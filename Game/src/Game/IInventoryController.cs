/*
 * Tracks how many of each building item are held. AddItem and RemoveItem change the amounts,
 * GetAmountInInventory reads them, and InventoryState exposes the level-storage form.
 */
using Game.Building;
using Game.LevelStorage;

namespace Game
{
  public interface IInventoryController
  {
    void AddItem(IBuildingItem item, int amount);
    void RemoveItem(IBuildingItem item, int amount);
    void Clear();
    int GetAmountInInventory(IBuildingItem item);
    bool WasOnce(IBuildingItem buildingItem);
    LevelContent.InventoryState InventoryState { get; }
  }
}
