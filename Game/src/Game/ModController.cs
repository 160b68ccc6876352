/*
 * Finds and starts game mods at startup, and answers DLC ownership checks through Steam. Start
 * first loads one assembly that is referenced directly. It then scans each subfolder of the
 * persistent-data mods folder, loading the DLL named after that folder or, if there is none, every
 * DLL in it. Each loaded assembly is searched for public classes that implement IGameMod. Each
 * such class is created, kept in activeMods, handed the current dependencies and enabled. Later
 * context changes go to each active mod in list order, and each is awaited before the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Game.Context;
using Game.Mod;
using Steamworks;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Game
{
    public class ModController : MonoBehaviour, IModController
    {
        /// <summary>
        /// Holds mods in the order they were activated, which is also the order in which
        /// ContextChanged notifies them.
        /// </summary>
        private List<IGameMod> activeMods = new();
        private const string ModsDirectory = "mods";
        public enum Dlc
        {
            Soundtrack,
            HappyPassengers,
            ExpectDelays
        }

        private void Awake()
        {
            DontDestroyOnLoad(gameObject);
            // The object persists across scene loads, so a fresh copy can appear with a later
            // scene; whenever more than one exists during Awake, the waking one destroys itself.
            if (FindObjectsOfType(GetType()).Length > 1)
                Destroy(gameObject);
        }

        private void Start()
        {
            //Used to skip dynamic referencing using mod manager and reference directly
            var exampleModAssembly = Assembly.Load("EndlessHints");
            // This runs before the folder scan, so this mod is active even when no mods folder
            // exists.
            LoadGameMod(exampleModAssembly);

            var modDirectories = Path.Combine(Application.persistentDataPath, ModsDirectory);

            if (!Directory.Exists(modDirectories))
                return;

            var modDirectoryPaths = Directory.GetDirectories(modDirectories);

            foreach (var path in modDirectoryPaths)
            {
                // Example: for folder mods/Foo, only mods/Foo/Foo.dll is loaded when it exists,
                // and any other DLLs beside it are ignored.
                var dllMain = Path.Combine(path, Path.GetFileName(path) + ".dll");
                if (File.Exists(dllMain))
                {
                    var assembly = LoadAssembly(dllMain);
                    if (assembly != null)
                        LoadGameMod(assembly);
                }
                else
                {
                    Debug.LogWarning($"No {dllMain} found. Loading all DLLs in that directory...");

                    // As a fallback, every DLL in the folder is loaded and scanned; a helper
                    // library with no IGameMod class loads but activates nothing.
                    var allDlls = Directory.GetFiles(path, "*.dll");
                    foreach (var file in allDlls)
                    {
                        var assembly = LoadAssembly(file);
                        if (assembly != null)
                            LoadGameMod(assembly);
                    }
                }
            }
        }

        // LoadFrom throws on a file that is not a valid assembly; such a file is logged and
        // skipped (null) so the rest of the mods still load.
        private static Assembly LoadAssembly(string file)
        {
            try
            {
                return Assembly.LoadFrom(file);
            }
            catch (BadImageFormatException e)
            {
                Debug.LogWarning($"Skipping {file}: not a valid managed assembly.");
                Debug.LogException(e);
                return null;
            }
        }

        private void ActivateGameMod(IGameMod mod)
        {
            activeMods.Add(mod);
            // Dependencies are passed before OnEnable. The returned task is not awaited, so
            // OnEnable can run before an asynchronous context handler has finished.
            mod.OnContextChanged(Ctx.Deps);
            mod.OnEnable();
        }

        public async Task ContextChanged(IControllers controllers)
        {
            // Mods are awaited one at a time, so a slow handler delays every mod after it, and an
            // exception stops the remaining mods from hearing the change.
            foreach (var mod in activeMods) await mod.OnContextChanged(controllers);
        }

        private void LoadGameMod(Assembly assembly)
        {
            try
            {
                // IsClass excludes interfaces. Every matching public class is created with its
                // parameterless constructor, so one assembly can activate several mods; an
                // exception from any of them ends the scan of that assembly at that type.
                assembly.GetExportedTypes().Where(type => typeof(IGameMod).IsAssignableFrom(type) && type.IsClass)
                    .ForEach(type =>
                    {
                        var instance = (IGameMod)Activator.CreateInstance(type);
                        if (instance == null)
                            return;

                        Debug.Log($"Loaded MOD: {assembly.FullName}. Location: {assembly.Location}");
                        ActivateGameMod(instance);
                    });
            }
            catch (ReflectionTypeLoadException exception)
            {
                // Each per-type loader message is logged on its own before the exception itself,
                // so a dependency that failed to load can be seen.
                Debug.LogError($"Exception during loading MOD: {assembly.FullName}. Location: {assembly.Location}");
                foreach (var e in exception.LoaderExceptions)
                    Debug.LogError($"Loading exception: {e.Message}");

                Debug.LogException(exception);
            }
            catch (Exception e)
            {
                Debug.LogError($"Exception during loading MOD: {assembly.FullName}. Location: {assembly.Location}");
                Debug.LogException(e);
            }
        }

        public bool IsDlcOwned(Dlc dlc)
        {
            // The enum value is mapped to a Steam app id for the installed check; a value outside
            // the enum, such as a cast integer, throws instead.
            return SteamApps.IsDlcInstalled(dlc switch
            {
                Dlc.Soundtrack => 2788780,
                Dlc.HappyPassengers => 2943430,
                // The Expect Delays app id is not written anywhere in this code; 0 names no app, so
                // Steam answers not installed until the real id is filled in.
                Dlc.ExpectDelays => 0,
                _ => throw new ArgumentException($"Unknown DLC {dlc}")
            });
        }
    }
}
