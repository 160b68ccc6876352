using System.Threading.Tasks;
using Game.Context;
using Utils;

namespace Game.Mod
{
    public interface IGameMod
    {
        /// <summary>
        /// Mod title that will be shown in the game UI.
        /// </summary>
        CachedLocalizedString Title { get; }

        /// <summary>
        /// Short description shown in the UI. Keep it concise and in English.
        /// </summary>
        CachedLocalizedString Description { get; }

        /// <summary>
        /// Called before the mod is enabled
        /// </summary>
        Task OnEnable();

        /// <summary>
        /// Called after the mod is disabled
        /// </summary>
        Task OnDisable();

        /// <summary>
        /// Called between MetaController.Initialization and before MetaState.Menu and InGame.Menu save is loaded or new save game created.
        /// </summary>
        /// <param name="dependencies">controlers available</param>
        Task OnContextChanged(IControllers dependencies);
    }
}
