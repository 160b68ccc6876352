using System.Linq;
using Game.Context;
using Game.Contract;

namespace Multiplayer
{
    /// <summary>
    /// Contract editing state shared by the players: which contract each player edits and which
    /// custom blueprint each player instantiated (kept on <see cref="RailRoutePlayer"/>).
    /// </summary>
    public static class ContractEditingExtensions
    {
        public static bool IsCurrentlyEdited(this IContractController contractController, Contract contract)
        {
            return Ctx.Deps.RailRouteNetworkManager?.Players.Any(player => player.EditedContract == contract) ?? false;
        }

        public static Contract CurrentlyInstantiatedInstance(this IContractController contractController, Contract blueprint)
        {
            return Ctx.Deps.RailRouteNetworkManager?.Players
                .FirstOrDefault(player => player.InstantiatedBlueprint == blueprint && player.EditedContract != null)?.EditedContract;
        }
    }
}
