/*
 * Opens the store or mod page chosen by a serialized enum when OpenLink is called.
 */
using System;
using Game.Context;
using UnityEngine;

namespace Game.Hud.Score
{
public class OpenLinkItem : MonoBehaviour
{
    private enum ShopType
    {
        Steam,
        ModIo,
        HappyPassengers
    }
    
    [SerializeField] private ShopType itemToOpen;

    public void OpenLink()
    {
        switch (itemToOpen)
        {
            case ShopType.Steam:
                Ctx.Deps.SocialLinks.OpenSteamWorkshop();
                break;
            case ShopType.ModIo:
                // When mod.io is disabled in player settings, the game menu switches to tab index
                // 3 instead of opening the page.
                if (PlayerSettings.GetModIoEnabled())
                {
                    Ctx.Deps.SocialLinks.OpenModIo("https://mod.io/g/rail-route");
                }
                else
                {
                    Ctx.Deps.MenuController.GameMenu.TabController.ShowTab(3); 
                }

                break;
            case ShopType.HappyPassengers:
                Ctx.Deps.SocialLinks.OpenHappyPassengersDlc();
                break;
            default:
                // Thrown for a serialized value outside the three shop types.
                throw new ArgumentOutOfRangeException();
        }
    }
}
}
