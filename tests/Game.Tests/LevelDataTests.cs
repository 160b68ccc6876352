// The level data that the code names, played as a new user would: a mini tutorial and the timetable map Wakefield.
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Level;
using Game.Railroad;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The class belongs to the Game collection, so xUnit never runs it in parallel with the other
    /// classes of that collection. All of them share one running game, which is why each test here
    /// ends with prague loaded again.
    /// </summary>
    [Collection("Game")]
    public class LevelDataTests
    {
        private readonly GameFixture game;

        public LevelDataTests(GameFixture game)
        {
            this.game = game;
        }

        // The shunting sensor tutorial starts from the tutorial button in its upgrade's context panel on the upgrades page (an
        // upgrade without a tutorial shows only its video) through the tutorial offer; its train is brought to Damascus, the
        // sensor is built on (8,12) and given its three commands through the board's handlers, and its closing dialog returns
        // to the save made before it (which is then deleted).
        [Fact]
        public void ShuntingSensorTutorial_FromItsUpgradeButtonBackToTheSave()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Ctx.Deps.UI.MenuButtonsController.SystemUpgradesClicked();
                GameFixture.Frames(30);
                Ctx.Deps.MenuController.SystemUpgradesMenu.ShowRedUpgrades();
                GameFixture.Frames(60);
                Hud.InGame.ContextPanel.SystemUpgradeContextPanelView panel = Ctx.Deps.MenuController.SystemUpgradesMenu.SystemUpgradeContextPanelView;
                // Left-clicks the single upgrade button whose ShownUpgrade.Id matches. Single
                // throws if there is no such button or more than one. After five frames it
                // requires every Video in the context panel to have a clip, then returns the
                // panel's element types in child order.
                Type[] Content(string upgrade)
                {
                    UnityEngine.Object.FindObjectsOfType<Hud.SystemUpgrades.SystemUpgradeButton>().Single(b => b.ShownUpgrade.Id == upgrade)
                        .OnPointerClick(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left });
                    GameFixture.Frames(5);
                    Assert.All(panel.GetComponentsInChildren<Hud.Elements.Video>(), video => Assert.NotNull(video.VideoPlayer.clip));
                    return panel.GetComponentsInChildren<Hud.Elements.AbstractElement>().Select(e => e.GetType()).ToArray();
                }
                // Assert.Equal compares the arrays in order, so this also checks that the tutorial
                // button comes before the video.
                Assert.Equal(new[] { typeof(Hud.Elements.Video) }, Content("shunting_track"));
                Assert.Equal(new[] { typeof(Hud.Elements.PlayTutorialButton), typeof(Hud.Elements.Video) }, Content("shunting_sensor"));
                panel.GetComponentInChildren<Hud.Elements.PlayTutorialButton>().OnButtonClick();
                GameFixture.Frames(5);
                UnityEngine.Object.FindObjectOfType<Hud.Modals.PlayTutorialModal>().YesClicked();
                // Frames with a predicate and a limit reports whether the condition held within
                // that many frames. The null-conditional covers the frames during loading when no
                // level is current yet.
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == "shuntingSensorTutorial" && Ctx.Deps.GameController.Loaded
                    && Ctx.Deps.LevelController.CurrentLevel.LevelScript.Running, 5000), "the tutorial did not start");
                // PreviousSave names the save that the tutorial will return to. It must exist now,
                // and the last step of the test requires it to be gone.
                string beforeTutorial = Ctx.Deps.LevelController.StartSettings.PreviousSave;
                Assert.Contains(Ctx.Deps.StorageController.GetSaves(), save => save.FileName == beforeTutorial);

                // The tutorial has exactly one train, so Single fails if it spawns none or
                // several.
                Train.Train train = Ctx.Deps.TrainRepository.Trains.Single();
                WaitFor(() => Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.Contains(train), "the train to come");
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<GameIcons.WaitingTrain.WaitingTrainIconPlaceable>().Single(p => p.Train == train).OnPointerClick();
                // Clicking the waiting train's icon and then platform index 1 of Aleppo puts the
                // train on the board. The clicks that follow set its route: signal (5,12), track
                // (7,12), signal (9,12), then Damascus platform 1.
                Click(Station("Aleppo").Tracks[1]);
                Assert.True(train.OnBoard);
                Click(Signal(5, 12));
                Click(Ctx.Deps.GameBoard.GetObject<BoardTrack>(new Vector2(7, 12)).Track);
                Click(Signal(9, 12));
                Click(Station("Damascus").Tracks[1]);
                WaitFor(() => Task() is Tasks.BuildShuntingSensorTask, "the train at Damascus");

                // The cast to the concrete controller reaches EnterConstructionMode,
                // ActivateBuildingOf, OnPointerMovedTo and Execute.
                Building.ConstructionController construction = (Building.ConstructionController)Ctx.Deps.ConstructionController;
                construction.EnterConstructionMode();
                var builder = construction.ActivateBuildingOf(Ctx.Deps.BuildingItemRepository.GetItem<Building.ShuntingSensor.ShuntingSensorItem>());
                // The builder finishes asynchronously, so the test waits up to 60 frames for it
                // before moving the pointer.
                Assert.True(GameFixture.Frames(() => builder.IsCompletedSuccessfully, 60));
                // The pointer goes to world position (768, 1152), which is cell (8,12) at 96 units
                // per cell. The sensor is later looked up on the board at that same cell.
                construction.OnPointerMovedTo(new Vector3(8 * 96f, 12 * 96f, 0f));
                // Executable being true means the primary action actually placed the sensor there.
                Assert.True(construction.Execute(construction.ConstructionTool.PrimaryAction).Executable);
                // Returning to Routing mode leaves construction mode before the task is expected
                // to change.
                Ctx.Deps.GameController.CurrentGameMode = GameController.GameMode.Routing;
                WaitFor(() => Task() is Tasks.ConfigureShuntingSensorTask, "the sensor built");

                Ctx.Deps.GameBoard.GetObject<Building.ShuntingSensor.BoardShuntingSensor>(new Vector2(8, 12)).OnConfigureAction();
                GameFixture.Frames(60);
                // Adds a rule at the rule point on signal (9,12). After that exactly one rule
                // placeable exists, and its queue editor is opened next.
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.ShuntingSensor.FocusView.ShuntingRulePointPlaceable>().Single(p => p.Point == Signal(9, 12)).GameObject
                    .GetComponent<Building.ShuntingSensor.FocusView.ShuntingRulePointView>().AddClicked();
                GameFixture.Frames(60);
                Ctx.Deps.PlaceableController.GetPlaceablesOfType<Building.ShuntingSensor.FocusView.ShuntingRulePlaceable>().Single().GameObject
                    .GetComponent<Building.ShuntingSensor.FocusView.ShuntingRuleView>().EditQueueClicked();
                // Each predicate picks the next command, and the order of picks becomes the queue
                // order: go to signal (12,7), reverse, then go to platform. Only candidates are
                // considered, and the 60 frames before each pick let the candidates refresh after
                // the previous choice.
                foreach (Func<Shunting.IShuntingCommandPlaceable, bool> command in new Func<Shunting.IShuntingCommandPlaceable, bool>[]
                {
                    p => p is Shunting.GoToSignal.GoToSignalShuntingCommandPlaceable g && g.ShuntingCommand.SignalToGoTo == Signal(12, 7),
                    p => p is Shunting.Reverse.ReverseShuntingCommandPlaceable,
                    p => p is Shunting.GoToPlatform.GoToPlatformShuntingCommandPlaceable,
                })
                {
                    GameFixture.Frames(60);
                    Ctx.Deps.PlaceableController.GetPlaceablesOfType<Shunting.IShuntingCommandPlaceable>().First(p => p.Phase == Shunting.IShuntingCommandPlaceable.EPhase.Candidate && command(p)).OnPrimaryAction();
                }
                GameFixture.Frames(60);
                // Reads the queue back from the sensor model, not from the views, so the three
                // picks must really have been stored.
                Assert.Equal(3, ((Building.ShuntingSensor.ShuntingSensor)Ctx.Deps.GameBoard.GetObject<Building.ShuntingSensor.BoardShuntingSensor>(new Vector2(8, 12)).TrackAccessory).ShuntingRules.Single().ShuntingQueue.Queue.Count);
                // Each secondary action closes one focus view level. The loop repeats until none
                // is active, since the rule editor sits on top of the sensor view.
                while (Ctx.Deps.FocusViewController.IsFocusViewActive())
                {
                    Ctx.Deps.FocusViewController.HandleSecondaryAction();
                    GameFixture.Frames(30);
                }

                // The closing dialog is recognised as the GenericModal whose first button has an
                // action, and that button is clicked.
                WaitFor(() => UnityEngine.Object.FindObjectsOfType<Hud.Modals.GenericModal>().Any(m => m.FirstButtonAction != null), "the closing dialog");
                UnityEngine.Object.FindObjectsOfType<Hud.Modals.GenericModal>().First(m => m.FirstButtonAction != null).FirstButtonClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == "prague" && Ctx.Deps.GameController.Loaded, 5000), "not back in prague");
                // The save is deleted only after the return, so this waits up to 300 frames for it
                // to disappear.
                Assert.True(GameFixture.Frames(() => Ctx.Deps.StorageController.GetSaves().All(save => save.FileName != beforeTutorial), 300), "the save made before the tutorial is kept");
            });
        }

        // Wakefield, a timetable (Score) map, starts from its item on the maps menu's timetable tab; each of its trains
        // is accepted by a click on its station's platform and sent on by a click on the platform's signal and its
        // destination. When the last one has left, the timetable victory screen shows, the score is stored under
        // score_Wakefield and the map is flagged finished.
        [Fact]
        public void Wakefield_AllTrainsDispatched_TimetableVictory()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                // Removing the key first ensures that the later check, which reads -1 when the key
                // is absent, can only pass on a score stored by this run.
                PlayerPrefs.DeleteKey("score_Wakefield");
                GameFixture.MapItem(2, "Wakefield").PlayNewClicked();
                GameFixture.Frames(30);
                // The argument true makes the search include inactive objects, since the settings
                // page may not be active.
                UnityEngine.Object.FindObjectsOfType<Hud.MainMenu.Pages.NewGameSettingsPage>(true).Single().NewGameClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == "Wakefield" && Ctx.Deps.GameController.Loaded
                    && Ctx.Deps.LevelController.CurrentLevel.LevelScript.Running, 5000), "Wakefield did not start");
                // The finally block restores prague at normal speed even when an assertion fails,
                // so the next test starts from a known state.
                try
                {
                    var spawn = Ctx.Deps.GameControllers.TrainSpawnController;
                    // Wakefield holds four trains to dispatch, and the loop handles one waiting
                    // train per pass until none are left.
                    Assert.Equal(4, Ctx.Deps.Timetable.TrainsToDispatchCount());
                    while (Ctx.Deps.Timetable.TrainsToDispatchCount() > 0)
                    {
                        WaitFor(() => spawn.WaitingTrains.Count > 0, "a train to come");
                        Train.Train train = spawn.WaitingTrains[0];
                        GameFixture.Frames(5);
                        Ctx.Deps.PlaceableController.GetPlaceablesOfType<GameIcons.WaitingTrain.WaitingTrainIconPlaceable>().Single(p => p.Train == train).OnPointerClick();
                        // PlatformNumber.Value throws if the first scheduled stop has no platform.
                        // The value is used as an index into the station's tracks.
                        Track platform = train.FirstScheduled.Station.Tracks[train.FirstScheduled.PlatformNumber.Value];
                        Click(platform);
                        Assert.True(train.OnBoard);
                        // LastVisited stays null until the train reaches its first stop, so the
                        // signal is only clicked once the train stands at the platform.
                        WaitFor(() => train.LastVisited != null, "the train at its first station");
                        // Single requires the platform to have exactly one semaphore among its end
                        // points, and that semaphore is the one the train leaves by.
                        Click(platform.EndPoints.OfType<Semaphore>().Single());
                        Click(train.LastScheduled.Station.Tracks[train.LastScheduled.PlatformNumber.Value]);
                        // OnBoard turning false marks the train as gone, and only then does the
                        // loop look for the next one.
                        WaitFor(() => !train.OnBoard, "the train to leave");
                    }
                    Assert.True(GameFixture.Frames(() => UnityEngine.Object.FindObjectsOfType<Score.VictoryScreenTimetable>().Any(v => v.IsShown()), 300), "no timetable victory screen");
                    // The default -1 keeps a missing key from passing the check.
                    Assert.True(PlayerPrefs.GetInt("score_Wakefield", -1) > 0);
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.StorageController.IsFinished("Wakefield"), 60), "Wakefield not flagged finished");
                }
                finally
                {
                    // Hides any victory screen still shown and clears the stored score. Removing
                    // the speed constraint before TimeNormal lets normal speed take effect.
                    foreach (Score.VictoryScreenTimetable victory in UnityEngine.Object.FindObjectsOfType<Score.VictoryScreenTimetable>().Where(v => v.IsShown()))
                    {
                        victory.Hide();
                    }
                    PlayerPrefs.DeleteKey("score_Wakefield");
                    Ctx.Deps.GameControllers.TimeController.TimeSpeedConstraint = null;
                    Ctx.Deps.GameControllers.TimeController.TimeNormal();
                    IMapSettings settings = new MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
                    Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague"), settings);
                    // StartSettings is compared by reference, so only this restart, not an earlier
                    // load, satisfies the wait.
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
                }
            });
        }

        // The story's offer of Wakefield (reached by the story's own skip to FirstTimetableMapChapter in prague with the
        // story on, by way of BeforeFirstTrainChapter, which starts the clock that the introduction stops): the offer's No
        // declines it, closes it and prague goes on, clock and story; its Yes saves "Before Wakefield" and loads Wakefield.
        [Fact]
        public void WakefieldOffer_NoDeclinesAndYesSavesAndLoadsWakefield()
        {
            game.Run(() =>
            {
                // No runs first because Yes leaves prague. Each pass starts over from StartLevel
                // and a fresh prague with the story enabled.
                foreach (string answer in new[] { "noButton", "yesButton" })
                {
                    GameFixture.StartLevel();
                    IMapSettings story = new MapStartSettings.MapSettingsBuilder().EnableNarratedStory(true).Build();
                    Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague"), story);
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == story && Ctx.Deps.GameController.Loaded, 3000));
                    Ctx.Deps.SceneController.ResumeCurrentlyLoadedGame();
                    GameFixture.Frames(120);
                    Ctx.Deps.StoryController.SkipToChapter(typeof(Story.Tutorial.BeforeFirstTrainChapter));
                    Ctx.Deps.StoryController.SkipToChapter(typeof(Story.Tutorial.FirstTimetableMapChapter));
                    Hud.Modals.PlayMapModal offer = null;
                    // The assignment inside the predicate keeps the modal that was found, so the
                    // button lookup below uses the same instance.
                    Assert.True(GameFixture.Frames(() => (offer = UnityEngine.Object.FindObjectOfType<Hud.Modals.PlayMapModal>())?.IsShown() == true, 3000), "no offer");
                    string narration = null;
                    // The handler is attached only around the click, and the wait stops at the
                    // first narration. That captures the voiceover of the answer and nothing
                    // later.
                    IEventManager.NarrationStartedHandler started = n => narration = n.Voiceover;
                    Ctx.Deps.EventManager.NarrationStarted += started;
                    MenuTests.Get<UIElements.CustomButton>(offer, answer).OnPointerClick(null);
                    // The result is not asserted here. If the wait times out, narration stays null
                    // and the Assert.Equal that follows fails.
                    GameFixture.Frames(() => narration != null, 600);
                    Ctx.Deps.EventManager.NarrationStarted -= started;
                    if (answer == "noButton")
                    {
                        Assert.Equal("play_timetable_decline", narration);
                        Assert.False(offer.IsShown());
                        // Sampling the clock here and comparing it after the chapter ends shows
                        // that time kept running after the decline.
                        TimeSpan declined = Ctx.Deps.GameControllers.TimeController.CurrentTime;
                        Assert.True(GameFixture.Frames(() => Ctx.Deps.StoryController.ActiveChapter == null, 600), "the story did not go on");
                        Assert.True(Ctx.Deps.GameControllers.TimeController.CurrentTime > declined);
                        Assert.Equal("prague", Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid);
                        // Skips the Yes checks; the next pass reloads prague for the Yes answer.
                        continue;
                    }
                    Assert.Equal("play_timetable_end", narration);
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel?.LevelDefinition.Uuid == "Wakefield" && Ctx.Deps.GameController.Loaded, 3000), "Wakefield not loaded");
                    // Single requires exactly one save with that name. Deleting it afterwards
                    // keeps a later run from finding two.
                    Level.StorageController.SaveFile before = Ctx.Deps.StorageController.GetSaves().Single(s => s.SaveName == "Before Wakefield");
                    Assert.Equal(before.FileName, Ctx.Deps.LevelController.StartSettings.PreviousSave);
                    Ctx.Deps.StorageController.DeleteSave(before);
                }
                // Puts prague back without the story, as the other tests leave it.
                IMapSettings settings = new MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
                Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague"), settings);
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
            });
        }

        private static Station Station(string name) => Ctx.Deps.StationRepository.GetStationByName(name);

        /// <summary>
        /// Looks up the semaphore on the board object at the given cell. This fails if no semaphore
        /// is at that cell.
        /// </summary>
        private static Semaphore Signal(float x, float y) => Ctx.Deps.GameBoard.GetObject<BoardSemaphore>(new Vector2(x, y)).Semaphore;

        /// <summary>
        /// Returns the first displayed task that is active and not yet fulfilled, or null when
        /// there is none.
        /// </summary>
        private static Tasks.Task Task() => Ctx.Deps.GameControllers.TasksController.DisplayedTasks.FirstOrDefault(t => t.Active && !t.Fulfilled);

        // A click on a board object through its own handler, a few frames apart as a player's clicks are.
        private static void Click(Node node)
        {
            GameFixture.Frames(3);
            ((IInteractable)(object)node.BoardNode).OnPrimaryAction();
            GameFixture.Frames(3);
        }

        // Runs the game until the condition holds, at the fastest speed that the level allows.
        private static void WaitFor(Func<bool> condition, string what)
        {
            // The cast to the concrete controller reaches TimeMultiplier, Time25 and TimeNormal.
            Time.TimeController time = (Time.TimeController)Ctx.Deps.GameControllers.TimeController;
            bool done = GameFixture.Frames(() =>
            {
                // Checked on every frame, so if the game lowers the speed it is raised again. The
                // speed is never raised while the level constrains it.
                if (time.TimeSpeedConstraint == null && time.TimeMultiplier < 5)
                {
                    time.Time25();
                }
                return condition();
            }, 60000);
            // Normal speed is restored only when no constraint is set, so a level's own speed
            // limit stays in place.
            if (time.TimeSpeedConstraint == null)
            {
                time.TimeNormal();
            }
            // The wait allows up to 60000 frames, and the message names what never happened.
            Assert.True(done, "waited in vain for " + what);
        }
    }
}
