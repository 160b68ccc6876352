// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Data): ids, users and result codes; see README.
namespace Steamworks
{
    public struct SteamId
    {
        public ulong Value;

        public SteamId(ulong value)
        {
            Value = value;
        }

        public static implicit operator ulong(SteamId id)
        {
            return id.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct AppId
    {
        public uint Value;

        public static implicit operator AppId(uint value)
        {
            return new AppId { Value = value };
        }

        public static implicit operator AppId(int value)
        {
            return new AppId { Value = (uint)value };
        }

        public static implicit operator uint(AppId id)
        {
            return id.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    public struct Friend
    {
        public SteamId Id;

        public Friend(SteamId id)
        {
            Id = id;
        }

        public bool IsMe => Id == SteamClient.SteamId;

        // Only the local user is known by name; nobody else can be asked for theirs offline.
        public string Name => IsMe ? SteamClient.Name : Id.ToString();

        public override string ToString()
        {
            return $"{Name} ({Id})";
        }
    }

    public enum Result
    {
        None = 0,
        OK = 1,
        /// <summary>
        /// NotLoggedOn, FileNotFound and LimitExceeded are 2, 3 and 4 here, not Steam's numbers for
        /// these results (21, 9 and 25). Compare these by name, never by number.
        /// </summary>
        NotLoggedOn,
        FileNotFound,
        LimitExceeded
    }
}

namespace Steamworks.Data
{
    public struct PublishedFileId
    {
        public ulong Value;

        public static implicit operator PublishedFileId(ulong value)
        {
            return new PublishedFileId { Value = value };
        }

        public static implicit operator ulong(PublishedFileId id)
        {
            return id.Value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }
}
