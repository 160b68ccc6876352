/*
 * Declares a single callback, OnSparseFixedUpdate, for objects that receive the game tick.
 */
namespace Game.Placeables
{
    public interface IGameTickReceiver
    {
        void OnSparseFixedUpdate();
    }
}
