// The rush hour (waves) job on the shared booted game: a map made in the editor, played through its waves.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Context;
using Game.Level;
using Game.Level.Waves;
using Game.LevelEditor;
using Game.Railroad;
using Game.Score;
using UnityEngine;
using Xunit;
using Path = System.IO.Path;

namespace Game.Tests
{
    [Collection("Game")]
    public class WavesTests
    {
        private readonly GameFixture game;

        public WavesTests(GameFixture game)
        {
            this.game = game;
        }

        // A timetable map of the player's own: Alpha and Beta, each with a platform (ending at a sink) on an eastbound
        // and on a westbound line, a train each way.
        private const string Map =
            "{\"GameVersion\":\"1.21.0\",\"Name\":\"Waves\",\"Uuid\":\"UUID\",\"MapAuthor\":\"\",\"InitialScore\":0,\"ContractsEnabled\":false,\"ConfirmEachContract\":true,\"SaveLoadPossible\":true,\"BuildingEnabled\":true,\"Endless\":false,\"HasInventory\":true,\"ScoringModel\":0,\"Favorited\":false,\"PerfectScore\":0,\"TrainEnterTimeout\":0.0,\"Difficulty\":0,\"Trains\":2,\"Stations\":2,\"TotalMinutes\":0.0,\"StoredAsSavedMap\":false}\n" +
            "                              \n" +
            " ~--A1-->------------>--B2--~ \n" +
            "    A                    B    \n" +
            " ~--A2--<------------<--B1--~ \n" +
            "                              \n" +
            "+++stations\n" +
            "A = Alpha | 1 0 | 0 0 0 6\n" +
            "B = Beta | 1 0 | 0 0 0 6\n" +
            "+++timetable\n" +
            "101 COMMUTER 120 LPPL X0 : A#1#08:00#1 B#2#08:06#1\n" +
            "102 COMMUTER 120 LPPL X0 : B#1#08:00#1 A#2#08:06#1\n";

        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        // The player's board clicks: a waiting train onto its station's platform 1 (the line leading away), and a
        // route from each free signal to its first destination.
        private static void Dispatch()
        {
            IRoutingController routing = Ctx.Deps.RoutingController;
            foreach (Train.Train train in Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.ToList())
            {
                routing.TrainSelectedForSpawn(train);
                routing.NodeSelectedForRoute(train.FirstScheduled.Station.Tracks[1]);
            }
            foreach (Semaphore signal in Ctx.Deps.NodeRepository.GetSemaphores().Where(s => s.Active && s.IsActing && s.CurrentRouteTo == null))
            {
                Connection destination = Ctx.Deps.Interlocking.GetPossibleDestinations(signal, false).FirstOrDefault();
                if (destination != null)
                {
                    routing.NodeSelectedForRoute(signal);
                    routing.NodeSelectedForRoute(destination);
                }
            }
        }

        private static VictoryScreenRushHour Screen => UnityEngine.Object.FindObjectOfType<VictoryScreenRushHour>();

        // The scoring model changed to rush hour (confirmed) and the waves set up through the editor's panels, the
        // map saved and started from its item on the maps menu's rush hour tab; wave 1 dispatched to its victory
        // screen, whose next-wave command starts wave 2; there a train left waiting past the map's timeout fails the
        // wave and the score is stored.
        [Fact]
        public void RushHourMapMadeInEditorPlaysWavesUntilATrainTimesOut()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                int exceptions = game.Exceptions.Count;
                bool playedBefore = PlayerSettings.HasPlayedWavesOfChaos();
                PlayerSettings.SetPlayedWavesOfChaos(true);
                string uuid = Guid.NewGuid().ToString();
                string dir = Path.Combine(game.Data, "community levels", uuid);
                Directory.CreateDirectory(dir);
                File.WriteAllText(Path.Combine(dir, "level.txt"), Map.Replace("UUID", uuid));
                var menu = Ctx.Deps.MenuController.GameMenu;
                var detail = Field<Hud.MainMenu.Pages.MapDetailPage>(menu, "mapDetailsPage");
                Ctx.Deps.MenuController.ShowMainMenu();
                menu.ShowMapDetail(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Community, uuid), new DefaultSettings());
                GameFixture.Frames(60);
                detail.EditMapClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.CurrentMode == GameMode.Editor && Ctx.Deps.EditorController.Loaded, 3000));
                // The opened map shows the editor's bottom panels, as a new empty grid does.
                Assert.True(Field<GameObject>(Ctx.Deps.EditorController, "editorBottomPanels").activeInHierarchy);

                EditorGameButtons buttons = Ctx.Deps.EditorController.EditorGameButtons;
                SettingsPanel settings = Field<SettingsPanel>(buttons, "settingsPanel");
                int mode = settings.ModeDropdown.value;
                settings.ModeDropdown.SetValueWithoutNotify(2);
                settings.OnModeChanged();
                GameFixture.Frames(30);
                UnityEngine.Object.FindObjectOfType<Hud.Modals.GenericModal>().FirstButtonClicked();
                Assert.Equal(ScoringModel.RushHour, Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.ScoringModel);
                for (int i = 0; i < 3; i++)
                {
                    settings.TrainEnterTimeoutDecreaseClicked();
                }
                buttons.ModeConfigurationClicked();
                GameFixture.Frames(30);
                var phases = Field<WaveOnsetPhasesList>(Field<LevelEditor.RushHour.WaveOnsetPhasesPanel>(buttons, "waveOnsetPhasesPanel"), "waveOnsetPhasesList");
                phases.NewEntryClicked();
                GameFixture.Frames(30);
                phases.GetComponentsInChildren<WaveOnsetPhasesItem>()[1].IntensityMinusClicked();
                buttons.SettingsClicked();
                GameFixture.Frames(5);
                settings.SaveClicked();
                Assert.True(GameFixture.Frames(() => !Ctx.Deps.EditorController.SavingInProgress, 3000));

                LevelDefinition map = Ctx.Deps.StorageController.GetLevelDefinitions(LevelCategory.Waves).Single(d => d.Uuid == uuid);
                Assert.Equal((TimeSpan.FromMinutes(2), 2), (map.TrainEnterTimeout.Value, Ctx.Deps.LevelController.CurrentLevel.RushHourConfiguration.waveOnsetPhases.Count));
                // Esc closes the open settings panel, the next Esc opens the main menu.
                Assert.True(settings.IsShown());
                var input = UnityEngine.Object.FindObjectOfType<InputControl.InputController>();
                MethodInfo esc = input.GetType().GetMethod("OnClosePanel", BindingFlags.Instance | BindingFlags.NonPublic);
                esc.Invoke(input, new object[] { default(UnityEngine.InputSystem.InputAction.CallbackContext) });
                GameFixture.Frames(5);
                Assert.False(settings.IsShown() || Ctx.Deps.MenuController.MainMenuShown);
                esc.Invoke(input, new object[] { default(UnityEngine.InputSystem.InputAction.CallbackContext) });
                Assert.True(GameFixture.Frames(() => Ctx.Deps.MenuController.MainMenuShown, 60));
                detail.BackClicked();
                GameFixture.Frames(60);
                GameFixture.MapItem(0, uuid).DetailsClicked();
                GameFixture.Frames(60);
                detail.NewGameClicked();
                GameFixture.Frames(60);
                var newGame = Field<Hud.MainMenu.Pages.NewGameSettingsPage>(menu, "newGameSettingsPage");
                Field<TMPro.TMP_InputField>(newGame, "seedInputField").text = "2a";
                newGame.SeedFieldChanged();
                newGame.NewGameClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid == uuid && Ctx.Deps.GameController.Loaded && !Ctx.Deps.MenuController.MainMenuShown, 3000));
                WavesLevel.WavesLevelScript waves = WavesLevel.CurrentScript;
                Assert.Equal(42, waves.TrafficGeneratorSeed);

                // Wave 1 runs from 08:00: its trains are dispatched until the wave's victory screen offers the next wave.
                Assert.True(GameFixture.Frames(() => Ctx.Deps.GameControllers.TimeController.CurrentTime >= WavesLevel.LevelStart, 600));
                Ctx.Deps.GameControllers.TimeController.Time25();
                for (int i = 0; i < 300 && Screen?.IsShown() != true; i++)
                {
                    Dispatch();
                    GameFixture.Frames(20);
                }
                Assert.True(Screen?.IsShown() == true, "no victory screen");
                Assert.True(Field<GameObject>(Screen, "startNextWaveButton").activeSelf);
                int score = Ctx.Deps.WavesScore.Score;
                Assert.True(score > 0);
                // The time-to-score floaters are sized by their chunk: 60 up to 100.
                Assert.Contains(Field<System.Collections.Generic.List<FloatingText>>(Ctx.Deps.WavesScore, "scoreFloaters"), f => f.Text.fontSize > 60);
                Ctx.Deps.CommandController.SendCommand(new Multiplayer.Commands.Game.RushHour.NextWaveCommand());
                Assert.True(GameFixture.Frames(() => Screen == null && Ctx.Deps.GameControllers.TimeController.IsTimeRunning(), 600));
                Assert.Equal(2, waves.WaveOrdinal);
                Assert.True(Ctx.Deps.GameControllers.TimeController.CurrentTime >= WavesLevel.LevelStart + WavesLevel.WavePeriod);

                // Wave 2's trains are left waiting: past the 2 minutes the wave fails.
                Ctx.Deps.GameControllers.TimeController.Time25();
                Assert.True(GameFixture.Frames(() => Screen?.IsShown() == true, 6000), "no game over");
                TimeSpan now = Ctx.Deps.GameControllers.TimeController.CurrentTime;
                Assert.Contains(Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains, t => now - t.NotMovingSince >= TimeSpan.FromMinutes(2));
                Assert.False(Field<GameObject>(Screen, "startNextWaveButton").activeSelf);
                Assert.True(Field<GameObject>(Screen, "loadLastSaveButton").activeSelf);
                WavesScore.SavedWavesScore stored = Ctx.Deps.WavesScore.GetSavedWavesScore(map, null);
                Assert.Equal((score, 1), (stored.score, stored.WavesDuration.Count));
                var board = Ctx.Deps.SteamController.GetLeaderboard(map, null);
                Assert.True(GameFixture.Frames(() => board.IsCompleted, 100));
                var entries = Ctx.Deps.SteamController.FetchRushHourGlobalLeaderboardAroundUser(board.Result.Value, 0, 0);
                Assert.True(GameFixture.Frames(() => entries.IsCompleted, 100));
                Assert.Equal(score, entries.Result.Single().Score);
                Assert.Empty(game.Exceptions.Skip(exceptions));

                PlayerSettings.SetPlayedWavesOfChaos(playedBefore);
                settings.ModeDropdown.SetValueWithoutNotify(mode);
                IMapSettings prague = new DefaultSettings();
                Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague"), prague);
                // A saved map started with default settings keeps the ones it was saved with: the load itself is waited for.
                Assert.True(GameFixture.Frames(() => !Ctx.Deps.GameController.Loaded, 600));
                Assert.True(GameFixture.Frames(() => Ctx.Deps.GameController.Loaded, 3000));
            });
        }
    }
}
