/*
 * Handles buying station platforms (tracks assigned as platforms) and autoblocks. BuyController is
 * the scene component that holds the localized messages, the buy sound and the buy-mode flag, and
 * it forwards the work to a Buying instance created in Awake. Buying owns the sets of bought
 * stations and autoblocks and decides eligibility, price and labels for each connection; it then
 * charges the wallet, activates the connection and raises events. Entering buy mode dims the board
 * and tags every connection that is unbought and for sale; leaving it deselects all nodes and
 * hides the station signs it enabled. SavedBuyController saves bought stations and on load
 * rebuilds bought autoblocks from whichever ones are active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Game.Board;
using Game.Context;
using Game.Controller;
using Game.Hud;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using Utils;

namespace Game
{
    public class BuyController : AbstractController
    {
        public Buying Buying;
        public CachedLocalizedString LsInsufficientFunds;
        public CachedLocalizedString LsAutoRoutingResearchNotUnlocked;
        public CachedLocalizedString LsStationCountResearchNotUnlocked;
        public CachedLocalizedString LsBuyFor;
        public CachedLocalizedString LsAutoblockLockedByResearch;
        public CachedLocalizedString LsBuyDisabledByStory;
        public CachedLocalizedString LsBuyDisabled;
        public EventReference buySound;
        
        /// <summary>
        /// Forwards to Buying. Reading gives null while Buying is null, and in that case writes are
        /// dropped.
        /// </summary>
        private HashSet<Station> boughtStations { 
            get => this.Buying?.boughtStations;
            set { if (this.Buying != null) this.Buying.boughtStations = value; }
        }
        private HashSet<AutoBlock> boughtAutoBlocks {
            get => this.Buying?.boughtAutoBlocks;
            set { if (this.Buying != null) this.Buying.boughtAutoBlocks = value; }
        }
        
        /// <summary>
        /// Exposes the live set held by Buying, not a copy.
        /// </summary>
        public ISet<Station> BoughStations => boughtStations;

        private TypeToBuy typeToBuy;
        public bool InBuyMode; 

        public enum TypeToBuy
        {
            Platform
        }

        [Serializable]
        public class SavedBuyController
        {
            /// <summary>
            /// Only stations are saved, because Load derives bought autoblocks from their Active
            /// flag.
            /// </summary>
            private readonly List<SavedStationReference> boughtStations;

            private SavedBuyController()
            {
            }

            public SavedBuyController(BuyController buyController)
            {
                boughtStations = buyController.boughtStations.Select(station => new SavedStationReference(station)).ToList();
            }

            public void Load(BuyController buyController)
            {
                // Load replaces both sets outright instead of merging into them.
                buyController.boughtStations = new HashSet<Station>(
                    boughtStations.Select(saved => saved.Load())
                );
                // restore bought autoblocks
                buyController.boughtAutoBlocks = new HashSet<AutoBlock>(
                    Ctx.Deps.NodeRepository.GetAutoBlocks().Where(autoBlock => autoBlock.Active)
                );
            }
        }

        protected override void Awake()
        {
            base.Awake();
            InitBuying();
        }

        public void InitBuying()
        {
            Buying = new Buying(this);
        }

        private void OnEnable()
        {
            // Requests each message once on enable. The autoblock message gets the Autoblock
            // research title as its format argument.
            LsInsufficientFunds.GetLocalizedString();
            LsAutoRoutingResearchNotUnlocked.GetLocalizedString(new object[] { Deps.ResearchController.GetResearchItem(ResearchController.Research.Autoblock).Title });
            LsStationCountResearchNotUnlocked.GetLocalizedString();
            LsBuyFor.GetLocalizedString();
        }

        public void Clear()
        {
            boughtStations.Clear();
            boughtAutoBlocks.Clear();
            InBuyMode = false;
        }

        public void SwitchToBuyMode()
        {
            // ghost the whole board
            Deps.FocusViewController.SetMaterialsAlpha(FocusViewController.AlphaWhenFocus);

            InBuyMode = true;
            // Platform is the only TypeToBuy, so entering buy mode always shows platform tags.
            switch (typeToBuy)
            {
                case TypeToBuy.Platform :
                    Buying.DisplayPlatformsForBuying();
                    break;
            }
        }

        public void SwitchFromBuyMode()
        {
            Deps.FocusViewController.SetMaterialsAlpha(1f);

            InBuyMode = false;
            // Deselecting every node with a board object clears the buy tags and endpoint
            // highlights left from buy mode, and DisableSigns hides the station signs enabled for
            // it.
            Deps.NodeRepository.GetNodes().ForEach(node => { if (node.BoardNode != null) node.BoardNode.Deselect(); });
            Buying.DisableSigns();
        }

        public void BuyNode(Node node, bool performCheck = true)
        {
            Buying.BuyNode(node, performCheck);
        }

        public void SetTypeToBuy(TypeToBuy typeToBuy)
        {
            // Leaving buy mode first clears the old display, so the new type starts from a clean
            // board.
            SwitchFromBuyMode();
            this.typeToBuy = typeToBuy;
            SwitchToBuyMode();
        }

        /// <summary>
        /// Looks up the station by name and the track by number, then buys it without the
        /// eligibility check and without charging the wallet. The track is returned even when it
        /// was already active and nothing was bought.
        /// </summary>
        public Track BuyStationTrack(string stationName, int trackNr)
        {
            Track track = Ctx.Deps.StationRepository.GetStationByName(stationName).Tracks[trackNr];
            BuyNode(track, false);
            return track;
        }

        public Track BuyStationTrackForFree(Track track)
        {
            // Skips the wallet charge and the buy sound, and does not refresh the buy-mode
            // display.
            Buying.BuyStationTrack(track, false, false);
            return track;
        }

        public void BuyStationTracksForFree(Station station)
        {
            // Each track of the station is bought for free through the global BuyController
            // instance.
            foreach (Track track in station.Tracks.Values)
            {
                Ctx.Deps.GameControllers.BuyController.BuyStationTrackForFree(track);
            }
        }
    }

    public class Buying
    {
        private readonly BuyController parent;
        /// <summary>
        /// Holds the station signs that DisplayPlatformsForBuying turned on, so they can be turned
        /// off again later.
        /// </summary>
        private readonly List<StationSign> possibleSigns = new();

        public HashSet<Station> boughtStations = new();
        public HashSet<AutoBlock> boughtAutoBlocks = new();

        public Buying(BuyController parent)
        {
            this.parent = parent;
        }
        
        /// <summary>
        /// Signs from an earlier pass are switched off before recomputing. Connections blocked only
        /// by research, station limit or funds still show a price tag with the reason as the detail
        /// line, while already-bought and not-for-sale connections are deselected.
        /// </summary>
        public void DisplayPlatformsForBuying()
        {
            possibleSigns.ForEach(sign => sign.SignEnabled = false);
            possibleSigns.Clear();
            
            Ctx.Deps.NodeRepository.GetNodes().OfType<Connection>().ForEach(connection =>
            {
                ConnectionBuyingAbility connectionBuyingAbility = ConnectionBuyingAbilityCheck(connection);

                switch(connection){
                    // Autoblocks locked by research get a tooltip saying so, and all other
                    // autoblocks have their tooltip text cleared.
                    case AutoBlock autoBlock:
                        if (connectionBuyingAbility == ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED)
                        {
                            autoBlock.BoardAutoBlock.Tooltip.DynamicLocalizedText = parent.LsAutoblockLockedByResearch;
                        }
                        else
                        {
                            autoBlock.BoardAutoBlock.Tooltip.DynamicLocalizedText = null;
                        }
                        break;  
                }
                    
                switch (connectionBuyingAbility)
                {
                    case ConnectionBuyingAbility.OK:
                    case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
                    case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
                    case ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS:
                        // The ",0" alignment adds no padding, so a price of 1200 shows as "$1200".
                        var labelToShow = $"${ConnectionBuyPrice(connection),0}";
                        connection.BoardConnection.DisplayBuyingPossible(labelToShow, ConnectionBuyingDetailLabel(connection));
                        PossibleToBuyEndpoints(connection);
                        // The SignEnabled check makes sure each station's sign is turned on and
                        // added to possibleSigns only once, even when the station has several
                        // buyable tracks.
                        if (connection is Track {IsAssignedAsPlatform: true} track
                            && track.Platform.Station.StationSign != null && !track.Platform.Station.StationSign.SignEnabled)
                        {
                            track.Platform.Station.StationSign.SignEnabled = true;
                            possibleSigns.Add(track.Platform.Station.StationSign);
                        }

                        break;
                    case ConnectionBuyingAbility.NOK_NOT_FOR_SALE:
                    case ConnectionBuyingAbility.NOK_ALREADY_BOUGHT:
                        connection.BoardNode.Deselect();
                        break;
                    default:
                        // Raised only for a ConnectionBuyingAbility value the switch does not
                        // name.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }
        
        /// <summary>
        /// Refreshes only the label of a single connection. Unlike the full display, it leaves
        /// endpoints, signs and selection as they are, and it skips connections without a board
        /// object.
        /// </summary>
        public void RefreshConnectionBuyTag(Connection connection)
        {
            var connectionBuyingAbility = ConnectionBuyingAbilityCheck(connection);

            switch (connectionBuyingAbility)
            {
                case ConnectionBuyingAbility.OK:
                case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
                case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
                case ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS:
                    var labelToShow = $"${ConnectionBuyPrice(connection),0}";
                    connection.BoardConnection?.DisplayBuyingPossible(labelToShow, ConnectionBuyingDetailLabel(connection));
                    break;
                case ConnectionBuyingAbility.NOK_NOT_FOR_SALE:
                case ConnectionBuyingAbility.NOK_ALREADY_BOUGHT:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            
        }

        private static void PossibleToBuyEndpoints(Connection connection)
        {
            connection.EndPoints.Where(point => point != null && point.BoardNode != null).ForEach(point =>
            {
                point.BoardNode.PossibleToBuy();
            });
        }

        public enum ConnectionBuyingAbility
        {
            OK,
            NOK_NOT_FOR_SALE,
            NOK_ALREADY_BOUGHT,
            NOK_EXCEEDS_RESEARCHED_STATION_COUNT,
            NOK_AUTOROUTING_NOT_RESEARCHED,
            NOK_INSUFFICIENT_FUNDS
        }

        /// <summary>
        /// The checks run in a fixed order, and the first failure wins: null or Sink, then already
        /// active, then the platform and station-limit test, then autoblock research, then funds.
        /// For example, with a researched station count of 2 and two stations already bought, a
        /// track of a third station returns the station-limit result, while another track of a
        /// station already owned passes that test.
        /// </summary>
        public ConnectionBuyingAbility ConnectionBuyingAbilityCheck(Connection connection)
        {
            if (connection == null) return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
            if (connection is Sink) return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
            if (connection.Active) return ConnectionBuyingAbility.NOK_ALREADY_BOUGHT;
            if (connection is Track track)
            {
                if (!track.IsAssignedAsPlatform) return ConnectionBuyingAbility.NOK_NOT_FOR_SALE;
                var researchedStationCount = parent.Deps.ResearchController.ResearchedValue(ResearchController.Research.StationCount);
                if (!boughtStations.Contains(track.Platform.Station) && researchedStationCount <= boughtStations.Count)
                {
                    return ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT;
                }
            }

            if (connection is AutoBlock autoBlock)
            {
                if (!parent.Deps.ResearchController.HasResearched(ResearchController.Research.Autoblock))
                {
                   return ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED;
                }
            }

            var connectionBuyPrice = ConnectionBuyPrice(connection);

            // A lack of money blocks the purchase only when the wallet does not allow negative
            // spending.
            if (parent.Deps.GameControllers.Wallet.MoneyAmount < connectionBuyPrice
                && ! parent.Deps.GameControllers.Wallet.AllowNegativeSpending)
            {
                return ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS;
            }
            return ConnectionBuyingAbility.OK;
        }
        
        /// <summary>
        /// The platform price depends only on how many stations are already bought, so every
        /// platform track is tagged with the same next-station price. Any connection that is
        /// neither a platform track nor an autoblock throws.
        /// </summary>
        private int ConnectionBuyPrice(Connection connection)
        {
            if (connection is Track {IsAssignedAsPlatform: true} track)
            {
                return CryptoCurrencyWallet.NextStationCost(boughtStations.Count);
            }

            if (connection is AutoBlock autoBlock)
            {
                return CryptoCurrencyWallet.ConnectionBuyPrice(connection);
            }
            
            throw new ArgumentException("neither station track nor autoblock: " + connection);
        }

        /// <summary>
        /// Runs the eligibility check again to pick the detail text. Already-bought and
        /// not-for-sale connections get null.
        /// </summary>
        private string ConnectionBuyingDetailLabel(Connection connection ) {
            switch (this.ConnectionBuyingAbilityCheck(connection))
            {
                case ConnectionBuyingAbility.OK: {
                    // there is a constraint, cannot buy
                    if (Ctx.Deps.ConstructionController.BuildingConstraint != null)
                    {
                        if (Ctx.Deps.StoryController?.ActiveChapter == null)
                        {
                            return parent.LsBuyDisabled.GetLocalizedString();
                        }
                        return parent.LsBuyDisabledByStory.GetLocalizedString();
                    }

                    // The "0" format prints the price as a whole number, for example "Buy for
                    // $1200".
                    return $"{parent.LsBuyFor.GetLocalizedString()} ${ConnectionBuyPrice(connection):0}";
                }
                case ConnectionBuyingAbility.NOK_ALREADY_BOUGHT:
                    return null;
                case ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT:
                    return parent.LsStationCountResearchNotUnlocked.GetLocalizedString();
                case ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED:
                    return parent.LsAutoRoutingResearchNotUnlocked.GetLocalizedString();
                case ConnectionBuyingAbility.NOK_INSUFFICIENT_FUNDS:
                    return parent.LsInsufficientFunds.GetLocalizedString();
                case ConnectionBuyingAbility.NOK_NOT_FOR_SALE:
                    return null;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void BuyNode(Node node, bool performCheck)
        {
            // return if not possible to buy
            var connection = node as Connection;
            if (performCheck)
            {
                var connectionBuyingAbility = ConnectionBuyingAbilityCheck(connection);
                // Failures caused by research open the upgrades menu. The station-limit case also
                // raises StationLimitReached and shows the next StationCount research item above
                // the current researched value.
                if (connectionBuyingAbility == ConnectionBuyingAbility.NOK_AUTOROUTING_NOT_RESEARCHED)
                {
                    parent.Deps.MenuController.ShowSystemUpgrades(
                        parent.Deps.ResearchController.GetResearchItem(ResearchController.Research.Autoblock)
                    );
                }
                else if (connectionBuyingAbility == ConnectionBuyingAbility.NOK_EXCEEDS_RESEARCHED_STATION_COUNT)
                {
                    parent.Deps.EventManager.TriggerStationLimitReached();
                    parent.Deps.MenuController.ShowSystemUpgrades(
                        parent.Deps.ResearchController.GetNextResearchItem(ResearchController.Research.StationCount,
                            parent.Deps.ResearchController.ResearchedValue(ResearchController.Research.StationCount)
                        )
                    );
                }
                if (connectionBuyingAbility != ConnectionBuyingAbility.OK) return;
                // With checks on, an active building constraint also stops the purchase even when
                // the connection itself is buyable.
                if (Ctx.Deps.ConstructionController.BuildingConstraint != null) return;
            }

            // Only inactive tracks whose platform has a station, and only inactive autoblocks, are
            // bought. The tags are then recomputed if buy mode is still on.
            if (node is Track { Active: false, Platform: { Station: not null } } track) BuyStationTrack(track, performCheck);
            if (node is AutoBlock { Active: false} autoBlock) BuyAutoBlock(autoBlock, performCheck);
            if (parent.InBuyMode) DisplayPlatformsForBuying();
        }

        private void BuyAutoBlock(AutoBlock autoBlock, bool performChecks = true)
        {
            // The wallet is charged only when checks are on, and a refused charge aborts before
            // any state changes.
            if (performChecks && !parent.Deps.GameControllers.Wallet.BuyAutoBlock(autoBlock)) return;
            DeselectEndpoints(autoBlock);
            autoBlock.Active = true; 
            this.boughtAutoBlocks.Add(autoBlock);
            
            if (!parent.buySound.IsNull)
            {
                // The sound plays at the board object's position, or at the current interaction
                // point when there is no board object.
                RuntimeManager.PlayOneShot(parent.buySound, autoBlock.BoardObject?.Position ?? Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
            }
            Ctx.Deps.EventManager.TriggerOnAutoblockBought(autoBlock);
        }

        public void BuyStationTrack(Track track, bool performChecks = true, bool withBuySound = true)
        {
            // The wallet charge is based on the number of stations bought before this purchase.
            if (performChecks && !parent.Deps.GameControllers.Wallet.BuyStation(boughtStations.Count)) return;
            // The unlocking animation plays only while the station is still inactive.
            if (!track.Platform.Station.Active && track.Platform.Station.StationSign is not null)
            {
                track.Platform.Station.StationSign.PlayUnlockingAnimation();
            }
            DeselectEndpoints(track);
            
            track.Active = true; 
            // The sign is dropped from possibleSigns so that DisableSigns will not switch it off
            // again. boughtStations is a set, so a second track of the same station does not
            // increase the count.
            this.possibleSigns.Remove(track.Platform.Station.StationSign);
            this.boughtStations.Add(track.Platform.Station);
            if (!parent.buySound.IsNull & withBuySound)
            {
                RuntimeManager.PlayOneShot(parent.buySound, track.BoardObject?.Position ?? Ctx.Deps.InputController.GetInteractionPositionInWorldPoint());
            }
            Ctx.Deps.EventManager.TriggerOnPlatformBought(track);
        }

        private static void DeselectEndpoints(Connection connection)
        {
            connection.EndPoints.Where(point => point != null && point.BoardNode != null).ForEach(point =>
            {
                point.BoardNode.Deselect();
            });
        }
        
        public void DisableSigns()
        {
            possibleSigns.ForEach(sign => sign.SignEnabled = false);
            possibleSigns.Clear();
        }
    }
}
