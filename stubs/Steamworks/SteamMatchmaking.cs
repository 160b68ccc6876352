// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data): lobbies, which need the Steam servers, so none is ever created; see README.
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamMatchmaking
    {
        public static Task<Lobby?> CreateLobbyAsync(int maxMembers = 100)
        {
            return Task.FromResult<Lobby?>(null);
        }
    }
}

namespace Steamworks.Data
{
    public struct Lobby
    {
        public SteamId Id { get; }

        public void Leave()
        {
        }
    }
}
