/*
 * Notifies mods asynchronously when the controller context changes, and answers whether a DLC is
 * owned.
 */
using System.Threading.Tasks;
using static Game.ModController;

namespace Game
{
    public interface IModController
    {
        Task ContextChanged(Context.IControllers controllers);
        bool IsDlcOwned(Dlc dlc);
    }
}
