// The main menu's jobs: quitting (run in the built Launcher, as it ends the program), saving from the current game page
// and starting a map from the maps tab's lists (on the shared booted game); and closing the in-game contracts menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Context;
using Game.Hud.MainMenu.Pages;
using Game.Hud.Modals;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        private readonly GameFixture game;

        public MenuTests(GameFixture game)
        {
            this.game = game;
        }

        internal static T Get<T>(object owner, string field)
        {
            return (T)owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        // The built Launcher on a fresh data folder with the player below at the keys: Continue, play, then Quit in the
        // menu answered as given. The frames are capped: only quitting ends the program before them.
        internal static (int Exit, string[] Log, string[] Saves) QuitAnswering(string answer, string data = null)
        {
            data ??= Path.Combine(Path.GetTempPath(), "railroute-quit-" + Guid.NewGuid().ToString("N"));
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { typeof(Launcher.Program).Assembly.Location, "--data", data, "--frames", "3000" })
            {
                info.ArgumentList.Add(arg);
            }
            info.Environment["DOTNET_STARTUP_HOOKS"] = typeof(MenuTests).Assembly.Location;
            info.Environment[QuittingPlayer.AnswerVariable] = answer;
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string[] log = process.StandardOutput.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Concat(error.Result.Split('\n')).ToArray();
                Assert.True(process.WaitForExit(120000));
                string saves = Path.Combine(data, "saves");
                return (process.ExitCode, log, Directory.Exists(saves) ? Directory.GetFiles(saves).Select(Path.GetFileName).ToArray() : new string[0]);
            }
        }

        // After playing, Quit asks whether to save; Yes saves and then ends the program, No ends it without a save.
        [Fact]
        public void QuittingAfterPlayingAsksAndEitherAnswerEndsTheProgram()
        {
            foreach (string answer in new[] { "yes", "no" })
            {
                var (exit, log, saves) = QuitAnswering(answer);
                Assert.Contains("Quitting player: playing True, asked True, 4 texts", log);
                string last = log.Last(l => l.StartsWith("Launcher: stopped after"));
                Assert.True(int.Parse(last.Split(' ')[3]) < 3000, last);
                Assert.Equal(0, exit);
                if (answer == "yes")
                {
                    Assert.Contains(saves, s => s.StartsWith("prague_Autosave Prague") && s.EndsWith(".mp.lz4"));
                }
                else
                {
                    Assert.Empty(saves);
                }
            }
        }

        // The current game page's Save opens the save modal with the map's name: an emptied name disables its button
        // and saves nothing; a name of the player's writes a save under it. The page's Continue then resumes the game.
        [Fact]
        public void SavingFromTheCurrentGamePageWritesANamedSave()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Ctx.Deps.MenuController.ShowMainMenu();
                CurrentGamePage page = (CurrentGamePage)Ctx.Deps.MenuController.GameMenu.TabController.TabConfiguration.ActiveTab.MenuPage;
                GameFixture.Frames(30);
                int saves = Ctx.Deps.StorageController.GetSaves().Count();
                page.SaveClicked();
                GameFixture.Frames(30);
                SaveGameModal modal = UnityEngine.Object.FindObjectOfType<SaveGameModal>();
                TMPro.TMP_InputField name = Get<TMPro.TMP_InputField>(modal, "newSaveNameField");
                Assert.True(modal.IsShown());
                Assert.Equal("Prague", name.text);

                name.text = "";
                modal.NameFieldChanged();
                modal.SaveAsNew();
                GameFixture.Frames(30);
                Assert.Equal(UIElements.CustomButtonState.Disabled, Get<UIElements.NormalButton>(modal, "createNewSaveButton").ButtonState);
                Assert.True(modal.IsShown());
                Assert.Equal(saves, Ctx.Deps.StorageController.GetSaves().Count());

                name.text = "Before the rush";
                modal.NameFieldChanged();
                modal.SaveAsNew();
                Assert.True(GameFixture.Frames(() => !Ctx.Deps.GameController.Saving && modal == null, 600));
                Level.StorageController.SaveFile save = Ctx.Deps.StorageController.GetSaves().Single(s => s.SaveName == "Before the rush");
                Assert.Equal("prague", save.LevelUuid);
                Ctx.Deps.StorageController.DeleteSave(save);

                // The page's Continue starts the level behind the menu again.
                page.ContinueClicked();
                Assert.True(GameFixture.Frames(() => !Ctx.Deps.MenuController.MainMenuShown, 300));
                Assert.True(Ctx.Deps.LevelController.CurrentLevel.LevelScript.Running);
            });
        }

        // The current game page's buttons follow the map it shows: a map without save/load disables save and load and
        // one of unknown storage restart, and a map with save/load and a known storage enables them again.
        [Fact]
        public void CurrentGamePageButtonsFollowTheShownMap()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Ctx.Deps.MenuController.ShowMainMenu();
                CurrentGamePage page = (CurrentGamePage)Ctx.Deps.MenuController.GameMenu.TabController.TabConfiguration.ActiveTab.MenuPage;
                GameFixture.Frames(30);
                Level.LevelDefinition map = Get<Level.LevelDefinition>(page, "shownMap");
                UIElements.NormalButton load = Get<UIElements.NormalButton>(page, "loadButton");
                UIElements.NormalButton save = Get<UIElements.NormalButton>(page, "saveButton");
                Assert.True(map.SaveLoadPossible);
                map.SaveLoadPossible = false;
                GameFixture.Frames(5);
                Assert.Equal((UIElements.CustomButtonState.Disabled, UIElements.CustomButtonState.Disabled), (save.ButtonState, load.ButtonState));
                map.SaveLoadPossible = true;
                GameFixture.Frames(5);
                Assert.Equal((UIElements.CustomButtonState.Default, UIElements.CustomButtonState.Default), (save.ButtonState, load.ButtonState));

                UIElements.NormalButton restart = Get<UIElements.NormalButton>(page, "restartButton");
                Level.Storage storage = map.Storage;
                map.Storage = Level.Storage.Unknown;
                GameFixture.Frames(5);
                Assert.Equal(UIElements.CustomButtonState.Disabled, restart.ButtonState);
                map.Storage = storage;
                GameFixture.Frames(5);
                Assert.Equal(UIElements.CustomButtonState.Default, restart.ButtonState);
            });
        }

        // The editor page's editor shows the edit-mode bottom panels instead of the play-mode ones; prague started from
        // the maps tab brings the play-mode ones back.
        [Fact]
        public void EditorShowsTheEditModeBottomPanels()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                GameObject play = Get<GameObject>(Ctx.Deps.MenuController, "playModeBottomPanels");
                GameObject edit = Get<GameObject>(Ctx.Deps.MenuController, "editModeBottomPanels");
                Ctx.Deps.MenuController.ShowMainMenu();
                Ctx.Deps.MenuController.GameMenu.TabController.ShowTabAndSubTab(3, 0);
                GameFixture.Frames(30);
                UnityEngine.Object.FindObjectOfType<EditorPage>().EditorClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.CurrentMode == Game.Context.GameMode.Editor && Ctx.Deps.EditorController.Loaded, 3000));
                Assert.Equal((false, true), (play.activeSelf, edit.activeSelf));

                GameFixture.MapItem(1, "prague").PlayNewClicked();
                GameFixture.Frames(30);
                UnityEngine.Object.FindObjectOfType<NewGameSettingsPage>().NewGameClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.CurrentMode == Game.Context.GameMode.Play && Ctx.Deps.GameController.Loaded
                    && Ctx.Deps.LevelController.CurrentLevel?.LevelScript.Running == true, 3000), "prague did not start");
                Assert.Equal((true, false), (play.activeSelf, edit.activeSelf));
                GameFixture.StartLevel();
            });
        }

        // The message log stops time while open; a narration played meanwhile refreshes it, and closing it resumes time.
        [Fact]
        public void MessageLogResumesTimeAfterANarrationPlayedWhileOpen()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Game.Hud.MessageLogPanel log = Get<Game.Hud.MessageLogPanel>(Ctx.Deps.MenuController, "messageLogMenu");
                int subtitles = Ctx.Deps.NarrationController.GetPlayedNarrationSubtitles().Count;
                Ctx.Deps.MenuController.ShowMessagesLog();
                GameFixture.Frames(5);
                Assert.True(Ctx.Deps.GameControllers.TimeController.Paused);
                Ctx.Deps.NarrationController.Play(new Narrations.NarrationDefinition("coffee1"));
                Assert.True(GameFixture.Frames(() => Ctx.Deps.NarrationController.GetPlayedNarrationSubtitles().Count > subtitles, 600));
                GameFixture.Frames(5);
                log.HidePanel();
                Assert.False(Ctx.Deps.MenuController.MessageLogShown);
                Assert.False(Ctx.Deps.GameControllers.TimeController.Paused);
            });
        }

        // The contracts menu opened by its menu toggle (its handler) closes on the secondary action (right click / back;
        // the handler its performed event reaches, as the input stand-in raises no device input).
        [Fact]
        public void ContractsMenuClosesOnTheSecondaryAction()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                ((Game.Hud.InGame.PanelControllers.MenuButtonsController)Ctx.Deps.UI.MenuButtonsController).ContractsPanelToggled();
                GameFixture.Frames(30);
                Assert.True(Ctx.Deps.MenuController.ContractsShown);
                Game.Hud.Contracts.ContractsMenu menu = UnityEngine.Object.FindObjectOfType<Game.Hud.Contracts.ContractsMenu>();
                menu.GetType().GetMethod("SecondaryActionPerformed", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(menu, new object[] { default(UnityEngine.InputSystem.InputAction.CallbackContext) });
                GameFixture.Frames(30);
                Assert.False(Ctx.Deps.MenuController.ContractsShown);
            });
        }

        // The maps tab's sub tabs (0 rush hour, 1 endless, 2 timetable, 3 the tutorials), gone through in any order, each
        // show their own list and hide the others (the one left is hidden by the maps menu itself, not only drawn no more)
        // with no error logged; prague's item on the endless tab (Play new, then the new game page's New game) starts prague.
        [Fact]
        public void MapsTabSubTabsShowTheirListsAndPragueStartsFromTheEndlessTab()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Ctx.Deps.MenuController.ShowMainMenu();
                TabController tabs = Ctx.Deps.MenuController.GameMenu.TabController;
                MapsMenu maps = (MapsMenu)tabs.TabConfiguration.Tabs[0].MenuPage;
                Game.Controller.AbstractUiView[] lists = new[] { "rushHourMapList", "endlessMapList", "timetableMapList", "tutorialList" }.Select(f => Get<Game.Controller.AbstractUiView>(maps, f)).ToArray();
                List<string> errors = new List<string>();
                Application.LogCallback logged = (text, stack, type) =>
                {
                    if (type == LogType.Error)
                    {
                        errors.Add(text);
                    }
                };
                Application.logMessageReceived += logged;
                foreach (int tab in new[] { 0, 3, 2, 1, 2 })
                {
                    tabs.ShowTabAndSubTab(0, tab);
                    GameFixture.Frames(30);
                    Assert.Equal(lists.Select((l, i) => i == tab), lists.Select(l => l.IsShown() && l.Canvas.enabled));
                }
                Application.logMessageReceived -= logged;
                Assert.Empty(errors);

                Game.Level.IMapSettings before = Ctx.Deps.LevelController.StartSettings;
                GameFixture.MapItem(1, "prague").PlayNewClicked();
                GameFixture.Frames(30);
                UnityEngine.Object.FindObjectOfType<NewGameSettingsPage>().NewGameClicked();
                Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings != before && Ctx.Deps.LevelController.CurrentLevel.LevelDefinition.Uuid == "prague"
                    && Ctx.Deps.GameController.Loaded && Ctx.Deps.LevelController.CurrentLevel.LevelScript.Running, 3000), "prague did not start");
                GameFixture.StartLevel();
            });
        }
    }

    // The player in the quit test's Launcher: closes the welcome and the menu (which starts the level behind it), plays,
    // opens the menu and quits, answering the save question as the test asks.
    public class QuittingPlayer : MonoBehaviour
    {
        public const string AnswerVariable = "RAILROUTE_TEST_QUIT_ANSWER";

        private IEnumerator Start()
        {
            yield return new WaitUntil(() => Ctx.Deps?.GameController?.Loaded == true && !Ctx.Deps.GameController.Saving && FindObjectOfType<MainWelcome>()?.IsShown() == true);
            FindObjectOfType<MainWelcome>().DoNotShowClicked();
            yield return new WaitForSeconds(1f);
            Ctx.Deps.MenuController.GameMenu.CloseMenuClicked();
            yield return new WaitForSeconds(3f);
            bool playing = !Ctx.Deps.MenuController.MainMenuShown && Ctx.Deps.LevelController.CurrentLevel.LevelScript.Running;
            Ctx.Deps.MenuController.ShowMainMenu();
            Ctx.Deps.MenuController.GameMenu.QuitGameClicked();
            yield return new WaitForSeconds(1f);
            GenericModal question = FindObjectOfType<GenericModal>();
            // Its title, its text and its two labels each in a slot of its own.
            string[] texts = { question.TitleText.text, question.ContentText.text, MenuTests.Get<TMPro.TextMeshProUGUI>(question, "firstButtonText").text, MenuTests.Get<TMPro.TextMeshProUGUI>(question, "secondButtonText").text };
            UnityEngine.Debug.Log($"Quitting player: playing {playing}, asked {question?.IsShown() == true}, {texts.Distinct().Count()} texts");
            string button = Environment.GetEnvironmentVariable(AnswerVariable) == "yes" ? "firstButton" : "secondButton";
            MenuTests.Get<UIElements.NormalButton>(question, button).OnPointerClick(null);
        }
    }
}

// Run by the runtime before the Launcher's Main when the quit test names this assembly in DOTNET_STARTUP_HOOKS: the
// player comes with the first scene and stays through the loads that follow.
internal static class StartupHook
{
    public static void Initialize()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) =>
        {
            if (UnityEngine.Object.FindObjectOfType<Game.Tests.QuittingPlayer>() == null)
            {
                UnityEngine.Object.DontDestroyOnLoad(new GameObject("Quitting player", typeof(Game.Tests.QuittingPlayer)));
            }
        };
    }
}
