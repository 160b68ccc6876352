/*
 * Defines a user-generated-content backend that locates level folders, reports when fetching has
 * finished, and opens, removes, votes on and uploads levels asynchronously. Two static helpers
 * turn a level's scoring model and difficulty into display labels.
 */
using System.Threading.Tasks;
using Game.Level;

namespace Game.LevelStorage
{
	public interface IUgcConnector<in TID>
	{
		void Init();

		string[] LevelDirPaths();

		string LevelDirPath(string ugcId);

		bool FetchFinished { get; }

		Task OpenMapInBrowserAsync(LevelDefinition levelDefinition);

		void Update();

		void OnEnable();

		Task RemoveMapAsync(LevelDefinition level);

		Task<bool> VoteAsync(LevelDefinition levelDefinition, bool vote);

		Task<UserVote> GetUserVote(LevelDefinition levelDefinition);

		Task<UgcUploadResult> UploadAsync(LevelDefinition levelDefinition);

		Task<UgcBackendAvailable> IsBackendAvailableAsync();

		string GetItemDescriptionLong(LevelDefinition levelDefinition);

		/// <summary>
		/// None and any unlisted model give an empty label.
		/// </summary>
		protected static string ScoringModelToString(LevelDefinition levelDefinition) => levelDefinition.ScoringModel switch
		{
			ScoringModel.Score => "Timetable",
			ScoringModel.Economy => "Endless",
			ScoringModel.RushHour => "Rush Hour",
			_ => ""
		};

		/// <summary>
		/// Only 1 to 5 are named; 0 and every other value read Unrated.
		/// </summary>
		protected static string DifficultyToString(LevelDefinition levelDefinition) => levelDefinition.Difficulty switch
		{
			1 => "Basic",
			2 => "Easy",
			3 => "Moderate",
			4 => "Challenging",
			5 => "Ludicrous",
			_ => "Unrated"
		};
	}
}
