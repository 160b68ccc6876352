// The player's jobs on the shared booted game, driven through the controllers the way the game's UI and commands
// call them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Railroad;
using Mirror;
using Multiplayer.Commands;
using Multiplayer.Commands.Game;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class JobTests
    {
        private readonly GameFixture game;

        public JobTests(GameFixture game)
        {
            this.game = game;
        }

        // On an Economy level start the EndlessHints mod registers its hints; the DLC hint stays out,
        // as the DLC is not owned.
        [Fact]
        public void EndlessHintsRegisteredOnEconomyLevelStart()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                List<Type> hints = Ctx.Deps.GameControllers.HintsController.Hints.Select(h => h.GetType()).ToList();
                Assert.Contains(typeof(Mods.EndlessHints.Hints.WelcomeHint), hints);
                Assert.Contains(typeof(Mods.EndlessHints.Hints.ContractHint), hints);
                Assert.Contains(typeof(Mods.EndlessHints.Hints.ExperiencePointsHint), hints);
                Assert.False(Ctx.Deps.ModController.IsDlcOwned(ModController.Dlc.HappyPassengers));
                Assert.DoesNotContain(typeof(Mods.EndlessHints.Hints.HappyPassengersDLCHint), hints);
            });
        }

        // Once the level runs, a timetable train comes due and waits at its station (no auto-accept); the
        // waiting icon's accept command puts it onto a free platform track of that station.
        [Fact]
        public void TimetableTrainComesAndIsAccepted()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                var spawn = Ctx.Deps.GameControllers.TrainSpawnController;
                Ctx.Deps.GameControllers.TimeController.Time25();
                Assert.True(GameFixture.Frames(() => spawn.WaitingTrains.Count > 0, 20000), "no train came");
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                Train.Train waiting = spawn.WaitingTrains[0];
                Assert.False(waiting.OnBoard);
                Track track = waiting.FirstScheduled.Station.Tracks.Values.First(t => t != null && t.Platform != null && waiting.CanBeAcceptedOntoAllocation(t.AllocationState));
                Ctx.Deps.CommandController.SendCommand(new Multiplayer.Commands.Game.Trains.AcceptTrainCommand { Train = waiting, Track = track });
                Assert.True(waiting.OnBoard);
                Assert.Contains(waiting, spawn.TrainsOnBoard);
                Assert.DoesNotContain(waiting, spawn.WaitingTrains);
                Assert.NotEqual(Node.State.Free, track.AllocationState);
            });
        }

        // Clicking an acting signal and then one of its offered destinations sets a route: the path's nodes are
        // allocated and the signal routes to it; deleting the path frees them again.
        [Fact]
        public void RouteFromSignalAllocatesPath()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                IRoutingController routing = Ctx.Deps.RoutingController;
                Semaphore signal = Ctx.Deps.NodeRepository.GetSemaphores().First(s => s.Active && s.IsActing && s.PathToNextSemaphore().All(n => n.AllocationState == Node.State.Free)
                    && Ctx.Deps.Interlocking.GetPossibleDestinations(s, false).Any());
                routing.NodeSelectedForRoute(signal);
                Connection destination = routing.GetPossibleDestinations().OfType<Connection>().First();
                Assert.True(routing.NodeSelectedForRoute(destination));
                Assert.Equal(destination, signal.CurrentRouteTo);
                List<Node> route = signal.PathToNextSemaphore();
                Assert.All(route.OfType<Track>(), n => Assert.Equal(Node.State.Allocated, n.AllocationState));

                routing.DeletePathFromSemaphore(signal);
                Assert.All(route.OfType<Track>(), n => Assert.Equal(Node.State.Free, n.AllocationState));
            });
        }

        // Accepting an offered contract (its board icon, then its detail's accept button) schedules its trains in
        // the timetable; rejecting it takes them out.
        [Fact]
        public void AcceptedContractSchedulesTrains()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                IContractController contracts = Ctx.Deps.ContractController;
                Contract.Contract offered = contracts.CloneContract(contracts.Contracts.First(c => c.IsActive));
                Assert.True(contracts.AddContract(offered));
                Assert.Contains(offered, contracts.OfferedContracts);
                Assert.DoesNotContain(Ctx.Deps.Timetable.GetScheduledTrainsNoCopy(), t => t.ContractLeg?.Contract == offered);

                // Offered at a conductor office, as the game offers one: its icon on the board.
                _ = Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.ConductorOffice.ConductorOfficeOfferedContractsPlaceable>().First().AddOfferedContract(offered);
                Assert.True(GameFixture.Frames(() => Ctx.Deps.PlaceableController.GetPlaceablesOfType<GameIcons.OfferedContract.OfferedContractIconPlaceable>().Any(p => Equals(p.Contract, offered)), 100));
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<GameIcons.OfferedContract.OfferedContractIconPlaceable>().Single(p => Equals(p.Contract, offered)).OnPointerClick();
                GameFixture.Frames(5);
                Hud.InGame.InfoPanel.Variants.ContractDetailModel detail = Ctx.Deps.UI.InfoPanelsController.GetInfoPanelModels<Hud.InGame.InfoPanel.Variants.ContractDetailModel>().Single(m => Equals(m.Contract, offered));
                Ctx.Deps.UI.InfoPanelsController.GetInfoPanel<Hud.InGame.InfoPanel.Variants.ContractDetailView>(detail).AcceptButton
                    .OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
                Assert.True(offered.IsActive);
                Assert.Contains(Ctx.Deps.Timetable.GetScheduledTrainsNoCopy(), t => t.ContractLeg?.Contract == offered);

                contracts.Reject(offered);
                Assert.DoesNotContain(Ctx.Deps.Timetable.GetScheduledTrainsNoCopy(), t => t.ContractLeg?.Contract == offered);
            });
        }

        // The unlock command pays a system upgrade from the wallet's research points; without enough points it
        // is refused and nothing changes.
        [Fact]
        public void ResearchIsPaidFromResearchPoints()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Score.Wallet wallet = Ctx.Deps.GameControllers.Wallet;
                ResearchController.ResearchItem item = Ctx.Deps.ResearchController.ResearchItems.First(i =>
                    !i.Researched && !i.Locked && i.PrimaryPointsNeeded > 0 && i.SecondaryPointsNeeded == 0 && i.TertiaryPointsNeeded == 0
                    && Ctx.Deps.ResearchController.GetUpgradeRequiredForUnlock(i) == null && Ctx.Deps.ResearchController.IsAvailable(i));
                wallet.AddResearchPointsPrimary(item.PrimaryPointsNeeded - 1 - wallet.ResearchPointsPrimary);
                Ctx.Deps.CommandController.SendCommand(new UnlockUpgradeCommand { ResearchItem = item });
                Assert.False(item.Researched);
                Assert.Equal(item.PrimaryPointsNeeded - 1, wallet.ResearchPointsPrimary);

                wallet.AddResearchPointsPrimary(3);
                Ctx.Deps.CommandController.SendCommand(new UnlockUpgradeCommand { ResearchItem = item });
                Assert.True(item.Researched);
                Assert.Equal(2, wallet.ResearchPointsPrimary);
            });
        }

        // A game command in its envelope, written and read by the serializers GeneratedNetworkCode registers,
        // comes back as the same command.
        [Fact]
        public void CommandEnvelopeRoundTrip()
        {
            game.Run(() =>
            {
                ResearchController.ResearchItem item = Ctx.Deps.ResearchController.ResearchItems.Last();
                NetworkWriter writer = new NetworkWriter();
                writer.Write(new CommandEnvelope { Id = "c1", Tick = 42, Command = new UnlockUpgradeCommand { ResearchItem = item } });
                CommandEnvelope read = new NetworkReader(writer.ToArraySegment()).Read<CommandEnvelope>();
                read.DeserializeCommand();
                Assert.Equal(("c1", 42L, false), (read.Id, read.Tick, read.Revoked));
                Assert.Same(item, Assert.IsType<UnlockUpgradeCommand>(read.Command).ResearchItem);
            });
        }

        // In build mode the manual signal item, pointed at the middle of a free plain track, builds a signal there
        // and the network gains a node.
        [Fact]
        public void BuildSignalOnTrack()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Building.ConstructionController construction = (Building.ConstructionController)Ctx.Deps.ConstructionController;
                Track track = Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().Where(t => t.Active && !t.IsAssignedAsPlatform && t.AllocationState == Node.State.Free)
                    .OrderByDescending(t => Vector2.Distance(t.EndPointGridPoints[0], t.EndPointGridPoints[1])).First();
                Vector2 middle = Vector2.Lerp(track.EndPointGridPoints[0], track.EndPointGridPoints[1], 0.5f);
                int nodes = Ctx.Deps.NodeRepository.GetNodes().Count;
                int exceptions = game.Exceptions.Count;

                construction.EnterConstructionMode();
                var builder = construction.ActivateBuildingOf(Ctx.Deps.BuildingItemRepository.GetItem<Building.Signal.ManualSignalItem>());
                Assert.True(GameFixture.Frames(() => builder.IsCompletedSuccessfully, 60));
                construction.OnPointerMovedTo(new Vector3(Mathf.Round(middle.x) * 96f, Mathf.Round(middle.y) * 96f, 0f));
                construction.ExecutePrimaryAction();
                GameFixture.Frames(5);
                construction.ExitConstructionMode();
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                GameFixture.Frames(5);
                Assert.Empty(game.Exceptions.Skip(exceptions));
                Assert.True(Ctx.Deps.NodeRepository.GetNodes().Count > nodes);
                Assert.Contains(Ctx.Deps.NodeRepository.GetSemaphores(), s => Vector2.Distance(s.GridPoint, new Vector2(Mathf.Round(middle.x), Mathf.Round(middle.y))) < 0.01f);
            });
        }

        // A save is written to <persistentDataPath>/saves, listed, and loading it brings back the level with the
        // same trains. A save that needs the Happy Passengers DLC is refused while the DLC is not owned.
        [Fact]
        public void SaveListAndLoadRestoresTheLevel()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                IGameController gameController = Ctx.Deps.GameController;
                List<string> trains = Ctx.Deps.TrainRepository.Trains.Select(t => t.ReportingNumber).OrderBy(n => n).ToList();
                string name = gameController.SaveGame("tests");
                Assert.True(GameFixture.Frames(() => !gameController.Saving, 600));
                Assert.True(File.Exists(System.IO.Path.Combine(game.Data, "saves", name + ".mp.lz4")));
                StorageController.SaveFile save = Ctx.Deps.StorageController.GetSaves().First(s => s.FileName == name);

                Level.Level running = Ctx.Deps.LevelController.CurrentLevel;
                Ctx.Deps.SceneController.LoadSavedGame(save);
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel != running && gameController.Loaded, 3000));
                Assert.Equal("prague", Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
                Assert.Equal(trains, Ctx.Deps.TrainRepository.Trains.Select(t => t.ReportingNumber).OrderBy(n => n).ToList());

                // The save is written in the background: the setting stays until it is done.
                Ctx.Deps.LevelController.StartSettings.HappyPassengersEnabled = true;
                string dlcSave = gameController.SaveGame("dlc");
                Assert.True(GameFixture.Frames(() => !gameController.Saving, 600));
                Ctx.Deps.LevelController.StartSettings.HappyPassengersEnabled = false;
                int before = game.Exceptions.Count;
                Ctx.Deps.SceneController.LoadSavedGame(Ctx.Deps.StorageController.GetSaves().First(s => s.FileName == dlcSave));
                GameFixture.Frames(300);
                Assert.Contains(game.Exceptions.Skip(before), e => e.Contains(nameof(LevelController.JailbreakAttemptException)));

                IMapSettings settings = new DefaultSettings();
                Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague"), settings);
                // A saved map started with default settings keeps the ones it was saved with: the load itself is waited for.
                Assert.True(GameFixture.Frames(() => !gameController.Loaded, 600));
                Assert.True(GameFixture.Frames(() => gameController.Loaded, 3000));
            });
        }
    }
}
