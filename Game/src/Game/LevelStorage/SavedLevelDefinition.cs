/*
 * Serializable flat copy of a level definition's settings, used to persist levels. From copies a
 * LevelDefinition into the fields and LevelDefinition() rebuilds one, so the two must stay in
 * step. Time spans are kept as minutes in doubles.
 */
using System;

namespace Game.LevelStorage
{
	[Serializable]
	public class SavedLevelDefinition
	{
		public string GameVersion;
		public string Name;
		public string Uuid;
		public string MapAuthor;
		public int InitialScore;
		public bool ContractsEnabled;
		public bool ConfirmEachContract;
		public bool SaveLoadPossible;
		public bool BuildingEnabled;
		public bool Endless;
		public bool HasInventory;
		public Level.ScoringModel ScoringModel;
		public bool Favorited;
		public int PerfectScore;
		/// <summary>
		/// Minutes as a double: a 90-second timeout is stored as 1.5, and a null timeout as 0.
		/// </summary>
		public double TrainEnterTimeout;
		public int Difficulty;
		public int Trains;
		public int Stations;
		public double TotalMinutes;
		public bool StoredAsSavedMap;

		public static SavedLevelDefinition From(Level.LevelDefinition levelDefinition)
		{
			return new SavedLevelDefinition
			{
				Name = levelDefinition.Name,
				Uuid = levelDefinition.Uuid,
				GameVersion = levelDefinition.GameVersion,
				InitialScore = levelDefinition.InitialScore,
				ContractsEnabled = levelDefinition.ContractsEnabled,
				ConfirmEachContract = levelDefinition.ConfirmEachContract,
				SaveLoadPossible = levelDefinition.SaveLoadPossible,
				BuildingEnabled = levelDefinition.UnrestrictedBuildingEnabled,
				Endless = levelDefinition.Endless,
				HasInventory = levelDefinition.HasInventory,
				ScoringModel = levelDefinition.ScoringModel,
				PerfectScore = levelDefinition.PerfectScore,
				TrainEnterTimeout = levelDefinition.TrainEnterTimeout?.TotalMinutes ?? 0,
				Difficulty = levelDefinition.Difficulty,
				TotalMinutes = levelDefinition.TotalTime?.TotalMinutes ?? 0,
				Trains = levelDefinition.Trains,
				Stations = levelDefinition.Stations,
				StoredAsSavedMap = levelDefinition.StoredAsSavedMap,
				MapAuthor = levelDefinition.MapAuthor,
			};
		}

		public Level.LevelDefinition LevelDefinition()
		{
			// Arguments are positional, so their order must match the LevelDefinition constructor;
			// a null time span saved as 0 comes back as 0 minutes.
			return new Level.LevelDefinition(Name, Uuid, GameVersion, InitialScore, ContractsEnabled, ConfirmEachContract, SaveLoadPossible,
				BuildingEnabled, Endless, HasInventory, ScoringModel, PerfectScore, TrainEnterTimeout, Difficulty, TotalMinutes,
				Trains, Stations, StoredAsSavedMap, MapAuthor);
		}
	}
}
