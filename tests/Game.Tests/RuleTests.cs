// The rules, branches and error paths the jobs rest on, one test a part, on the shared booted game.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Game.Context;
using Game.Contract;
using Game.Level;
using Game.Railroad;
using Multiplayer.Commands.Game.Contracts;
using UnityEngine;
using Utils;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// xunit runs the tests of the "Game" collection one at a time and hands each class the same
    /// GameFixture instance, so every test must leave the level, wallet, routes, listeners and
    /// files as it found them; the finally blocks below do that.
    /// </summary>
    [Collection("Game")]
    public class RuleTests
    {
        private readonly GameFixture game;

        public RuleTests(GameFixture game)
        {
            this.game = game;
        }

        // Building: a story's building constraint and an empty wallet each refuse the action, and a refused action
        // leaves the board and the wallet as they were.
        [Fact]
        public void Construction_RefusedByStoryConstraintOrWallet()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                Building.ConstructionController construction = (Building.ConstructionController)Ctx.Deps.ConstructionController;
                Score.Wallet wallet = Ctx.Deps.GameControllers.Wallet;
                // Picks a free, active, non-platform track by the straight distance between its
                // two end grid points, longest first, skipping the first: for lengths 9, 7 and 4
                // it takes the 7 one. First throws if fewer than two tracks qualify.
                Track track = Ctx.Deps.NodeRepository.GetNodes().OfType<Track>().Where(t => t.Active && !t.IsAssignedAsPlatform && t.AllocationState == Node.State.Free)
                    .OrderByDescending(t => Vector2.Distance(t.EndPointGridPoints[0], t.EndPointGridPoints[1])).Skip(1).First();
                // Vector2.Lerp at 0.5 gives the track's midpoint in grid coordinates; it is
                // rounded and scaled by 96 when the pointer is moved.
                Vector2 middle = Vector2.Lerp(track.EndPointGridPoints[0], track.EndPointGridPoints[1], 0.5f);
                // Kept for the finally block, which adds the difference back so later tests see
                // the starting balance.
                long money = wallet.MoneyAmount;
                int nodes = Ctx.Deps.NodeRepository.GetNodes().Count;

                construction.EnterConstructionMode();
                try
                {
                    // ActivateBuildingOf returns a task; the tool's PrimaryAction is only read
                    // once it has completed, waited for here for at most 60 frames.
                    var builder = construction.ActivateBuildingOf(Ctx.Deps.BuildingItemRepository.GetItem<Building.Signal.ManualSignalItem>());
                    Assert.True(GameFixture.Frames(() => builder.IsCompletedSuccessfully, 60));
                    // Mathf.Round rounds halves to the even integer, so a midpoint of (3.5, 2.5)
                    // becomes (4, 2) and the pointer goes to (384, 192, 0).
                    construction.OnPointerMovedTo(new Vector3(Mathf.Round(middle.x) * 96f, Mathf.Round(middle.y) * 96f, 0f));
                    Building.ConstructionAction build = construction.ConstructionTool.PrimaryAction;
                    // Both checks make the refusals below meaningful: the action must be
                    // executable on its own and cost something, or an emptied wallet would not
                    // refuse it.
                    Assert.True(build.EventualResult.Executable);
                    int cost = wallet.AmountToPay(build.EventualResult.BalanceChange);
                    Assert.True(cost > 0);

                    // A constraint that returns false for every point refuses the build; it is
                    // cleared at once so the wallet case that follows is refused for money alone.
                    construction.BuildingConstraint = (point, worker, action) => false;
                    Assert.False(construction.Execute(build).Executable);
                    construction.BuildingConstraint = null;

                    // Plus with the difference sets the balance to one below the cost: with 5000
                    // held and a cost of 300, Plus(-4701) leaves 299.
                    wallet.Plus(cost - 1 - wallet.MoneyAmount);
                    Assert.False(construction.Execute(build).Executable);
                    GameFixture.Frames(5);
                    // The node count and the balance of cost minus one show the refused Execute
                    // built nothing and charged nothing.
                    Assert.Equal(nodes, Ctx.Deps.NodeRepository.GetNodes().Count);
                    Assert.Equal(cost - 1, wallet.MoneyAmount);
                }
                finally
                {
                    construction.BuildingConstraint = null;
                    construction.ExitConstructionMode();
                    wallet.Plus(money - wallet.MoneyAmount);
                }
            });
        }

        // Routing: a path that shares a track with a set route is no longer offered, and the interlocking refuses to
        // allocate it even when asked with the non-free lookup; once the route is freed it is offered again.
        [Fact]
        public void Routing_PathOverAnAllocatedRouteIsRefused()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                IInterlocking interlocking = Ctx.Deps.Interlocking;
                // The inner ToList takes each semaphore's paths now, before the route set below
                // changes what GetPossiblePaths would yield.
                var free = Ctx.Deps.NodeRepository.GetSemaphores().Where(s => s.Active && s.IsActing && s.CurrentRouteTo == null)
                    .SelectMany(s => interlocking.GetPossiblePaths(s).ToList()).ToList();
                // The first pair of paths from different semaphores whose routes share at least
                // one Track; First throws if the level has no such pair.
                var (set, crossing) = free.SelectMany(p => free.Where(q => q.Origin != p.Origin && q.Route.OfType<Track>().Intersect(p.Route.OfType<Track>()).Any())
                    .Select(q => (p, q))).First();

                // A successful CreatePath returns the very path passed in, which Assert.Same
                // checks.
                Assert.Same(set, interlocking.CreatePath(set, false));
                try
                {
                    // The default lookup hides the crossing path while the other route holds its
                    // track, but the lookup with the later two arguments still lists it, so the
                    // null from CreatePath is the interlocking's own refusal.
                    Assert.DoesNotContain(crossing, interlocking.GetPossiblePaths(crossing.Origin));
                    Assert.Contains(crossing, interlocking.GetPossiblePaths(crossing.Origin, false, true));
                    Assert.Null(interlocking.CreatePath(crossing, false));
                    Assert.Null(crossing.Origin.CurrentRouteTo);
                }
                finally
                {
                    // Freed in finally so later tests find the semaphore without a route; after it
                    // the crossing path is offered by the default lookup again.
                    Ctx.Deps.RoutingController.DeletePathFromSemaphore(set.Origin);
                }
                Assert.Contains(crossing, interlocking.GetPossiblePaths(crossing.Origin));
            });
        }

        // Contracts: a contract already listed is not added twice; a rejection the running story forbids is refused
        // both as a command and by the controller; an offered contract that is rejected leaves the list.
        [Fact]
        public void Contracts_DuplicateAndForbiddenRejectionAreRefused()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                IContractController contracts = Ctx.Deps.ContractController;
                // A clone of an active contract is a contract not yet listed, so the first
                // AddContract succeeds; adding the same instance again returns false and leaves
                // the count unchanged.
                Contract.Contract offered = contracts.CloneContract(contracts.Contracts.First(c => c.IsActive));
                Assert.True(contracts.AddContract(offered));
                int count = contracts.Contracts.Count;
                Assert.False(contracts.AddContract(offered));
                Assert.Equal(count, contracts.Contracts.Count);

                // A constraint that forbids every rejection; both the command path and the direct
                // Reject call are tried against it, and the contract must stay offered and listed.
                contracts.ContractRejectionConstraint = contract => false;
                try
                {
                    Ctx.Deps.CommandController.SendCommand(new RejectContractCommand { Contract = offered });
                    contracts.Reject(offered);
                    Assert.True(offered.IsOffered);
                    Assert.Contains(offered, contracts.Contracts);
                }
                finally
                {
                    contracts.ContractRejectionConstraint = null;
                }

                // With the constraint cleared the same Reject succeeds: the status becomes
                // REJECTED and the contract leaves the list.
                contracts.Reject(offered);
                Assert.Equal(ContractStatus.REJECTED, offered.Status);
                Assert.DoesNotContain(offered, contracts.Contracts);
            });
        }

        // Hints: none may show for a level started from the editor, nor before the level has started.
        [Fact]
        public void Hints_NotShownFromEditorOrBeforeLevelStart()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                HintsController hints = Ctx.Deps.GameControllers.HintsController;
                // A precondition: hints can show on the level StartLevel leaves running, so the
                // refusals below come from the editor start and the not-yet-started level.
                Assert.True(hints.CanShowHint());
                LevelDefinition prague = Ctx.Deps.StorageController.GetLevelDefinition(Storage.Main, "prague");
                int started = 0;
                // Counts LevelStarted events while the editor-started level runs; the listener is
                // removed in finally.
                UnityEngine.Events.UnityAction<object[]> count = args => started++;
                Ctx.Deps.EventManager.StartListening(Ctx.Deps.EventManager.LevelStarted, count);
                try
                {
                    IMapSettings editor = new MapStartSettings.MapSettingsBuilder().FromEditor().EnableNarratedStory(false).Build();
                    Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(prague, editor);
                    // StartSettings is compared by reference, so the wait ends only once this very
                    // editor settings object is in use and the game has loaded.
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == editor && Ctx.Deps.GameController.Loaded, 3000));
                    Ctx.Deps.SceneController.ResumeCurrentlyLoadedGame();
                    GameFixture.Frames(120);
                    // Exactly one start after resuming shows the level did start, so the false
                    // from CanShowHint is due to its editor origin and not to a level that never
                    // started.
                    Assert.Equal(1, started);
                    Assert.False(hints.CanShowHint());
                }
                finally
                {
                    Ctx.Deps.EventManager.StopListening(Ctx.Deps.EventManager.LevelStarted, count);
                    // Restores a play-mode prague in finally; until StartLevel runs it has not
                    // started, which is the second refusal checked after the block.
                    IMapSettings play = new MapStartSettings.MapSettingsBuilder().EnableNarratedStory(false).Build();
                    Ctx.Deps.SceneController.StartNewGameWithoutReloadingScene(prague, play);
                    Assert.True(GameFixture.Frames(() => Ctx.Deps.LevelController.StartSettings == play && Ctx.Deps.GameController.Loaded, 3000));
                }
                Assert.False(hints.CanShowHint());
                GameFixture.StartLevel();
                Assert.True(hints.CanShowHint());
            });
        }

        // Saves: the list for a level holds only that level's saves, newest first; pruning keeps the newest five
        // autosaves of the level and leaves its own saves and other levels' autosaves alone.
        [Fact]
        public void Saves_ListedNewestFirstAndAutosavesPrunedToFive()
        {
            game.Run(() =>
            {
                IStorageController storage = Ctx.Deps.StorageController;
                string dir = System.IO.Path.Combine(game.Data, "saves");
                Directory.CreateDirectory(dir);
                // Seven autosaves of rulesmap; index i is written 10 - i minutes ago, so index 6
                // is the newest.
                string[] autosaves = Enumerable.Range(0, 7).Select(i => $"rulesmap_Autosave Rules_00-0{i}-00_autosave").ToArray();
                // The map's own save, an autosave of a uuid that only begins with rulesmap, and
                // another map's autosave, all 20 minutes old.
                string[] others = { "rulesmap_Mine_01-00-00_abcde", "rulesmapx_Autosave X_00-00-00_autosave", "othermap_Autosave O_00-00-00_autosave" };
                DateTime now = DateTime.Now;
                try
                {
                    foreach (var (name, age) in autosaves.Select((n, i) => (n, 10 - i)).Concat(others.Select(n => (n, 20))))
                    {
                        string file = System.IO.Path.Combine(dir, name + ".mp.lz4");
                        File.WriteAllBytes(file, new byte[1]);
                        File.SetLastWriteTime(file, now.AddMinutes(-age));
                    }
                    LevelDefinition level = new LevelDefinition("Rules", "rulesmap");
                    // Newest first: autosaves 6 down to 0, then the 20-minute-old own save; the
                    // rulesmapx autosave is not listed although its name starts with rulesmap.
                    Assert.Equal(autosaves.Reverse().Append(others[0]), storage.GetSaves(level).Select(s => s.FileName));

                    // PruneAutoSaves returns an enumerator; draining it with MoveNext does all its
                    // work here instead of over frames.
                    var prune = storage.PruneAutoSaves(level);
                    while (prune.MoveNext())
                    {
                    }
                    // Indexes 0 and 1, the two oldest autosaves, are gone and five remain; the own
                    // save and both other files are still there.
                    Assert.Equal(autosaves.Skip(2).Reverse().Append(others[0]), storage.GetSaves(level).Select(s => s.FileName));
                    Assert.All(others, name => Assert.True(File.Exists(System.IO.Path.Combine(dir, name + ".mp.lz4"))));
                }
                finally
                {
                    // File.Delete does not throw for a file already pruned, so every name can be
                    // deleted unconditionally.
                    foreach (string name in autosaves.Concat(others))
                    {
                        File.Delete(System.IO.Path.Combine(dir, name + ".mp.lz4"));
                    }
                }
            });
        }

        // Stars: each of the four star kinds submitted for a map adds one to its count, up to all four.
        [Fact]
        public void Stars_AllFourKindsCounted()
        {
            game.Run(() =>
            {
                LevelDefinition level = Ctx.Deps.LevelController.CurrentLevel.LevelDefinition;
                // Three research types and null make the four kinds; after the i-th submission the
                // count is i + 1, ending at 4.
                ResearchController.ResearchType?[] kinds = { ResearchController.ResearchType.Green, ResearchController.ResearchType.Red, ResearchController.ResearchType.Blue, null };
                try
                {
                    for (int i = 0; i < kinds.Length; i++)
                    {
                        Assert.True(StorageController.SubmitStar(level, "rules", kinds[i]));
                        Assert.Equal(i + 1, Ctx.Deps.StorageController.GetStars(level, "rules"));
                    }
                }
                finally
                {
                    // Removes the stars under the "rules" key and the unlock-order PlayerPrefs
                    // entry so no stars are left for later runs.
                    StorageController.DeleteScore(level, "rules");
                    PlayerPrefs.DeleteKey("EndlessStarUnlockOrder" + StorageController.GetScoreKey(level.Uuid, "rules"));
                }
            });
        }

        // Sharing: a map string is either "=" + a saved game's bytes, or gzip-compressed level text, both in
        // base64; text that is neither gives no level.
        [Fact]
        public void MapStrings_SavedMapAndLevelTextBothReadBack()
        {
            game.Run(() =>
            {
                GameFixture.StartLevel();
                string text = File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "Levels", "main", "prague", "level.txt"));
                using (MemoryStream packed = new MemoryStream())
                {
                    // The inner using disposes the GZipStream before packed.ToArray, so the gzip
                    // trailer is written; reading the buffer inside it would give an incomplete
                    // stream.
                    using (GZipStream gzip = new GZipStream(packed, CompressionMode.Compress))
                    {
                        gzip.Write(Encoding.UTF8.GetBytes(text));
                    }
                    Level.Level fromText = Convert.ToBase64String(packed.ToArray()).MapStringToLevel();
                    // Read from text: the uuid comes from the level text, MapString is that same
                    // text and there is no SavedMap.
                    Assert.Equal(("prague", text), (fromText.LevelDefinition.Uuid, fromText.MapString));
                    Assert.Null(fromText.SavedMap);
                }

                byte[] saved = Ctx.Deps.StorageController.SerializeSave(new SavedGame(null)).GetAwaiter().GetResult();
                // The leading "=" marks the base64 as saved-game bytes, here of a SavedGame
                // serialized from the running game.
                Level.Level fromSave = ("=" + Convert.ToBase64String(saved)).MapStringToLevel();
                Assert.Equal("prague", fromSave.LevelDefinition.Uuid);
                Assert.NotNull(fromSave.SavedMap);

                // Text that is neither form yields null rather than throwing.
                Assert.Null("not a map!".MapStringToLevel());
            });
        }

        // Level text: the old pipe header ("campaign" is prague, S is the score model, an old game version); grid rows
        // up to the first section; station and tunnel-length lines of the wrong shape are skipped.
        [Fact]
        public void Codec_OldHeaderAndMalformedLinesSkipped()
        {
            game.Run(() =>
            {
                // The header is pipe-separated; grid rows run until the first "+++" section line.
                string text = string.Join("\n",
                    "Old map|campaign|0|1|S",
                    "~--A--~",
                    " ~-B-~",
                    "+++stations",
                    "A = Alpha",
                    "bad = x = y",
                    "B = Beta | 1 0 | 5 6 0 8",
                    "C = Gamma | 1 | 1 2 3 4",
                    "+++length overrides",
                    "Tunnel x 5",
                    "Bridge 1 5",
                    "Tunnel 3 7");
                Level.Level level = LevelStorage.Codec.ParseLevel(text);
                Assert.Equal(("prague", ScoringModel.Score, "1.0.13"), (level.LevelDefinition.Uuid, level.LevelDefinition.ScoringModel, level.LevelDefinition.GameVersion));
                // Both grid rows come back unchanged, leading spaces included.
                Assert.Equal(new[] { "~--A--~", " ~-B-~" }, level.RailNetwork.Grid.Select(row => new string(row)));
                // "bad = x = y" and the Gamma line, whose middle part has one number, are skipped;
                // only Alpha and Beta are kept.
                Assert.Equal(new[] { "Alpha", "Beta" }, level.RailNetwork.Stations.Select(s => s.name));
                var beta = level.RailNetwork.Stations[1];
                // From Beta's "1 0" and "5 6 0 8": may be initial, freight 5, ic 6, com 8 and no
                // reg.
                Assert.Equal((true, 5, 6, 8, (int?)null), (beta.mayBeInitial, beta.freight, beta.ic, beta.com, beta.reg));
                // Of the three length lines only "Tunnel 3 7" is kept, with value 7; "Tunnel x 5"
                // and "Bridge 1 5" are dropped.
                Assert.Equal(7, Assert.Single(level.RailNetwork.LengthOverrides).Value);
            });
        }
    }
}
