// The options page's key bindings and languages, through the page's own rows and handlers; what the next start reads
// of them (the stored overrides applied to the game's input actions, the language the Launcher starts in).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Game.Context;
using Game.Hud.MainMenu.Pages;
using Game.Hud.Options;
using InputControl;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Xunit;

namespace Game.Tests
{
    [Collection("Game")]
    public class InputLanguageTests
    {
        private readonly GameFixture game;

        public InputLanguageTests(GameFixture game)
        {
            this.game = game;
        }

        private static OptionsPage Page => UnityEngine.Object.FindObjectOfType<OptionsPage>(true);

        private static string KeyboardPath(InputAction action)
        {
            return action.bindings[action.GetBindingIndex("Keyboard")].effectivePath;
        }

        // Two rows rebound to keys pressed on a keyboard: the overrides are stored as JSON, which the next start's input
        // actions take up; a row's reset returns its action to the default and keeps the other.
        [Fact]
        public void RebindingAKeyIsStoredAndResetReturnsItsDefault()
        {
            game.Run(() =>
            {
                RebindActionUI[] rows = Page.GetComponentsInChildren<RebindActionUI>(true);
                RebindActionUI Row(string action) => rows.Single(r => r.actionReference.action.name == action);
                Keyboard keyboard = InputSystem.AddDevice<Keyboard>();
                try
                {
                    foreach (var (action, key) in new[] { ("TimeZeroToggle", "g"), ("ContractsPanel", "l") })
                    {
                        Row(action).StartInteractiveRebindForScheme("Keyboard");
                        Row(action).ongoingRebind.AddCandidate(keyboard[key], 1f).Complete();
                    }
                    InputActions deps = Ctx.Deps.InputActions;
                    Assert.Equal("<Keyboard>/g", KeyboardPath(deps.TimeControls.TimeZeroToggle));
                    Assert.Equal("<Gamepad>/start", deps.TimeControls.TimeZeroToggle.bindings[deps.TimeControls.TimeZeroToggle.GetBindingIndex("Gamepad")].effectivePath);

                    // The next start builds its input actions anew and applies the stored overrides (Controllers.Awake).
                    InputActions next = new InputActions();
                    next.asset.LoadBindingOverridesFromJson(PlayerSettings.GetKeyBinds());
                    Assert.Equal("<Keyboard>/g", KeyboardPath(next.TimeControls.TimeZeroToggle));
                    Assert.Equal("<Keyboard>/l", KeyboardPath(next.GameControls.ContractsPanel));

                    Row("ContractsPanel").ResetToDefault();
                    Assert.Equal("<Keyboard>/k", KeyboardPath(deps.GameControls.ContractsPanel));
                    next = new InputActions();
                    next.asset.LoadBindingOverridesFromJson(PlayerSettings.GetKeyBinds());
                    Assert.Equal("<Keyboard>/k", KeyboardPath(next.GameControls.ContractsPanel));
                    Assert.Equal("<Keyboard>/g", KeyboardPath(next.TimeControls.TimeZeroToggle));
                }
                finally
                {
                    InputSystem.RemoveDevice(keyboard);
                    Ctx.Deps.InputActions.asset.RemoveAllBindingOverrides();
                    PlayerSettings.SetKeyBinds(Ctx.Deps.InputActions.asset.SaveBindingOverridesAsJson());
                }
            });
        }

        // Czech, then German, chosen in the page's language list: each is selected, stored and announced; a second start
        // on the same player settings comes up in German.
        [Fact]
        public void LanguageChosenOnThePageIsKeptAcrossStarts()
        {
            string data = Path.Combine(Path.GetTempPath(), "railroute-language-" + Guid.NewGuid().ToString("N"));
            game.Run(() =>
            {
                OptionsPage page = Page;
                var dropdown = (TMPro.TMP_Dropdown)typeof(OptionsPage).GetField("languagesDropdown", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
                var locales = (Locale[])typeof(OptionsPage).GetField("availableLocales", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(page);
                void Choose(string code)
                {
                    dropdown.SetValueWithoutNotify(Array.FindIndex(locales, l => l.Identifier.Code == code));
                    page.UpdateAccessibilitySettings();
                }
                List<string> announced = new List<string>();
                IEventManager.LocalizationChangedHandler record = locale => announced.Add(locale.Identifier.Code);
                Ctx.Deps.EventManager.LocalizationChanged += record;
                try
                {
                    foreach (string code in new[] { "cs", "de" })
                    {
                        Choose(code);
                        Assert.Equal(code, LocalizationSettings.SelectedLocale.Identifier.Code);
                        Assert.Equal(code, PlayerSettings.GetLanguage());
                        Assert.Equal(code, announced.Last());
                    }
                    PlayerPrefs.Save();
                    Directory.CreateDirectory(data);
                    File.Copy(Path.Combine(game.Data, "playerprefs.json"), Path.Combine(data, "playerprefs.json"));
                }
                finally
                {
                    Choose("en");
                    Ctx.Deps.EventManager.LocalizationChanged -= record;
                }
            });

            // The second start: the built Launcher on the same player settings.
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (string arg in new[] { typeof(Launcher.Program).Assembly.Location, "--data", data, "--frames", "300" })
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                string[] log = process.StandardOutput.ReadToEnd().Split('\n');
                Assert.True(process.WaitForExit(120000));
                Assert.Contains("; locale de; mode Play, level loaded: True", log.Last(l => l.StartsWith("Launcher: stopped")));
            }
        }
    }
}
