/*
 * Declares access to levels hosted on external services. It covers directory paths per service,
 * sharing and opening levels in the workshop, removing maps, voting, fetch status, uploading,
 * checking backend availability, long descriptions and activating mod.io.
 */
using System.Threading.Tasks;
using UnityEngine;
using Game.Contract;
using Game.Level;

namespace Game.LevelStorage
{
    public interface IUgcStorageController
    {
        string[] LevelDirPaths(ExternalStorage externalStorage);
        string LevelDirPath(ExternalStorage externalStorage, string ugcId);
        Task<bool> SharedInWorkshop(ExternalStorage externalStorage, LevelDefinition levelDefinition);
        void OpenInWorkshop(ExternalStorage externalStorage, LevelDefinition levelDefinition);
        void RemoveMap(LevelDefinition level);
        Task<bool> VoteAsync(LevelDefinition levelDefinition, bool vote);
        Task<UserVote> GetUserVoteAsync(LevelDefinition levelDefinition);
        bool IsFetchFinished(Storage storage);
        Task<UgcUploadResult> Upload(LevelDefinition levelDefinition, ExternalStorage externalStorage);
        Task<UgcBackendAvailable> IsBackendAvailableAsync(ExternalStorage storage);
        string GetItemDescriptionLong(LevelDefinition levelDefinition);
        void ActivateModIo();
    }

    /// <summary>
    /// The user's vote on a level, with None as the value for no vote.
    /// </summary>
    public enum UserVote
    {
        Up, Down, None
    }
}
