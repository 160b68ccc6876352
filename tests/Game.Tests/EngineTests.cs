// What the engine does under the jobs (colliders that only touch, colliders that start to overlap): a route out of a
// platform, a visit that earns money, a collision that ends the game; each on prague started afresh from the new-game
// page (story off).
using System;
using System.Linq;
using Game.Context;
using Game.Railroad;
using Multiplayer.Commands.Game.Trains;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class EngineTests
    {
        private readonly GameFixture game;

        public EngineTests(GameFixture game)
        {
            this.game = game;
        }

        // The platform track 26,32-31,32 and the track beyond signal 31:32 only share that end point: a train on the
        // platform does not block the route out, which the signal offers to Bubny's platform and sets.
        [Fact]
        public void RouteOutOfDejvicePlatformAtSignal31_32()
        {
            game.Run(() =>
            {
                NewGame();
                Train.Train train = AcceptAtDejvice(t => t.ScheduledVisits[1].Station.Name == "Bubny");
                Semaphore signal = Signal(31, 32);
                IRoutingController routing = Ctx.Deps.RoutingController;

                routing.NodeSelectedForRoute(signal);
                Track bubny = routing.GetPossibleDestinations().OfType<Track>().FirstOrDefault(t => t.EndPointGridPoints.Contains(new Vector2(47, 32)));
                Assert.NotNull(bubny);
                Assert.True(routing.NodeSelectedForRoute(bubny));
                Assert.Equal(bubny, signal.CurrentRouteTo);
                Assert.Equal(Node.State.Allocated, signal.PathToNextSemaphore().OfType<Track>().First().AllocationState);
                Assert.Equal(signal, train.HeadsTowards);
            });
        }

        // A train accepted at Dejvice, routed out at 31:32, runs to its terminus Bubny; when it has done there the
        // wallet gains the visit's reward.
        [Fact]
        public void VisitAtTerminusEarnsMoney()
        {
            game.Run(() =>
            {
                NewGame();
                Train.Train train = AcceptAtDejvice(t => t.ScheduledVisits.Count == 2 && t.LastScheduled.Station.Name == "Bubny");
                IRoutingController routing = Ctx.Deps.RoutingController;
                routing.NodeSelectedForRoute(Signal(31, 32));
                Assert.True(routing.NodeSelectedForRoute(routing.GetPossibleDestinations().OfType<Track>().First(t => t.EndPointGridPoints.Contains(new Vector2(47, 32)))));
                Score.Wallet wallet = Ctx.Deps.GameControllers.Wallet;
                long money = wallet.MoneyAmount;

                Ctx.Deps.GameControllers.TimeController.Time25();
                Assert.True(GameFixture.Frames(() => wallet.MoneyAmount != money, 3000), "no reward");
                Ctx.Deps.GameControllers.TimeController.TimeNormal();
                Assert.Equal("Bubny", train.LastVisited.Station.Name);
                Assert.InRange(wallet.MoneyAmount - money, 1, train.ContractLeg.PaymentPerTrainActual);
            });
        }

        // Signalling safety off: a train at Bubny (in from its east sink, heading west) sent west at 47:32 and one at
        // Dejvice sent east at 31:32 over the junction at 43:32 set towards Bubny's platform meet on the main line; their
        // vehicles' colliders start to overlap, the game is over and the crash is recorded. With no save of the game the
        // game-over modal offers its restart button, which starts prague again; after a save it offers its load-last-save
        // button, which loads that save.
        [Fact]
        public void HeadOnTrainsCrashAndEndTheGame()
        {
            game.Run(() =>
            {
                NewGame();
                Crash(false);
                Assert.True(Ctx.Deps.AchievementController.IsAchievementUnlocked(Achievements.AchievementController.AchievementIdentifier.TrainCrash));
                ClickGameOver("restartButton", "loadLastSaveButton");
                Assert.False(Ctx.Deps.GameControllers.TimeController.Stopped);
                Assert.Equal("prague", Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
                Assert.DoesNotContain(Ctx.Deps.TrainRepository.Trains, t => t.OnBoard);

                GameFixture.StartLevel();
                Ctx.Deps.GameController.SaveGame("before the crash");
                Assert.True(GameFixture.Frames(() => !Ctx.Deps.GameController.Saving, 600));
                Crash(true);
                ClickGameOver("loadLastSaveButton", "restartButton");
                Assert.Equal("prague", Ctx.Deps.GameController.LoadedSave.LevelUuid);
                NewGame();
            });
        }

        // An incident's one-shot notification (the severe weather banner) is not cleared by anything: it closes itself.
        [Fact]
        public void IncidentOneShotNotificationClosesItself()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                var panels = Ctx.Deps.UI.InfoPanelsController;
                Maintenance.Incidents.IncidentNotifier.ShowOneShot("Severe weather", "one-shot banner", null);
                Assert.Contains(panels.GetInfoPanelModels<Hud.InGame.InfoPanel.Variants.NotificationInfoPanelModel>(), m => m.NotificationText == "one-shot banner");
                Assert.True(GameFixture.Frames(() => !panels.GetInfoPanelModels<Hud.InGame.InfoPanel.Variants.NotificationInfoPanelModel>().Any(m => m.NotificationText == "one-shot banner"), 3000), "still shown");
            });
        }

        // The game autosaves a game it replaces and at each cycle: a game with no save is one whose saves the player
        // deleted.
        private void Crash(bool keepSaves)
        {
            Assert.False(Ctx.Deps.InterfaceController.SignallingSafety);
            var time = Ctx.Deps.GameControllers.TimeController;
            Train.Train east = AcceptAtDejvice(t => t.ScheduledVisits[1].Station.Name == "Bubny");
            Train.Train west = Accept(t => t.FirstScheduled.Station.Name == "Bubny" && t.ScheduledVisits[1].Station.Name == "Dejvice", 47, 32);
            Assert.Equal(Signal(47, 32), west.HeadsTowards);
            Switch junction = (Switch)Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:43:32");
            if (!junction.Connected.Any(c => c.EndPointGridPoints.Contains(new Vector2(47, 32))))
            {
                junction.BoardSwitch.OnPrimaryAction();
            }
            Assert.Contains(junction.Connected, c => c.EndPointGridPoints.Contains(new Vector2(47, 32)));
            string crash = null;
            IEventManager.TrainCrashedHandler crashed = (a, b) => crash = a + "," + b;
            Ctx.Deps.EventManager.TrainCrashed += crashed;
            try
            {
                Signal(47, 32).BoardSemaphore.OnPrimaryAction();
                time.Time25();
                Assert.True(GameFixture.Frames(() => west.CurrentSpeed > 0, 3000));
                foreach (Level.StorageController.SaveFile save in Ctx.Deps.StorageController.GetSaves().Where(s => s.LevelUuid == "prague" && !keepSaves).ToList())
                {
                    Ctx.Deps.StorageController.DeleteSave(save);
                }
                Signal(31, 32).BoardSemaphore.OnPrimaryAction();
                Assert.True(GameFixture.Frames(() => crash != null, 3000), "no crash");
            }
            finally
            {
                Ctx.Deps.EventManager.TrainCrashed -= crashed;
            }
            Assert.Equal(new[] { east.ReportingNumber, west.ReportingNumber }.OrderBy(n => n), crash.Split(',').OrderBy(n => n));
            Assert.True(time.Stopped);
        }

        // The game-over modal, once shown, offers the one button and not the other; clicking it loads a game.
        private static void ClickGameOver(string shown, string hidden)
        {
            Hud.Modals.GameOverModal modal = null;
            Assert.True(GameFixture.Frames(() => (modal = UnityEngine.Object.FindObjectOfType<Hud.Modals.GameOverModal>())?.IsShown() == true, 600));
            UIElements.NormalButton button = MenuTests.Get<UIElements.NormalButton>(modal, shown);
            Console.WriteLine($"DEBUG shown {button.gameObject.activeSelf} hidden {MenuTests.Get<UIElements.NormalButton>(modal, hidden).gameObject.activeSelf} saves {string.Join(";", Ctx.Deps.StorageController.GetSaves().Select(s => s.FileName))}");
            Assert.True(button.gameObject.activeSelf);
            Assert.False(MenuTests.Get<UIElements.NormalButton>(modal, hidden).gameObject.activeSelf);
            Console.WriteLine($"DEBUG state {button.ButtonState} interactable {button.Interactable}");
            button.OnPointerClick(null);
            Console.WriteLine($"DEBUG after state {button.ButtonState} loaded {Ctx.Deps.GameController.Loaded}");
            Assert.True(GameFixture.Frames(() => !Ctx.Deps.GameController.Loaded, 600));
            Assert.True(GameFixture.Frames(() => Ctx.Deps.GameController.Loaded, 3000));
        }

        // prague started again as the new-game page starts it, the story off; time runs at normal speed.
        private static void NewGame()
        {
            GameFixture.StartLevel();
            Level.IMapSettings settings = new Level.MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
            Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, settings);
            Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
            GameFixture.StartLevel();
        }

        // The first timetable train at Dejvice that the condition picks, accepted (as its waiting icon does) onto the
        // platform track that ends at signal 31:32.
        private static Train.Train AcceptAtDejvice(Func<Train.Train, bool> pick)
        {
            return Accept(t => t.FirstScheduled.Station.Name == "Dejvice" && pick(t), 31, 32);
        }

        private static Train.Train Accept(Func<Train.Train, bool> pick, int x, int y)
        {
            var spawn = Ctx.Deps.GameControllers.TrainSpawnController;
            Ctx.Deps.GameControllers.TimeController.Time25();
            Assert.True(GameFixture.Frames(() => spawn.WaitingTrains.Any(pick), 6000), "no train came");
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
            Train.Train train = spawn.WaitingTrains.First(pick);
            Track platform = train.FirstScheduled.Station.Tracks.Values.First(t => t != null && t.EndPointGridPoints.Contains(new Vector2(x, y)));
            Ctx.Deps.CommandController.SendCommand(new AcceptTrainCommand { Train = train, Track = platform });
            Assert.True(train.OnBoard);
            return train;
        }

        private static Semaphore Signal(int x, int y)
        {
            return Ctx.Deps.NodeRepository.GetSemaphores().First(s => s.GridPoint == new Vector2(x, y));
        }
    }
}
