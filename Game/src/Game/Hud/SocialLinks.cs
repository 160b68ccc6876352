/*
 * Opens external web pages and Steam pages from HUD buttons. Most methods hand a fixed address to
 * OpenUrl. OpenUrl shows the page in the Steam overlay browser when the overlay is enabled, and
 * otherwise passes it to the operating system through Application.OpenURL. OpenDiscord,
 * OpenDiscordMapsShare, OpenTwitter, OpenUnityPrivacyPolicy and OpenTranslations call
 * Application.OpenURL directly, so they ignore the overlay. The class keeps no state, so its
 * methods can be called in any order.
 */
using Game.Context;
using Steamworks;
using Unity.Services.Analytics;
using UnityEngine;
using Utils;

namespace Game.Hud
{
    public class SocialLinks : MonoBehaviour, ISocialLinks
    {
        public void OpenDiscord()
        {
            Application.OpenURL("https://discord.gg/example-invite");
        }

        public void OpenDiscordMapsShare()
        {
            Application.OpenURL("https://discord.com/channels/000000000000000000/000000000000000000");
        }

        public void OpenTwitter()
        {
            Application.OpenURL("https://twitter.com/ExampleStudio");
        }

        public void OpenSteamPage()
        {
            OpenUrl("https://store.steampowered.com/app/1124180/Rail_Route/");
        }

        public void OpenSteamWorkshop()
        {
            OpenUrl("https://steamcommunity.com/app/1124180/workshop/");
        }

        public void OpenSteamWorkshop(ulong fileId)
        {
            // The file id is appended as its decimal text. The id is not checked before the page
            // is opened.
            OpenUrl("https://steamcommunity.com/sharedfiles/filedetails/?id=" + fileId);
        }

        public void OpenModIo(string url)
        {
            // A null or empty url falls back to a fixed library page instead of opening nothing.
            OpenUrl(string.IsNullOrEmpty(url) ? "https://mod.io/me/library" : url);
        }

        public void OpenSteamWorkshopInOverlay(ulong fileId)
        {
            OpenUrl("steam://url/CommunityFilePage/" + fileId);
        }

        public void OpenSteamWorkshopTerms()
        {
            OpenUrl("https://steamcommunity.com/sharedfiles/workshoplegalagreement");
        }

        public void OpenModIoTerms()
        {
            OpenUrl("https://mod.io/terms");
        }

        public void OpenUnityPrivacyPolicy()
        {
            // The privacy address is read from the analytics service at call time rather than
            // fixed here, so the service instance must be available.
            Application.OpenURL(AnalyticsService.Instance.PrivacyUrl);
        }

        public void OpenSteamProfilePage(SteamId steamId)
        {
            // With the overlay, the "steamid" dialog shows the profile inside the game. Without
            // it, the profile address is built from the id's text form and opened externally.
            if (SteamUtils.IsOverlayEnabled)
            {
                SteamFriends.OpenUserOverlay(steamId, "steamid");
            }
            else
            {
                Application.OpenURL($"https://steamcommunity.com/profiles/{steamId}");
            }
        }

        public void OpenUgcTerms()
        {
            OpenUrl("https://game-studio.example/license-agreement-for-user-generated-content");
        }

        public void OpenTranslations()
        {
            Application.OpenURL("https://translate.game-studio.example/");
        }

        public void OpenRailRoute()
        {
            OpenUrl("https://store.steampowered.com/app/1124180/Rail_Route/");
        }

        public void OpenRailRouteJozic()
        {
            OpenUrl("https://store.steampowered.com/app/1896900/Rail_Route_The_Story_of_Jozic/");
        }

        public void OpenUrl(string url)
        {
            // The overlay state is checked on every call, so a change in it takes effect on the
            // next link opened.
            if (SteamUtils.IsOverlayEnabled)
            {
                SteamFriends.OpenWebOverlay(url);
            }
            else
            {
                Application.OpenURL(url);
            }
        }

        public void OpenSoundtrackDlc()
        {
            OpenUrl("https://store.steampowered.com/app/2788780/Rail_Route__Soundtrack_and_Music_Player/");
        }

        public void OpenHappyPassengersDlc()
        {
            OpenUrl("https://store.steampowered.com/app/2943430/Rail_Route__Happy_Passengers/");
        }

        public void OpenEditorWiki()
        {
            OpenUrl("https://wiki.game-studio.example/doku.php?id=map_editor");
        }
    }
}
