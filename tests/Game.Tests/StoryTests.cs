// prague's narrated story as a new player plays it: a new game from the map's new-game page with the story ticked, its
// tasks done through the camera's handlers and board clicks.
using System;
using System.Linq;
using Game.Board;
using Game.Context;
using Game.Hud.InGame.InfoPanel.Variants;
using Game.Railroad;
using Game.Story.Tutorial;
using Game.Tasks.SubTasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class StoryTests
    {
        private readonly GameFixture game;

        public StoryTests(GameFixture game)
        {
            this.game = game;
        }

        private static void Click(Node node, bool primary = true)
        {
            IInteractable board = (IInteractable)(object)node.BoardNode;
            if (primary)
            {
                board.OnPrimaryAction();
            }
            else
            {
                board.OnSecondaryAction();
            }
        }

        // What the player does for the first step still to do of the shown task: pan and zoom the camera, throw a
        // switch, set or clear a signal (its route's switches first), accept the waiting train onto its platform,
        // reverse the train.
        private static void Play()
        {
            Tasks.Task task = Ctx.Deps.GameControllers.TasksController.DisplayedTasks.FirstOrDefault(t => t.Active && !t.Fulfilled);
            SubTask step = task?.SubTasks.FirstOrDefault(s => !s.IsOk());
            SetSwitchSubTask wrongSwitch = task?.SubTasks.OfType<SetSwitchSubTask>().FirstOrDefault(s => !s.IsOk());
            switch (step)
            {
                case CameraMoveSubTask:
                    Ctx.Deps.CameraController.BoardCamera.AdjustPosition(Vector2.right);
                    break;
                case CameraZoomSubTask:
                    Ctx.Deps.CameraController.BoardCamera.AdjustZoom(1f);
                    break;
                case SwitchIntroductionSubtask:
                    Click(Ctx.Deps.NodeRepository.GetNodeByName("Node:Switch:33:32"));
                    break;
                case SignalIntroductionSubtask:
                    Click(Ctx.Deps.NodeRepository.GetNodeByName("Node:Semaphore:31:33"));
                    break;
                case SetSwitchSubTask s:
                    Click(SettingsTests.Get<Switch>(s, "swic"));
                    break;
                case SignalChangeStateSubTask s when wrongSwitch != null:
                    Click(SettingsTests.Get<Switch>(wrongSwitch, "swic"));
                    break;
                case SignalChangeStateSubTask s:
                    Click(SettingsTests.Get<Semaphore>(s, "semaphore"), SettingsTests.Get<Node.State>(s, "requiredState") == Node.State.Allocated);
                    break;
                case PracticeRoutingIndependentlySubtask s:
                    Switch toDocks = SettingsTests.Get<Switch>(s, "targetSwitch");
                    Click(toDocks.Connected.Any(SettingsTests.Get<Semaphore>(s, "docksSignal").Connections.Contains) ? SettingsTests.Get<Semaphore>(s, "bubnySignal") : toDocks);
                    break;
                case SelectPlatformSubTask:
                    Train.Train train = SettingsTests.Get<Train.Train>(task, "train");
                    if (Ctx.Deps.GameControllers.TrainSpawnController.WaitingTrains.Contains(train))
                    {
                        Ctx.Deps.PlaceableController.GetPlaceablesOfType<GameIcons.WaitingTrain.WaitingTrainIconPlaceable>().Single(p => p.Train == train).OnPointerClick();
                        GameFixture.Frames(3);
                        Click(train.FirstScheduled.Platform.PlatformConnection);
                    }
                    break;
                case ReverseTrainSubTask s when !SettingsTests.Get<Train.Train>(s, "train").ReverseOnceStopped:
                    SettingsTests.Get<Train.Train>(s, "train").BoardTrain.OnSecondaryAction();
                    break;
                default:
                    // Nothing to do but wait: the clock's fastest speed, where the story allows it.
                    Time.TimeController time = (Time.TimeController)Ctx.Deps.GameControllers.TimeController;
                    if (time.TimeSpeedConstraint == null && time.TimeMultiplier < 5)
                    {
                        time.Time25();
                    }
                    break;
            }
        }

        // Plays until the condition holds, a step every half second.
        private static bool PlayUntil(Func<bool> condition, int cap)
        {
            for (int i = 0; i < cap && !condition(); i++)
            {
                GameFixture.Frames(25);
                Play();
            }
            return condition();
        }

        // The first train job: from the first train's task (FirstTrainChapter: accept it onto Dejvice's platform, route
        // it out to Bubny, reverse it, route it back) to the next chapter. A save made while it is routed out, loaded,
        // shows that task's panel with its steps, and the story goes on from there.
        [Fact]
        public void FirstTrainIsAcceptedRoutedOutReversedAndBackToTheNextChapter()
        {
            game.Run(() =>
            {
                Assert.True(GameFixture.Frames(() => Ctx.Deps.GameController.Loaded && !Ctx.Deps.GameController.Saving, 3000));
                Level.LevelDefinition prague = Ctx.Deps.StorageController.GetLevelDefinition(Level.Storage.Main, "prague");
                Hud.MainMenu.Pages.NewGameSettingsPage page = UnityEngine.Object.FindObjectOfType<Hud.MainMenu.Pages.NewGameSettingsPage>(true);
                Ctx.Deps.MenuController.ShowMainMenu();
                Ctx.Deps.MenuController.GameMenu.ShowMapDetail(prague, Ctx.Deps.LevelController.StartSettings);
                Ctx.Deps.MenuController.GameMenu.ShowNewGameSettings(prague, Ctx.Deps.LevelController.StartSettings);
                Assert.True(GameFixture.Frames(() => page.IsShown(), 300));
                UIElements.CustomCheckbox story = SettingsTests.Get<UIElements.CustomCheckbox>(page, "enableNarratedStoryCheckbox");
                if (!story.IsOn)
                {
                    story.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
                }
                Level.IMapSettings before = Ctx.Deps.LevelController.StartSettings;
                page.NewGameClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings != before && Ctx.Deps.GameController.Loaded && !Ctx.Deps.MenuController.MainMenuShown, 3000));
                Assert.True(Ctx.Deps.LevelController.StartSettings.NarratedStoryEnabled);
                int exceptions = game.Exceptions.Count;
                try
                {
                    Assert.True(PlayUntil(() => Ctx.Deps.StoryController.ActiveChapter is FirstTrainChapter, 400), "the first train's chapter did not come");
                    Assert.True(PlayUntil(() => Ctx.Deps.GameControllers.TasksController.DisplayedTasks.FirstOrDefault() is Tasks.ManualRoutingTask { Active: true } t
                        && t.SubTasks.OfType<WaitForDepartureSubTask>().Single().Status == SubTask.SubTaskStatus.ToDo, 400), "the train was not routed out");

                    // Routed out, waiting for its departure: saved and loaded, the same task shows in its panel.
                    Tasks.Task routing = Ctx.Deps.GameControllers.TasksController.DisplayedTasks.First();
                    string[] steps = routing.SubTasks.Select(s => s.GetType().Name + ":" + s.Status).ToArray();
                    string name = Ctx.Deps.GameController.SaveGame("first train");
                    Assert.True(GameFixture.Frames(() => !Ctx.Deps.GameController.Saving, 600));
                    Level.Level running = Ctx.Deps.LevelController.CurrentLevel;
                    Level.StorageController.SaveFile save = Ctx.Deps.StorageController.GetSaves().First(s => s.FileName == name);
                    Ctx.Deps.SceneController.LoadSavedGame(save);
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.CurrentLevel != running && Ctx.Deps.GameController.Loaded, 3000));
                    Ctx.Deps.StorageController.DeleteSave(save);
                    GameFixture.Frames(30);
                    TasksInfoPanelModel panel = Ctx.Deps.UI.InfoPanelsController.GetInfoPanelModels<TasksInfoPanelModel>().Single();
                    Assert.IsType<Tasks.ManualRoutingTask>(panel.ShownTask);
                    Assert.Same(Ctx.Deps.GameControllers.TasksController.DisplayedTasks.First(), panel.ShownTask);
                    Assert.Equal(steps, panel.ShownTask.SubTasks.Select(s => s.GetType().Name + ":" + s.Status));
                    Assert.Equal(steps.Length, Ctx.Deps.UI.InfoPanelsController.GetInfoPanel<TasksInfoPanelView>(panel).GetComponentsInChildren<Tasks.Visuals.SubTaskPanelItem>().Length);

                    // The chapters after it (the watch scene, a wait) lead to dispatching: its contracts are made and its first
                    // task shows.
                    Assert.True(PlayUntil(() => Ctx.Deps.StoryController.ActiveChapter is DispatchTrainsChapter
                        && Ctx.Deps.GameControllers.TasksController.DisplayedTasks.FirstOrDefault() is Tasks.CheckTimetableTask { Active: true }, 600), "the story did not go on to dispatching");
                    Assert.Null(Ctx.Deps.StoryController.GetChapter<FirstTrainChapter>());
                    Assert.Empty(game.Exceptions.Skip(exceptions));
                }
                finally
                {
                    // The shared game goes back to a plain new game.
                    GameFixture.StartLevel();
                }
            });
        }
    }
}
