/*
 * Declares selection for a placeable: a selected flag and id, plus select, deselect and click
 * callbacks.
 */
namespace Game.Placeables
{
    public interface ISelectablePlaceable
    {
        bool Selected { get; }
        string SelectedId { get; }
        void OnSelected();
        void OnDeselected();
        void Clicked();
    }
}
