/*
 * Declares actions that open external pages: Discord, Twitter, the Steam store, workshop, profile
 * and overlay views, mod.io, terms pages, DLC pages and the editor wiki. Overloads take a workshop
 * file id, a Steam id or a URL.
 */
#nullable enable

using Steamworks;

namespace Game.Hud
{
    public interface ISocialLinks
    {
        void OpenDiscord();
        void OpenDiscordMapsShare();
        void OpenTwitter();

        void OpenSteamPage();

        void OpenSteamWorkshop();
        void OpenSteamWorkshop(ulong fileId);

        void OpenModIo(string url);
        void OpenSteamWorkshopInOverlay(ulong fileId);
        void OpenSteamWorkshopTerms();
        void OpenModIoTerms();
        void OpenSteamProfilePage(SteamId steamId);
        void OpenUgcTerms();

        void OpenRailRoute();

        /// <summary>
        /// Opens the Rail Route Lanrivik page.
        /// </summary>
        void OpenRailRouteJozic();
        
        void OpenUrl(string url);

        void OpenSoundtrackDlc();
        void OpenHappyPassengersDlc();
        void OpenEditorWiki();
    }
}
