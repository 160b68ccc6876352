// One game for the in-process tests: booted once through the Launcher's own scene building on a game thread of its
// own (the game's static state, coroutines and main-thread context live there); tests run their steps on it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Game.Context;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public sealed class GameFixture
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public string Data { get; } = Path.Combine(Path.GetTempPath(), "railroute-tests-" + Guid.NewGuid().ToString("N"));

        public List<string> Exceptions { get; } = new List<string>();

        public GameFixture()
        {
            new Thread(() =>
            {
                foreach (Action step in work.GetConsumingEnumerable())
                {
                    step();
                }
            }) { IsBackground = true, Name = "Game" }.Start();
            Run(() =>
            {
                Application.logMessageReceived += (text, stack, type) =>
                {
                    if (type == LogType.Exception)
                    {
                        Exceptions.Add(text + "\n" + stack);
                    }
                };
                Launcher.Program.Boot(Data, true);
                Frames(() => Ctx.Deps?.GameController?.Loaded == true, 3000);
            });
        }

        public void Run(Action body)
        {
            Run(() =>
            {
                body();
                return 0;
            });
        }

        public T Run<T>(Func<T> body)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>();
            work.Add(() =>
            {
                try
                {
                    done.SetResult(body());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.GetAwaiter().GetResult();
        }

        // Runs frames until the condition holds or the cap is reached; returns the condition.
        public static bool Frames(Func<bool> until, int cap)
        {
            for (int i = 0; i < cap && !until(); i++)
            {
                PlayerLoop.RunFrame();
            }
            return until();
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerLoop.RunFrame();
            }
        }

        // A map's item as the player finds it: the main menu shown, its maps tab on the sub tab given (0 rush hour,
        // 1 endless, 2 timetable), the map listed there and its item in the shown list.
        public static Hud.MainMenu.MapItem MapItem(int subTab, string uuid)
        {
            Ctx.Deps.MenuController.ShowMainMenu();
            Ctx.Deps.MenuController.GameMenu.TabController.ShowTabAndSubTab(0, subTab);
            Assert.True(Frames(() => Ctx.Deps.MenuController.GameMenu.GetShownMaps()?.Any(m => m.Uuid == uuid) == true, 300), uuid + " is not listed on sub tab " + subTab);
            Component maps = Ctx.Deps.MenuController.GameMenu.TabController.TabConfiguration.Tabs[0].MenuPage;
            return maps.GetComponentsInChildren<Hud.MainMenu.MapItem>().Single(i => i.Item?.Uuid == uuid && i.GetComponentInParent<Hud.MainMenu.MapList>().Canvas.enabled);
        }

        // The level the jobs run on, running: prague as the main menu's new game starts it with the narrated story
        // unticked (the story stops time and limits building until its chapters are played), else the level behind
        // the menu as its Continue starts it.
        public static void StartLevel()
        {
            Assert.True(Frames(() => Ctx.Deps.GameController.Loaded && !Ctx.Deps.GameController.Saving, 3000));
            if (Ctx.Deps.LevelController.StartSettings.NarratedStoryEnabled)
            {
                Level.IMapSettings settings = new Level.MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
                Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(Ctx.Deps.LevelController.CurrentLevel.LevelDefinition, settings);
                Assert.True(Frames(() => Ctx.Deps.LevelController.StartSettings == settings && Ctx.Deps.GameController.Loaded, 3000));
            }
            Ctx.Deps.SceneController.ResumeCurrentlyLoadedGame();
            Frames(120);
            // The welcome hint's panel stops time: closed, with "don't show again" ticked.
            Ctx.Deps.GameControllers.HintsController.DoNotShowAgain = true;
            Ctx.Deps.GameControllers.HintsController.CloseHints();
            Ctx.Deps.GameControllers.TimeController.ResumeTime();
            Ctx.Deps.GameControllers.TimeController.TimeNormal();
        }
    }

    [CollectionDefinition("Game")]
    public sealed class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
