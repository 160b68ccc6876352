// Stand-in for Facepunch.Steamworks (Steamworks, Steamworks.Ugc): workshop items read from a local folder under persistentDataPath, no downloads, uploads fail; see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Steamworks.Data;

namespace Steamworks
{
    public static class SteamUGC
    {
        // Raised by Item.Subscribe / Item.Unsubscribe; nothing is ever downloaded, so OnItemInstalled stays silent.
        public static event Action<AppId, PublishedFileId> OnItemSubscribed;
        public static event Action<AppId, PublishedFileId> OnItemInstalled;
        public static event Action<AppId, PublishedFileId> OnItemUnsubscribed;

        /// <summary>
        /// Items count as subscribed unless their id is in this set. The set lasts only for the
        /// run, whereas Steam keeps subscriptions on its servers.
        /// </summary>
        private static readonly HashSet<ulong> Unsubscribed = new HashSet<ulong>();
        private static readonly HashSet<ulong> PlaytimeTracked = new HashSet<ulong>();

        // <persistentDataPath>/Steam Workshop/<published file id>/ holds one item each.
        internal static string ItemsRoot => Path.Combine(UnityEngine.Application.persistentDataPath, "Steam Workshop");

        internal static List<ulong> LocalItemIds()
        {
            if (!System.IO.Directory.Exists(ItemsRoot))
            {
                return new List<ulong>();
            }
            return System.IO.Directory.GetDirectories(ItemsRoot)
                .Select(path => ulong.TryParse(Path.GetFileName(path), out var id) ? id : 0UL)
                .Where(id => id != 0)
                .OrderBy(id => id)
                .ToList();
        }

        internal static bool IsSubscribed(ulong id)
        {
            lock (Unsubscribed)
            {
                return !Unsubscribed.Contains(id);
            }
        }

        internal static void SetSubscribed(ulong id, bool subscribed)
        {
            lock (Unsubscribed)
            {
                if (subscribed)
                {
                    Unsubscribed.Remove(id);
                }
                else
                {
                    Unsubscribed.Add(id);
                }
            }
            if (subscribed)
            {
                OnItemSubscribed?.Invoke(SteamClient.AppId, id);
            }
            else
            {
                OnItemUnsubscribed?.Invoke(SteamClient.AppId, id);
            }
        }

        /// <summary>
        /// This always yields true and nothing reaches Steam. Facepunch yields whether the Steam
        /// call succeeded.
        /// </summary>
        public static Task<bool> StartPlaytimeTracking(PublishedFileId fileId)
        {
            lock (PlaytimeTracked)
            {
                PlaytimeTracked.Add(fileId.Value);
            }
            return Task.FromResult(true);
        }

        public static Task<bool> StopPlaytimeTracking(PublishedFileId fileId)
        {
            lock (PlaytimeTracked)
            {
                return Task.FromResult(PlaytimeTracked.Remove(fileId.Value));
            }
        }
    }
}

namespace Steamworks.Ugc
{
    public struct Query
    {
        private const int PageSize = 50;

        private PublishedFileId[] fileIds;
        private bool subscribedOnly;

        public static Query Items => new Query();

        public Query WithFileId(params PublishedFileId[] files)
        {
            fileIds = files;
            return this;
        }

        /// <summary>
        /// Only the running user's id turns the filter on. For any other id, every local item is
        /// returned, where Facepunch would query that user's subscriptions.
        /// </summary>
        public Query WhereUserSubscribed(SteamId user)
        {
            subscribedOnly = user == SteamClient.SteamId;
            return this;
        }

        public Query WithLongDescription(bool longDescription = true)
        {
            return this;
        }

        // Pages start at 1.
        public Task<ResultPage?> GetPageAsync(int page)
        {
            IEnumerable<ulong> ids = SteamUGC.LocalItemIds();
            if (fileIds != null)
            {
                var wanted = fileIds.Select(id => id.Value).ToList();
                ids = ids.Where(wanted.Contains);
            }
            if (subscribedOnly)
            {
                ids = ids.Where(SteamUGC.IsSubscribed);
            }
            var entries = ids.Skip((page - 1) * PageSize).Take(PageSize)
                .Select(id => new Item(id))
                .ToList();
            return Task.FromResult<ResultPage?>(new ResultPage(entries));
        }
    }

    public struct ResultPage : IDisposable
    {
        public IEnumerable<Item> Entries { get; }

        public int ResultCount => Entries.Count();

        internal ResultPage(List<Item> entries)
        {
            Entries = entries;
        }

        public void Dispose()
        {
        }
    }

    public struct UserItemVote
    {
        public bool VotedUp;
        public bool VotedDown;
        public bool VoteSkipped;
    }

    public struct Item
    {
        public PublishedFileId Id { get; }

        public string Directory { get; }

        internal Item(PublishedFileId id)
        {
            Id = id;
            Directory = Path.Combine(SteamUGC.ItemsRoot, id.Value.ToString());
        }

        // A local folder carries no description.
        public string Description => string.Empty;

        public bool IsInstalled => System.IO.Directory.Exists(Directory);

        public bool IsSubscribed => IsInstalled && SteamUGC.IsSubscribed(Id.Value);

        /// <summary>
        /// This always yields true and nothing is fetched, so an item with no local folder still
        /// reports IsSubscribed false. Facepunch reports the Steam call's result, and Steam then
        /// downloads the item.
        /// </summary>
        public Task<bool> Subscribe()
        {
            SteamUGC.SetSubscribed(Id.Value, true);
            return Task.FromResult(true);
        }

        public Task<bool> Unsubscribe()
        {
            SteamUGC.SetSubscribed(Id.Value, false);
            return Task.FromResult(true);
        }

        // Nothing is downloaded: only an item already in the local folder counts.
        public Task<bool> DownloadAsync(Action<float> progress = null)
        {
            if (IsInstalled)
            {
                progress?.Invoke(1f);
            }
            return Task.FromResult(IsInstalled);
        }

        // Votes need the workshop server; the offline user is not logged on.
        public Task<Result?> Vote(bool up)
        {
            return Task.FromResult<Result?>(Result.NotLoggedOn);
        }

        public Task<UserItemVote?> GetUserVote()
        {
            return Task.FromResult<UserItemVote?>(null);
        }
    }

    public struct PublishResult
    {
        public Result Result;
        public PublishedFileId FileId;
        public bool NeedsWorkshopAgreement;

        public bool Success => Result == Result.OK;
    }

    public struct Editor
    {
        private PublishedFileId fileId;
        private string title;
        private string contentFolder;
        private List<string> tags;
        private bool publicVisible;
        private string metaData;
        private string previewFile;
        private AppId appId;

        public Editor(PublishedFileId fileId) : this()
        {
            this.fileId = fileId;
        }

        public static Editor NewCommunityFile => new Editor();

        public Editor WithTitle(string t)
        {
            title = t;
            return this;
        }

        public Editor WithContent(string folderName)
        {
            contentFolder = folderName;
            return this;
        }

        public Editor WithTag(string tag)
        {
            tags ??= new List<string>();
            tags.Add(tag);
            return this;
        }

        public Editor WithPublicVisibility()
        {
            publicVisible = true;
            return this;
        }

        public Editor WithMetaData(string data)
        {
            metaData = data;
            return this;
        }

        public Editor WithPreviewFile(string path)
        {
            previewFile = path;
            return this;
        }

        public Editor ForAppId(AppId id)
        {
            appId = id;
            return this;
        }

        // Uploads need the workshop server; the offline user is not logged on, so no file id is assigned.
        public Task<PublishResult> SubmitAsync()
        {
            return Task.FromResult(new PublishResult { Result = Result.NotLoggedOn, FileId = fileId });
        }
    }
}
