// Stand-in for Facepunch.Steamworks (Steamworks): the client with one local offline user, no store, no overlay; see README.
using System;
using System.Threading.Tasks;

namespace Steamworks
{
    public static class SteamClient
    {
        private static readonly SteamId LocalUser = new SteamId(1);

        public static bool IsValid { get; private set; }

        // Offline: the user is known locally but not logged on to any server.
        public static bool IsLoggedOn => false;

        public static AppId AppId { get; private set; }

        public static string Name => Environment.UserName;

        public static SteamId SteamId => LocalUser;

        public static bool RestartAppIfNecessary(uint appid)
        {
            // No store client to relaunch through.
            return false;
        }

        public static void Init(uint appid, bool asyncCallbacks = true)
        {
            AppId = appid;
            IsValid = true;
        }

        public static void RunCallbacks()
        {
            // Events are raised right where the local action happens; nothing is queued.
        }

        public static void Shutdown()
        {
            IsValid = false;
        }
    }

    public static class SteamApps
    {
        // Ownership is never granted here.
        public static bool IsDlcInstalled(AppId appid)
        {
            return false;
        }
    }

    public static class SteamUser
    {
        // Offline: no ticket can be issued.
        public static Task<byte[]> RequestEncryptedAppTicketAsync(byte[] data = null)
        {
            return Task.FromResult<byte[]>(null);
        }
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled => false;
    }

    public static class SteamFriends
    {
        // Raised by the overlay, which never opens here.
        public static event Action<bool> OnGameOverlayActivated;

        public static void OpenGameInviteOverlay(SteamId lobby)
        {
        }

        public static void OpenUserOverlay(SteamId id, string type)
        {
        }

        public static void OpenWebOverlay(string url, bool modal = false)
        {
        }
    }
}
