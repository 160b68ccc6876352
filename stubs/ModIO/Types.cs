// Stand-in for mod.io Unity plugin (ModIO): results, ids, profiles and terms as plain holders; see README.
namespace ModIO
{
    public struct Result
    {
        private readonly bool succeeded;
        public string message;

        private Result(bool succeeded, string message)
        {
            this.succeeded = succeeded;
            this.message = message;
        }

        internal static Result Ok => new Result(true, string.Empty);

        internal static Result Fail(string message)
        {
            return new Result(false, message);
        }

        public bool Succeeded()
        {
            return succeeded;
        }
    }

    public struct ResultAnd<T>
    {
        public Result result;
        public T value;

        internal ResultAnd(Result result, T value)
        {
            this.result = result;
            this.value = value;
        }
    }

    public struct ModId
    {
        public long id;

        public ModId(long id)
        {
            this.id = id;
        }

        public static explicit operator long(ModId modId)
        {
            return modId.id;
        }

        public override string ToString()
        {
            return id.ToString();
        }
    }

    public enum ModRating
    {
        None,
        Negative,
        Positive
    }

    /// <summary>
    /// Only Installed is defined here. The plugin's own event type also has kinds for downloads,
    /// updates and uninstalls.
    /// </summary>
    public enum ModManagementEventType
    {
        Installed
    }

    public delegate void ModManagementEventDelegate(ModManagementEventType eventType, ModId modId, Result eventResult);

    public struct ModProfile
    {
        public ModId id;
        public string profilePageUrl;
    }

    public struct UserInstalledMod
    {
        public ModProfile modProfile;
        public string directory;
    }

    public struct UserProfile
    {
        public string username;
    }

    public class ModProfileDetails
    {
        public ModId? modId;
        public string name;
        public string summary;
        public UnityEngine.Texture2D logo;
    }

    public class ModfileDetails
    {
        public ModId? modId;
        public string directory;
    }

    public class CreationToken
    {
    }

    public struct TermsHash
    {
    }

    public struct TermsOfUseLink
    {
        public string name;
        public string url;
        public bool required;
    }

    public struct TermsOfUse
    {
        public string termsOfUse;
        public TermsOfUseLink[] links;
        public TermsHash hash;
    }
}
