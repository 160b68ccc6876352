/*
 * Level script that, on start, buys four station tracks, leaves buy mode, resets the maximum speed
 * of every track node and points the camera at the bought tracks. The wallet balance read first is
 * replaced by 100,000 for the purchases and handed back to InitWallet at the end, so every
 * purchase must stay between those two calls.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Game.Train;
using UnityEngine;

namespace Game.Level
{
    public class Washington : Level
    {
        public Washington()
        {
            LevelScript = new WashingtonScript();
        }

        private class WashingtonScript : LevelScript
        {
            protected override void Start()
            {
                // Read before the first InitWallet call so the same amount can be passed back to
                // InitWallet after the purchases.
                long cash = Ctx.Deps.GameControllers.Wallet.MoneyAmount;

                // Collects the node each purchase returns, for the camera focus.
                List<Node> nodesToFocus = new List<Node>();
                Ctx.Deps.GameControllers.Wallet.InitWallet(100_000);
                nodesToFocus.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Riverdale", 2));
                nodesToFocus.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Riverdale", 3));
                nodesToFocus.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("Benning", 2));
                nodesToFocus.Add(Ctx.Deps.GameControllers.BuyController.BuyStationTrack("East Market", 1));
                Ctx.Deps.GameControllers.BuyController.SwitchFromBuyMode();
                Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().ForEach(track => track.ResetMaxSpeed());
                Ctx.Deps.CameraController.FocusCameraToObjects(nodesToFocus, true, true, false);
                Ctx.Deps.GameControllers.Wallet.InitWallet(cash);
            }
        }
    }
}
