/*
 * A model object exposing its board object, names, inventory flag and saved data; its name can be
 * set after loading.
 */
using Game.Railroad;

namespace Game.Building
{
    public interface IModelObject
    {
        bool BuiltFromInventory { get; set; }
        IBoardObject BoardObject { get; }
        string Name { get; }
        string FriendlyName { get; }
        ISavedModelObjectData GetSavedModelObjectData();
        void SetNameAfterLoad(string name);
    }
}
