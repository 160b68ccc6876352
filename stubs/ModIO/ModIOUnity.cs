// Stand-in for mod.io Unity plugin (ModIO): never signed in, no server; uploads, downloads and sign-in fail; installed mods come from a local folder; see README.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ModIO
{
    public static class ModIOUnity
    {
        internal static readonly Result NotAuthenticated = Result.Fail("mod.io: no user is signed in");
        internal static readonly Result NoServer = Result.Fail("mod.io: the server cannot be reached");

        private static bool initialized;
        private static ModManagementEventDelegate modManagementDelegate;

        // <persistentDataPath>/mod.io/<mod id>/ holds one installed mod each.
        internal static string InstalledRoot => Path.Combine(UnityEngine.Application.persistentDataPath, "mod.io");

        /// <summary>
        /// The profile identifier is ignored, and initialization here always succeeds. The real
        /// plugin loads its settings and can return a failed result.
        /// </summary>
        public static Result InitializeForUser(string userProfileIdentifier)
        {
            initialized = true;
            return Result.Ok;
        }

        public static bool IsInitialized()
        {
            return initialized;
        }

        internal static void Shutdown()
        {
            initialized = false;
            modManagementDelegate = null;
        }

        // Kept for install events, which never come: nothing is downloaded.
        public static Result EnableModManagement(ModManagementEventDelegate modManagementEventDelegate)
        {
            if (!initialized)
            {
                return Result.Fail("mod.io: not initialized");
            }
            modManagementDelegate = modManagementEventDelegate;
            return Result.Ok;
        }

        public static CreationToken GenerateCreationToken()
        {
            return new CreationToken();
        }

        /// <summary>
        /// The callback runs synchronously, before this method returns. The real plugin answers
        /// only after a server request.
        /// </summary>
        public static void GetCurrentUser(Action<ResultAnd<UserProfile>> callback)
        {
            callback(new ResultAnd<UserProfile>(NotAuthenticated, default));
        }

        /// <summary>
        /// includeDisabledMods is ignored here. Every folder whose name parses as a long counts as
        /// an installed mod, ordered by id, and all other folders are skipped.
        /// </summary>
        public static UserInstalledMod[] GetInstalledModsForUser(out Result result, bool includeDisabledMods)
        {
            if (!initialized)
            {
                result = Result.Fail("mod.io: not initialized");
                return Array.Empty<UserInstalledMod>();
            }
            result = Result.Ok;
            if (!Directory.Exists(InstalledRoot))
            {
                return Array.Empty<UserInstalledMod>();
            }
            return Directory.GetDirectories(InstalledRoot)
                .Select(path => (path, ok: long.TryParse(Path.GetFileName(path), out var id), id))
                .Where(entry => entry.ok)
                .OrderBy(entry => entry.id)
                .Select(entry => new UserInstalledMod
                {
                    modProfile = new ModProfile { id = new ModId(entry.id) },
                    directory = entry.path
                })
                .ToArray();
        }
    }

    public static class ModIOUnityAsync
    {
        private static Task<Result> Answer(Result result)
        {
            return Task.FromResult(result);
        }

        public static Task<Result> IsAuthenticated()
        {
            return Answer(ModIOUnity.NotAuthenticated);
        }

        public static Task<ResultAnd<TermsOfUse>> GetTermsOfUse()
        {
            return Task.FromResult(new ResultAnd<TermsOfUse>(ModIOUnity.NoServer, default));
        }

        public static Task<Result> RequestAuthenticationEmail(string emailaddress)
        {
            return Answer(ModIOUnity.NoServer);
        }

        public static Task<Result> SubmitEmailSecurityCode(string securityCode)
        {
            return Answer(ModIOUnity.NoServer);
        }

        public static Task<Result> AuthenticateUserViaSteam(string steamToken, string emailAddress, TermsHash? hash)
        {
            return Answer(ModIOUnity.NoServer);
        }

        public static Task Shutdown()
        {
            ModIOUnity.Shutdown();
            return Task.CompletedTask;
        }

        public static Task<Result> FetchUpdates()
        {
            return Answer(ModIOUnity.NoServer);
        }

        public static Task<Result> RateMod(ModId modId, ModRating rating)
        {
            return Answer(ModIOUnity.NotAuthenticated);
        }

        public static Task<ResultAnd<ModRating>> GetCurrentUserRatingFor(ModId modId)
        {
            return Task.FromResult(new ResultAnd<ModRating>(ModIOUnity.NotAuthenticated, ModRating.None));
        }

        public static Task<ResultAnd<ModId>> CreateModProfile(CreationToken token, ModProfileDetails modProfileDetails)
        {
            return Task.FromResult(new ResultAnd<ModId>(ModIOUnity.NotAuthenticated, default));
        }

        public static Task<Result> EditModProfile(ModProfileDetails modProfile)
        {
            return Answer(ModIOUnity.NotAuthenticated);
        }

        public static Task<Result> UploadModfile(ModfileDetails modfile)
        {
            return Answer(ModIOUnity.NotAuthenticated);
        }

        public static Task<Result> UnsubscribeFromMod(ModId modId)
        {
            return Answer(ModIOUnity.NotAuthenticated);
        }

        public static Task<ResultAnd<ModProfile>> GetMod(ModId modId)
        {
            return Task.FromResult(new ResultAnd<ModProfile>(ModIOUnity.NoServer, default));
        }
    }
}
