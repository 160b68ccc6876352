// Starts that need the program's own command line: the built Launcher run as a process on a fresh data folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Game.Tests
{
    public class LauncherTests
    {
        private static readonly Lazy<(int Exit, string[] Log)> DefaultStart = new Lazy<(int, string[])>(() => Start());

        private static string NewData()
        {
            return Path.Combine(Path.GetTempPath(), "railroute-launcher-" + Guid.NewGuid().ToString("N"));
        }

        private static (int Exit, string[] Log) Start(params string[] options)
        {
            return StartIn(NewData(), options);
        }

        private static (int Exit, string[] Log) StartIn(string data, params string[] options)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { typeof(Launcher.Program).Assembly.Location, "--data", data, "--frames", "600" }.Concat(options))
            {
                info.ArgumentList.Add(arg);
            }
            using (Process process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string[] log = process.StandardOutput.ReadToEnd().Split('\n').Select(l => l.TrimEnd('\r')).Concat(error.Result.Split('\n')).ToArray();
                Assert.True(process.WaitForExit(120000));
                return (process.ExitCode, log);
            }
        }

        private static string Last(string[] log)
        {
            return log.Last(l => l.StartsWith("Launcher: stopped"));
        }

        [Fact]
        public void BootLoadsPragueBehindTheMenuAndExitsCleanly()
        {
            var (exit, log) = DefaultStart.Value;
            Assert.Contains("mode Play, level loaded: True, level: prague; 0 exceptions logged.", Last(log));
            Assert.Equal(0, exit);
        }

        [Fact]
        public void EditorOptionOpensACommunityMapInTheEditor()
        {
            // A map of the player's own: the shipped level (an editor-saved map) saved under a new uuid in the community
            // levels.
            string data = NewData();
            string uuid = Guid.NewGuid().ToString();
            string shipped = Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "main", "prague");
            string level = File.ReadAllText(Path.Combine(shipped, "level.txt"));
            Directory.CreateDirectory(Path.Combine(data, "community levels", uuid));
            File.WriteAllText(Path.Combine(data, "community levels", uuid, "level.txt"), level.Replace("\"prague\"", "\"" + uuid + "\""));
            File.Copy(Path.Combine(shipped, "savedMap.bytes"), Path.Combine(data, "community levels", uuid, "savedMap.bytes"));
            var (exit, log) = StartIn(data, "--map", uuid, "--editor");
            Assert.Contains("mode Editor, level loaded: False, level: " + uuid + "; 0 exceptions logged.", Last(log));
            Assert.Equal(0, exit);
        }

        [Fact]
        public void ReturningPlayerWithAnOldStyleSaveStartsPrague()
        {
            // A returning player's folder: played and saved on quit, the save renamed to the old name without the level uuid.
            string data = NewData();
            string save = MenuTests.QuitAnswering("yes", data).Saves.Single(s => s.EndsWith(".mp.lz4"));
            File.Move(Path.Combine(data, "saves", save), Path.Combine(data, "saves", save.Substring(save.IndexOf('_') + 1)));
            // The start looks up the latest save, finds no map for it and falls back to prague, loaded.
            var (exit, log) = StartIn(data);
            Assert.Contains("mode Play, level loaded: True, level: prague; 0 exceptions logged.", Last(log));
            Assert.Equal(0, exit);
        }

        [Fact]
        public void ModIsLoadedUnlessDisabled()
        {
            Assert.Contains(DefaultStart.Value.Log, l => l.StartsWith("Loaded MOD: EndlessHints"));
            var (exit, log) = Start("--disableMods");
            Assert.DoesNotContain(log, l => l.StartsWith("Loaded MOD"));
            Assert.Contains("level loaded: True", Last(log));
        }
    }
}
