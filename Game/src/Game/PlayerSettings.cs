/*
 * Keeps the player's preferences, progress counters and per-item flags as named PlayerPrefs
 * entries, with a matching get and set method for each. Getters pass their own fallback to
 * PlayerPrefs, so an absent key yields a default that is never written back. Some entries use one
 * key per map, score, building item, stat, achievement or colour, built by joining a fixed prefix
 * to the caller's id. The Clear methods delete groups of keys so that the getters fall back to
 * their defaults again. GetUiScale also migrates an old stored scale once, and the accessibility
 * list records which colour keys a reset can remove.
 */
using System;
using System.Collections.Generic;
using Game.Achievements;
using Game.Context;
using static Game.Score.IncreasingScore;
using Newtonsoft.Json;
using UnityEngine;
using Utils;


namespace Game
{
	/// <summary>
	/// Static store for player preferences and progress, all kept in Unity PlayerPrefs. Values are
	/// written but not flushed here, so they persist when Unity saves PlayerPrefs. Booleans are
	/// stored as ints: 1 means true and any other value reads as false.
	/// </summary>
	public static class PlayerSettings
	{
		/// <summary>
		/// Key names for PlayerPrefs. Most accessors below pass the same text as a literal rather
		/// than naming the constant, so a key has to stay identical in both places for reads,
		/// writes and deletes to reach the same entry.
		/// </summary>
		private const string FirstTimePlayer = "FirstTimePlayer";

		private const string IntroTextWelcome = "IntroTextWelcome2";

		private const string ShowModalAfterUpgrade = "ShowModalAfterUpgrade";

		private const string FinishedLevels = "FinishedLevels";

		private const string TimetablePlayTime = "TimetablePlayTime";

		private const string EndlessPlayTime = "EndlessPlayTime";

		private const string EndlessHappyPassengersPlayTime = "EndlessHappyPassengersPlayTime";

		private const string WavesPlayTime = "WavesPlayTime";

		private const string EditorTime = "EditorTime";

		private const string PlayedWavesOfChaos = "Options.PlayedWavesOfChaos";

		private const string BenchmarkReference = "BenchmarkReference";

		private const string MuteRushNarrations = "MuteRushNarrations";

		private const string StoryStarted = "StoryStarted";

		private const string StoryPromptedForTimetableMode = "StoryPromptedForTimetableMode";

		private const string FavoriteMaps = "FavoriteMaps";

		private const string LastSelectedMapsCategory = "LastSelectedMapsCategory";

		private const string MapDetailsVisibility = "MapDetailsVisibility";

		private const string MapDifficultyVisibility = "MapDifficultyVisibility";

		/// <summary>
		/// Prefix for per-map keys; the trailing period sits between the prefix and the map uuid
		/// that SetLastMapAction and GetLastMapAction append.
		/// </summary>
		private const string LastMapAction = "LastMapAction.";

		private const string ContextPanelCollapsed = "ContextPanelCollapsed";

		private const string LastPlayedEndlessVersion = "LastPlayedEndlessVersion";

		private const string LastUsedShuntingAdvanceTime = "LastUsedShuntingAdvanceTime";

		private const string VictoryScreenGraphLastShown = "VictoryScreenGraphLastShown";

		private const string VictoryScreenLeaderboardLastShown = "VictoryScreenLeadeboardLastShown";

		private const string EndlessStarUnlockOrder = "EndlessStarUnlockOrder";

		private const string HappyPassengersDiamondUnlocked = "HappyPassengersDiamondUnlocked";

		private const string HappyPassengersEnabledForNewGame = "HappyPassengersEnabledForNewGame";

		private const string ExpectDelaysEnabledForNewGame = "ExpectDelaysEnabledForNewGame";

		private const string DisruptionFrequencyForNewGame = "DisruptionFrequencyForNewGame";

		private const string DegradationSpeedForNewGame = "DegradationSpeedForNewGame";

		private const string StartingDegradationForNewGame = "StartingDegradationForNewGame";

		private const string ArrivalJitterAmountForNewGame = "ArrivalJitterAmountForNewGame";

		private const string EnabledIncidentsForNewGame = "EnabledIncidentsForNewGame";

		private const string ConstructionTimeEnabledForNewGame = "ConstructionTimeEnabledForNewGame";

		private const string StationInfoPanelTimeOffset = "StationInfoPanel.TimeOffset";

		private const string MusicVolumeKey = "MusicVolume6";

		private const string MasterVolumeKey = "MasterVolume5";

		private const string AmbientVolumeKey = "AmbientVolume5";

		private const string SoundVolumeKey = "SoundVolume5";

		private const string AlertsVolumeKey = "AlertsVolume5";

		private const string VoiceVolumeKey = "VoiceVolume5";

		private const string MuteOnBackgroundKey = "Music.MuteOnBackground";

		private const string UiScaleKey = "UiScale";

		private const string UiScaleRecalculatedKey = "UiScaleRecalculated";

		private const string BlackBackground = "Options.BlackBackground";

		private const string ChromaticAberration = "Options.ChromaticAberration";

		private const string Lights = "Options.2dlights";

		private const string TrainParticles = "Options.TrainParticles";

		private const string Vignette = "Options.Vignette";

		private const string Vsync = "Options.Vsync";

		private const string FpsLimit = "Options.FpsLimit";

		private const string Language = "Options.Language";

		private const string PreviousLanguage = "Options.PreviousLanguage";

		/// <summary>
		/// Prefix for per-colour keys; the colour name passed to the colour methods is appended
		/// after the period.
		/// </summary>
		private const string AccessibilityOptions = "Accessibility.";

		private const string SubtitlesEnabled = "Options.SubtitlesEnabled";

		private const string LocalizedStationsEnabled = "Options.LocalizedStationsEnabled";

		private const string CursorHintsEnabled = "Options.CursorHintsEnabled";

		private const string KeyBinds = "Options.KeyBinds";

		private const string DefaultSecondaryAction = "Options.DefaultSecondaryAction";

		private const string EmptySpaceSecondaryAction = "Options.EmptySpaceSecondaryAction";

		private const string PreferredBulldozingAction = "Options.PreferredBulldozingAction";

		/// <summary>
		/// Prefix for per-building shortcut keys, followed by the building item id.
		/// </summary>
		private const string BuildButtonShortcuts = "BuildButtonShortcuts.";

		private const string LeaderboardSubmissions = "Options.LeaderboardSubmissions";

		private const string ConnectorSearchLimit = "Options.ConnectorSearchLimit";

		private const string FocusToRouteInOfferedContractFocusView = "Options.FocusToRouteInOfferedContractFocusView";

		/// <summary>
		/// Prefix for stat keys. Both the int and the float stat accessors use it, and
		/// ClearAchievements deletes keys built from it.
		/// </summary>
		private const string Stats = "Stats.";

		/// <summary>
		/// Prefix for achievement flags, followed by the achievement name; ClearAchievements builds
		/// the same keys to delete them.
		/// </summary>
		private const string AchievementsState = "Achievements.State.";

		private const string AnalyticsConsent = "DataPrivacy.AnalyticsConsent";

		private const string ModIoEnabled = "Options.ModIoEnabled";

		private const string FinishedTutorialKey = "FinishedTutorial";

		private const string ColoredStations = "Options.ColoredStations";

		private const string ShowSpeedColorsConstruction = "Options.ShowSpeedColorsConstruction";

		private const string PlatformOrdering = "Options.PlatformOrdering";

		private const string Lod2ZoomTreshold = "Options.Lod2ZoomTreshold";

		private const string TrainRewardVisibility = "Options.TrainRewardVisibility";

		private const string ControllerVibration = "Options.ControllerVibration";

		private const string TimeSpeed2Multiplier = "Options.TimeSpeed.2";

		private const string TimeSpeed3Multiplier = "Options.TimeSpeed.3";

		private const string TimeSpeed4Multiplier = "Options.TimeSpeed.4";

		private const string DontShowHints = "Options.DontShowHints";

		private const string MouseLight = "Options.MouseLight";

		private const string HappyPassengersHintShown = "HappyPassengersHintShown";
		
		/// <summary>
		/// Shares the "Debug." prefix with the ValidateGameState key that HasValidateGameState
		/// reads inline.
		/// </summary>
		private const string SnapshotPlayerLog = "Debug.SnapshotPlayerLog";

		/// <summary>
		/// Written as 1 or 0; IsFirstTimePlayer treats only 1 as true, so writing false makes every
		/// later check return false.
		/// </summary>
		public static void SetFirstTimePlayer(bool value)
		{
			PlayerPrefs.SetInt("FirstTimePlayer", value ? 1 : 0);
		}

		public static bool IsFirstTimePlayer()
		{
			// Defaults to 1, so a missing key means first-time player.
			return PlayerPrefs.GetInt("FirstTimePlayer", 1) == 1;
		}

		/// <summary>
		/// Reads as true until IntroTextSeen writes 1. Any stored value other than 0 hides the
		/// text, not only 1.
		/// </summary>
		public static bool ShouldShowIntroText()
		{
			return PlayerPrefs.GetInt("IntroTextWelcome2", 0) == 0;
		}

		/// <summary>
		/// The only writer of this key; there is no way here to make the intro text show again
		/// apart from deleting the key.
		/// </summary>
		public static void IntroTextSeen()
		{
			PlayerPrefs.SetInt("IntroTextWelcome2", 1);
		}

		public static void SetShowModalAfterUpgrade(bool value)
		{
			PlayerPrefs.SetInt("ShowModalAfterUpgrade", value ? 1 : 0);
		}

		public static bool GetShowModalAfterUpgrade()
		{
			// A missing key counts as true, so the modal shows until it is explicitly turned off.
			return !PlayerPrefs.HasKey("ShowModalAfterUpgrade") || PlayerPrefs.GetInt("ShowModalAfterUpgrade") == 1;
		}

		/// <summary>
		/// Returns the stored text unchanged, or an empty string when nothing was ever saved; any
		/// splitting or parsing of the list is left to the caller.
		/// </summary>
		public static string GetFinishedLevels()
		{
			return PlayerPrefs.GetString("FinishedLevels");
		}

		/// <summary>
		/// Replaces the whole stored value, so a caller adding one level must pass the full updated
		/// text.
		/// </summary>
		public static void SetFinishedLevels(string uuids)
		{
			PlayerPrefs.SetString("FinishedLevels", uuids);
		}

		/// <summary>
		/// Stores a whole number of minutes. Each play-time getter has no explicit fallback, so a
		/// mode never played reads as 0.
		/// </summary>
		public static void SetTimetablePlayTime(int minutes)
		{
			PlayerPrefs.SetInt("TimetablePlayTime", minutes);
		}

		public static int GetTimetablePlayTime()
		{
			return PlayerPrefs.GetInt("TimetablePlayTime");
		}

		public static void SetEndlessPlayTime(int minutes)
		{
			PlayerPrefs.SetInt("EndlessPlayTime", minutes);
		}

		public static int GetEndlessPlayTime()
		{
			return PlayerPrefs.GetInt("EndlessPlayTime");
		}

		public static void SetEndlessHappyPassengersPlayTime(int minutes)
		{
			PlayerPrefs.SetInt("EndlessHappyPassengersPlayTime", minutes);
		}

		public static int GetEndlessHappyPassengersPlayTime()
		{
			return PlayerPrefs.GetInt("EndlessHappyPassengersPlayTime");
		}

		public static void SetWavesPlayTime(int minutes)
		{
			PlayerPrefs.SetInt("WavesPlayTime", minutes);
		}

		public static int GetWavesPlayTime()
		{
			return PlayerPrefs.GetInt("WavesPlayTime");
		}

		public static void SetEditorTime(int minutes)
		{
			PlayerPrefs.SetInt("EditorTime", minutes);
		}

		public static int GetEditorTime()
		{
			return PlayerPrefs.GetInt("EditorTime");
		}

		public static bool HasPlayedWavesOfChaos()
		{
			return PlayerPrefs.GetInt("Options.PlayedWavesOfChaos", 0) == 1;
		}

		public static void SetPlayedWavesOfChaos(bool value)
		{
			PlayerPrefs.SetInt("Options.PlayedWavesOfChaos", value ? 1 : 0);
		}

		/// <summary>
		/// With no stored value the fallback is the name of BenchmarkDomain.Global, which parses
		/// back to Global.
		/// </summary>
		public static BenchmarkDomain GetBenchmarkReference()
		{
			String domain = PlayerPrefs.GetString("BenchmarkReference", BenchmarkDomain.Global.ToString());
			// Enum.Parse throws if the stored name no longer matches a BenchmarkDomain member, for
			// example after a member is renamed.
			return (BenchmarkDomain) Enum.Parse(typeof(BenchmarkDomain), domain);
		}

		/// <summary>
		/// The enum is stored by name rather than by number, so reordering BenchmarkDomain members
		/// keeps saved choices but renaming one does not.
		/// </summary>
		public static void SetBenchmarkReference(BenchmarkDomain benchmarkDomainReference)
		{
			PlayerPrefs.SetString("BenchmarkReference", benchmarkDomainReference.ToString());
		}

		/// <summary>
		/// No fallback is given, so an absent key reads as 0 and narrations count as not muted.
		/// </summary>
		public static bool HasMutedRushNarrations()
		{
			return PlayerPrefs.GetInt("MuteRushNarrations") == 1;
		}

		public static void SetMuteRushNarrations( bool value )
		{
			PlayerPrefs.SetInt("MuteRushNarrations", value ? 1 : 0);
		}

		/// <summary>
		/// Story progress flags default to false; only a stored 1 counts as started or prompted.
		/// </summary>
		public static bool HasStoryStarted() 
		{
			return PlayerPrefs.GetInt("StoryStarted", 0) == 1;
		}

		public static void SetStoryStarted(bool value )
		{
			PlayerPrefs.SetInt("StoryStarted", value ? 1 : 0);
		}

		public static bool WasPromptedForTimetableMode() 
		{
			return PlayerPrefs.GetInt("StoryPromptedForTimetableMode", 0) == 1;
		}

		public static void SetStoryPromptedForTimetableMode(bool value )
		{
			PlayerPrefs.SetInt("StoryPromptedForTimetableMode", value ? 1 : 0);
		}

		/// <summary>
		/// Reads the current list, flips one id and writes the list back. For example, with ["a"]
		/// stored, toggling "b" gives ["a","b"], and toggling "a" then gives ["b"].
		/// </summary>
		public static void ToggleMapFavorited(string mapId)
		{
			List<string> favorites = GetFavoriteMaps();

			// Toggle: an id already present is removed, otherwise it is added. Only the first
			// match is removed, so a duplicate id already stored would stay.
			if (favorites.Count > 0 && favorites.Contains(mapId))
			{
				favorites.Remove(mapId);
			}
			else
			{
				favorites.Add(mapId);
			}
			
			// The full list is rewritten as a JSON array on every toggle.
			string json = JsonConvert.SerializeObject(favorites);
			PlayerPrefs.SetString(FavoriteMaps, json);
		}

		/// <summary>
		/// Each call deserialises a new list, so changes a caller makes to the returned list are
		/// not stored unless written through ToggleMapFavorited.
		/// </summary>
		public static List<string> GetFavoriteMaps()
		{
			List<string> output = new List<string>();
			string json = PlayerPrefs.GetString(FavoriteMaps);

			// With no stored value the result is an empty list. If the stored text is the JSON
			// literal null, deserialisation returns null, and callers get that null.
			if (!String.IsNullOrEmpty(json))
			{
				// Text that is not a JSON array of strings makes DeserializeObject throw, and
				// nothing here catches it.
				output = JsonConvert.DeserializeObject<List<string>>(json);
			}
			
			return output;
		}

		public static void SetLastSelectedMapsCategory(int mapsCategoryIndex)
		{
			PlayerPrefs.SetInt("LastSelectedMapsCategory", mapsCategoryIndex);
		}

		/// <summary>
		/// With nothing stored, category index 1 is returned rather than 0.
		/// </summary>
		public static int GetLastSelectedMapsCategory()
		{
			return PlayerPrefs.GetInt("LastSelectedMapsCategory", 1);
		}

		public static void SetMapDetailsVisibility(bool visible)
		{
			PlayerPrefs.SetInt("MapDetailsVisibility", visible ? 1 : 0);
		}

		/// <summary>
		/// Both map panel visibility flags default to visible when no value is stored.
		/// </summary>
		public static bool GetMapDetailsVisibility()
		{
			return PlayerPrefs.GetInt("MapDetailsVisibility", 1) == 1;
		}

		public static void SetMapDifficultyVisibility(bool visible)
		{
			PlayerPrefs.SetInt("MapDifficultyVisibility", visible ? 1 : 0);
		}

		public static bool GetMapDifficultyVisibility()
		{
			return PlayerPrefs.GetInt("MapDifficultyVisibility", 1) == 1;
		}

		/// <summary>
		/// A null or empty uuid produces the bare prefix as the key, so all such calls share one
		/// entry.
		/// </summary>
		public static void SetLastMapAction(string mapUuid, string lastAction)
		{
			// One key per map, built from the prefix plus the map uuid.
			PlayerPrefs.SetString(LastMapAction + mapUuid, lastAction);
		}

		public static string GetLastMapAction(string mapUuid)
		{
			// Returns null when no action has been stored for this map.
			return PlayerPrefs.GetString(LastMapAction + mapUuid, null);
		}

		public static void SetContextPanelCollapsed(bool collapsed)
		{
			PlayerPrefs.SetInt("ContextPanelCollapsed", collapsed ? 1 : 0);
		}

		public static bool GetContextPanelCollapsed()
		{
			return PlayerPrefs.GetInt("ContextPanelCollapsed", 1) == 1; // Default to collapsed
		}

		public static void SetLastPlayedEndlessVersion(string version)
		{
			PlayerPrefs.SetString("LastPlayedEndlessVersion", version);
		}

		/// <summary>
		/// Returns an empty string, not null, when no version has been stored.
		/// </summary>
		public static string GetLastPlayedEndlessVersion()
		{
			return PlayerPrefs.GetString("LastPlayedEndlessVersion", string.Empty);
		}

		public static void SetLastUsedShuntingAdvanceTime(TimeSpan advanceTime)
		{
			// Stored as float minutes, so sub-minute precision depends on float rounding. The
			// getter's default is 5 minutes.
			PlayerPrefs.SetFloat("LastUsedShuntingAdvanceTime", (float) advanceTime.TotalMinutes);
		}

		/// <summary>
		/// The stored float is widened to double before conversion. For example, a stored 2.5 gives
		/// 2 minutes 30 seconds, and an absent key gives 5 minutes.
		/// </summary>
		public static TimeSpan GetLastUsedShuntingAdvanceTime()
		{
			return TimeSpan.FromMinutes((double) PlayerPrefs.GetFloat("LastUsedShuntingAdvanceTime", 5));
		}

		public static void SetVictoryScreenGraphLastShown(bool shown)
		{
			PlayerPrefs.SetInt("VictoryScreenGraphLastShown", shown ? 1 : 0);
		}

		/// <summary>
		/// Both victory-screen flags default to false, so neither view counts as last shown until a
		/// setter writes 1.
		/// </summary>
		public static bool GetVictoryScreenGraphLastShown()
		{
			return PlayerPrefs.GetInt("VictoryScreenGraphLastShown", 0) == 1;
		}

		public static void SetVictoryScreenLeaderboardLastShown(bool shown)
		{
			PlayerPrefs.SetInt("VictoryScreenLeadeboardLastShown", shown ? 1 : 0);
		}

		public static bool GetVictoryScreenLeaderboardLastShown()
		{
			return PlayerPrefs.GetInt("VictoryScreenLeadeboardLastShown", 0) == 1;
		}

		public static void SetEndlessStarUnlockOrder(string scoreKey, string unlockedStars)
		{
			// The key is the prefix concatenated directly with scoreKey, with no separator.
			PlayerPrefs.SetString("EndlessStarUnlockOrder" + scoreKey, unlockedStars);
		}

		public static string GetEndlessStarUnlockOrder(string scoreKey)
		{
			// "xxxx" is returned when no order has been stored for this score key.
			return PlayerPrefs.GetString("EndlessStarUnlockOrder" + scoreKey, "xxxx");
		}

		/// <summary>
		/// Same key scheme as the star unlock order, prefix followed directly by scoreKey, so each
		/// score key has its own flag.
		/// </summary>
		public static void SetHappyPassengersDiamondUnlocked(string scoreKey, bool unlocked)
		{
			PlayerPrefs.SetInt("HappyPassengersDiamondUnlocked" + scoreKey, unlocked ? 1 : 0);
		}

		/// <summary>
		/// An unknown score key reads as not unlocked.
		/// </summary>
		public static bool GetHappyPassengersDiamondUnlocked(string scoreKey)
		{
			return PlayerPrefs.GetInt("HappyPassengersDiamondUnlocked" + scoreKey, 0) == 1;
		}

		public static void SetHappyPassengersEnabledForNewGame(bool enabled)
		{
			PlayerPrefs.SetInt("HappyPassengersEnabledForNewGame", enabled ? 1 : 0);
		}

		/// <summary>
		/// Happy passengers and construction time default to enabled for a new game; expect delays
		/// defaults to disabled.
		/// </summary>
		public static bool GetHappyPassengersEnabledForNewGame()
		{
			return PlayerPrefs.GetInt("HappyPassengersEnabledForNewGame", 1) == 1;
		}

		public static void SetExpectDelaysEnabledForNewGame(bool enabled)
		{
			PlayerPrefs.SetInt(ExpectDelaysEnabledForNewGame, enabled ? 1 : 0);
		}

		public static bool GetExpectDelaysEnabledForNewGame()
		{
			return PlayerPrefs.GetInt(ExpectDelaysEnabledForNewGame, 0) == 1;
		}

		public static void SetDisruptionFrequencyForNewGame(int value)
		{
			PlayerPrefs.SetInt(DisruptionFrequencyForNewGame, value);
		}

		/// <summary>
		/// Returns a plain int rather than the enum; the fallback is the numeric value of
		/// DisruptionFrequency.Normal.
		/// </summary>
		public static int GetDisruptionFrequencyForNewGame()
		{
			return PlayerPrefs.GetInt(DisruptionFrequencyForNewGame, (int) Maintenance.DisruptionFrequency.Normal);
		}

		public static void SetDegradationSpeedForNewGame(Level.DegradationSpeed value)
		{
			PlayerPrefs.SetInt(DegradationSpeedForNewGame, (int) value);
		}

		/// <summary>
		/// The stored int is cast back without a range check, so a number that matches no member
		/// comes back as an undefined enum value. The starting degradation and arrival jitter
		/// getters below behave the same way.
		/// </summary>
		public static Level.DegradationSpeed GetDegradationSpeedForNewGame()
		{
			return (Level.DegradationSpeed) PlayerPrefs.GetInt(DegradationSpeedForNewGame, (int) Level.DegradationSpeed.Normal);
		}

		public static void SetStartingDegradationForNewGame(Level.StartingDegradation value)
		{
			PlayerPrefs.SetInt(StartingDegradationForNewGame, (int) value);
		}

		public static Level.StartingDegradation GetStartingDegradationForNewGame()
		{
			return (Level.StartingDegradation) PlayerPrefs.GetInt(StartingDegradationForNewGame, (int) Level.StartingDegradation.Normal);
		}

		public static void SetArrivalJitterAmountForNewGame(Level.ArrivalJitterAmount value)
		{
			PlayerPrefs.SetInt(ArrivalJitterAmountForNewGame, (int) value);
		}

		public static Level.ArrivalJitterAmount GetArrivalJitterAmountForNewGame()
		{
			return (Level.ArrivalJitterAmount) PlayerPrefs.GetInt(ArrivalJitterAmountForNewGame, (int) Level.ArrivalJitterAmount.Normal);
		}

		/// <summary>
		/// The value is stored as its int, so the getter returns exactly the bits that were saved,
		/// including any combination of members.
		/// </summary>
		public static void SetEnabledIncidentsForNewGame(Maintenance.RandomIncidentTypes value)
		{
			PlayerPrefs.SetInt(EnabledIncidentsForNewGame, (int) value);
		}

		public static Maintenance.RandomIncidentTypes GetEnabledIncidentsForNewGame()
		{
			// When nothing is stored, RandomIncidentTypes.All is returned.
			return (Maintenance.RandomIncidentTypes) PlayerPrefs.GetInt(EnabledIncidentsForNewGame, (int) Maintenance.RandomIncidentTypes.All);
		}

		public static void SetConstructionTimeEnabledForNewGame(bool enabled)
		{
			PlayerPrefs.SetInt(ConstructionTimeEnabledForNewGame, enabled ? 1 : 0);
		}

		public static bool GetConstructionTimeEnabledForNewGame()
		{
			return PlayerPrefs.GetInt(ConstructionTimeEnabledForNewGame, 1) == 1;
		}

		public static void SetHappyPassengersHintShown(bool shown)
		{
			PlayerPrefs.SetInt("HappyPassengersHintShown", shown ? 1 : 0);
		}

		/// <summary>
		/// Reads as false until the hint is marked as shown.
		/// </summary>
		public static bool GetHappyPassengersHintShown()
		{
			return PlayerPrefs.GetInt("HappyPassengersHintShown", 0) == 1;
		}

		public static float GetMusicVolume()
		{	
			// All volumes default to -10. The music key carries a different suffix from the
			// others, and ClearAudio uses the same names.
			return PlayerPrefs.GetFloat("MusicVolume6", -10f);
		}

		/// <summary>
		/// The value is stored as given, with no clamping; each volume setter below works the same
		/// way.
		/// </summary>
		public static void SetMusicVolume(float value)
		{
			PlayerPrefs.SetFloat("MusicVolume6", value);
		}

		public static float GetMasterVolume()
		{
			return PlayerPrefs.GetFloat("MasterVolume5", -10f);
		}

		public static void SetMasterVolume(float value)
		{
			PlayerPrefs.SetFloat("MasterVolume5", value);
		}

		public static float GetAmbientVolume()
		{
			return PlayerPrefs.GetFloat("AmbientVolume5", -10f);
		}

		public static void SetAmbientVolume(float value)
		{
			PlayerPrefs.SetFloat("AmbientVolume5", value);
		}

		public static float GetSoundVolume()
		{
			return PlayerPrefs.GetFloat("SoundVolume5", -10f);
		}

		public static void SetSoundVolume(float value)
		{
			PlayerPrefs.SetFloat("SoundVolume5", value);
		}

		public static float GetAlertsVolume()
		{
			return PlayerPrefs.GetFloat("AlertsVolume5", -10f);
		}

		public static void SetAlertsVolume(float value)
		{
			PlayerPrefs.SetFloat("AlertsVolume5", value);
		}

		public static float GetVoiceVolume()
		{
			return PlayerPrefs.GetFloat("VoiceVolume5", -10f);
		}

		public static void SetVoiceVolume(float value)
		{
			PlayerPrefs.SetFloat("VoiceVolume5", value);
		}

		public static bool GetMuteOnBackground()
		{
			return PlayerPrefs.GetInt("Music.MuteOnBackground", 1) == 1;
		}

		public static void SetMuteOnBackground(bool value)
		{
			PlayerPrefs.SetInt("Music.MuteOnBackground", value ? 1 : 0);
		}

		public static float GetUiScale()
		{
			// Runs once for a scale stored before recalculation existed. The stored value is
			// divided by the current factor and clamped to 15..100, then marked as recalculated so
			// later reads skip this. For example, 60 with a factor of 1.5 becomes 40, and 300 with
			// a factor of 2 becomes 150, which is clamped to 100.
			if (PlayerPrefs.HasKey("UiScale") && !PlayerPrefs.HasKey("UiScaleRecalculated"))
			{
				// Recalculate old values to account for larger diagonal resolutions TPD-1118
				float uiScale = PlayerPrefs.GetFloat("UiScale") / UiScalingUtils.GetUiScaleFactor();
				// A factor of zero gives infinity from float division, which this Min turns into
				// 100.
				uiScale = Math.Min(100f, uiScale);
				uiScale = Math.Max(15f, uiScale);
				// Setting the flag is what makes the migration run once. Without it each read
				// would divide again, so 60 with a factor of 1.5 would become 40, then about 26.7,
				// and so on.
				PlayerPrefs.SetInt("UiScaleRecalculated", 1);
				PlayerPrefs.SetFloat("UiScale", uiScale);
			}
			
			// When no scale was ever stored, the safe default is returned without being written. A
			// later read therefore recomputes it, and the recalculation branch never runs for it.
			return PlayerPrefs.GetFloat("UiScale", UiScalingUtils.GetUiScaleSafeDefault());
		}

		public static void SetUiScale(float value)
		{
			// The flag is set alongside the value so that a freshly chosen scale is never divided
			// again by the migration in GetUiScale.
			PlayerPrefs.SetInt("UiScaleRecalculated", 1);
			PlayerPrefs.SetFloat("UiScale", value);
		}

		/// <summary>
		/// No fallback is given, so black background reads as off until set; vsync below behaves
		/// the same way.
		/// </summary>
		public static bool GetBlackBackground()
		{
			return PlayerPrefs.GetInt("Options.BlackBackground") == 1;
		}

		public static void SetBlackBackground(bool value)
		{
			PlayerPrefs.SetInt("Options.BlackBackground", value ? 1 : 0);
		}

		/// <summary>
		/// Chromatic aberration, 2D lights, train particles, vignette and mouse light all default
		/// to on when no value is stored.
		/// </summary>
		public static bool GetChromaticAberration()
		{
			return PlayerPrefs.GetInt("Options.ChromaticAberration", 1) == 1;
		}

		public static void SetChromaticAberration(bool value)
		{
			PlayerPrefs.SetInt("Options.ChromaticAberration", value ? 1 : 0);
		}

		public static bool Get2dLights()
		{
			return PlayerPrefs.GetInt("Options.2dlights", 1) == 1;
		}

		public static void Set2dLights(bool value)
		{
			PlayerPrefs.SetInt("Options.2dlights", value ? 1 : 0);
		}

		public static bool GetTrainParticles()
		{
			return PlayerPrefs.GetInt("Options.TrainParticles", 1) == 1;
		}

		public static void SetTrainParticles(bool value)
		{
			PlayerPrefs.SetInt("Options.TrainParticles", value ? 1 : 0);
		}

		public static bool GetVignette()
		{
			return PlayerPrefs.GetInt("Options.Vignette", 1) == 1;
		}

		public static void SetVignette(bool value)
		{
			PlayerPrefs.SetInt("Options.Vignette", value ? 1 : 0);
		}

		public static bool GetVsync()
		{
			return PlayerPrefs.GetInt("Options.Vsync") == 1;
		}

		public static void SetVsync(bool value)
		{
			PlayerPrefs.SetInt("Options.Vsync", value ? 1 : 0);
		}

		public static int GetFpsLimit()
		{
			// An absent key gives 0; the getter does not interpret the number.
			return PlayerPrefs.GetInt("Options.FpsLimit", 0);
		}

		public static void SetFpsLimit(int value)
		{
			PlayerPrefs.SetInt("Options.FpsLimit", value);
		}

		/// <summary>
		/// Stored as float minutes like the shunting time. A negative offset round-trips too: -30
		/// minutes is stored as -30 and read back as -30 minutes.
		/// </summary>
		public static void SetStationInfoPanelTimeOffset(TimeSpan value)
		{
			PlayerPrefs.SetFloat("StationInfoPanel.TimeOffset", (float) value.TotalMinutes);
		}

		/// <summary>
		/// With nothing stored the offset is zero.
		/// </summary>
		public static TimeSpan GetStationInfoPanelTimeOffset()
		{
			return TimeSpan.FromMinutes(PlayerPrefs.GetFloat("StationInfoPanel.TimeOffset", 0));
		}

		/// <summary>
		/// Returns an empty string when no language has been chosen; the previous-language getter
		/// below does the same.
		/// </summary>
		public static string GetLanguage()
		{
			return PlayerPrefs.GetString("Options.Language");
		}

		public static void SetLanguage(string language)
		{
			PlayerPrefs.SetString("Options.Language", language);
		}

		public static string GetPreviousLanguage()
		{
			return PlayerPrefs.GetString("Options.PreviousLanguage");
		}

		public static void SetPreviousLanguage(string previousLanguage)
		{
			PlayerPrefs.SetString("Options.PreviousLanguage", previousLanguage);
		}

		/// <summary>
		/// Holds only the colour keys set or read during this session. ClearAccessibility can
		/// delete only these, so stored colours that were not touched since launch survive a reset.
		/// </summary>
		private static List<string> accessibilityKeys = new List<string>();

		public static void SetColorPreference(string colorName, Color preferredColor)
		{
			// The colour is saved as RGBA hex without a leading '#', which GetColorPreference adds
			// back before parsing.
			PlayerPrefs.SetString("Accessibility."+colorName, ColorUtility.ToHtmlStringRGBA(preferredColor));
			// A colour set twice is added twice. The later delete of a missing key does no harm.
			accessibilityKeys.Add("Accessibility."+colorName);
		}

		/// <summary>
		/// Builds the key the same way as SetColorPreference, so a colour saved there is found
		/// here; defaultColor is used only when the key is absent.
		/// </summary>
		public static Color GetColorPreference(string colorName, Color defaultColor)
		{
			if (PlayerPrefs.HasKey("Accessibility."+colorName))
			{
				Color loadedColor;
				// The hex is stored without '#', so it is prefixed here. If parsing fails,
				// loadedColor is left at its default and that value is returned instead of
				// defaultColor.
				ColorUtility.TryParseHtmlString("#"+PlayerPrefs.GetString("Accessibility."+colorName), out loadedColor);
				// Registers the key so a reset in this session also removes colours that were only
				// loaded.
				if(!accessibilityKeys.Contains("Accessibility."+colorName))
				{
					accessibilityKeys.Add("Accessibility."+colorName);
				}
				return loadedColor;
			}
			return defaultColor;
		}

		public static bool GetSubtitlesEnabled()
		{
			return PlayerPrefs.GetInt("Options.SubtitlesEnabled", 1) == 1; // Default value = 1;
		}

		public static void SetSubtitlesEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.SubtitlesEnabled", value ? 1 : 0);
		}

		public static bool GetLocalizedStationsEnabled()
		{
			return PlayerPrefs.GetInt("Options.LocalizedStationsEnabled", 1) == 1; // Default value = 1;
		}

		public static void SetLocalizedStationsEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.LocalizedStationsEnabled", value ? 1 : 0);
		}

		public static bool GetCursorHintsEnabled()
		{
			return PlayerPrefs.GetInt("Options.CursorHintsEnabled", 1) == 1; // Default value = 1;
		}

		public static void SetCursorHintsEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.CursorHintsEnabled", value ? 1 : 0);
		}

		/// <summary>
		/// The text is stored verbatim; its format is decided by the caller.
		/// </summary>
		public static void SetKeyBinds(string keyBinds)
		{
			PlayerPrefs.SetString("Options.KeyBinds", keyBinds);
		}

		/// <summary>
		/// Returns null, not an empty string, when no key binds have been saved.
		/// </summary>
		public static string GetKeyBinds()
		{
			return PlayerPrefs.GetString("Options.KeyBinds", null);
		}

		public static void SetDefaultSecondaryAction(ActionReference actionReference)
		{
			PlayerPrefs.SetInt("Options.DefaultSecondaryAction", (int) actionReference);
		}

		public static ActionReference GetDefaultSecondaryAction()
		{
			// Enums are stored as ints, so reordering ActionReference members would remap saved
			// choices.
			return (ActionReference) PlayerPrefs.GetInt("Options.DefaultSecondaryAction", (int) ActionReference.Nothing);
		}

		public static void SetEmptySpaceSecondaryAction(ActionReference actionReference)
		{
			PlayerPrefs.SetInt("Options.EmptySpaceSecondaryAction", (int)actionReference);
		}

		/// <summary>
		/// With nothing stored, a right-click or similar secondary action on empty space defaults
		/// to ActionReference.CloseConstruction.
		/// </summary>
		public static ActionReference GetEmptySpaceSecondaryAction()
		{
			return (ActionReference)PlayerPrefs.GetInt("Options.EmptySpaceSecondaryAction", (int)ActionReference.CloseConstruction);
		}

		public static void SetPreferredBulldozingAction(ActionReference actionReference)
		{
			PlayerPrefs.SetInt("Options.PreferredBulldozingAction", (int) actionReference);
		}

		/// <summary>
		/// Defaults to ActionReference.Bulldoze when nothing is stored.
		/// </summary>
		public static ActionReference GetPreferredBulldozingAction()
		{
			return (ActionReference) PlayerPrefs.GetInt("Options.PreferredBulldozingAction", (int) ActionReference.Bulldoze);
		}

		/// <summary>
		/// One key per building item, the prefix followed by the item id; no uniqueness check stops
		/// two items from holding the same number.
		/// </summary>
		public static void SetBuildButtonShortcut(string buildingItemId, int boundNumber)
		{
			PlayerPrefs.SetInt("BuildButtonShortcuts." + buildingItemId, boundNumber);
		}

		public static int GetBuildButtonShortcut(string buildingItemId)
		{
			// -1 means no shortcut is bound.
			return PlayerPrefs.GetInt("BuildButtonShortcuts." + buildingItemId, -1);
		}

		public static bool GetMouseLight()
		{
			return PlayerPrefs.GetInt("Options.MouseLight", 1) == 1;
		}

		public static void SetMouseLight(bool value)
		{
			PlayerPrefs.SetInt("Options.MouseLight", value ? 1 : 0);
		}

		public static bool GetLeaderboardSubmissionEnabled()
		{
			// Leaderboard submission is on unless turned off.
			return PlayerPrefs.GetInt("Options.LeaderboardSubmissions", 1) == 1;
		}

		public static void SetLeaderboardSubmissionEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.LeaderboardSubmissions", value ? 1 : 0);
		}

		public static int GetConnectorSearchLimit()
		{
			// Returns 50 when no limit has been stored; the setter accepts any int.
			return PlayerPrefs.GetInt("Options.ConnectorSearchLimit", 50);
		}

		public static void SetConnectorSearchLimit(int value)
		{
			PlayerPrefs.SetInt("Options.ConnectorSearchLimit", value);
		}

		public static bool GetFocusToRouteInOfferedContractFocusViewEnabled()
		{
			// No fallback is given, so this focus option starts disabled.
			return PlayerPrefs.GetInt("Options.FocusToRouteInOfferedContractFocusView") == 1;
		}

		public static void SetFocusToRouteInOfferedContractFocusViewEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.FocusToRouteInOfferedContractFocusView", value ? 1 : 0);
		}

		/// <summary>
		/// A missing stat reads as 0. The int and float accessors build the same key from the same
		/// name, so a stat name should be used with only one of the two types.
		/// </summary>
		public static int GetStatInt(string statName)
		{
			return PlayerPrefs.GetInt("Stats." + statName);
		}

		public static void SetStatInt(string statName, int value)
		{
			PlayerPrefs.SetInt("Stats." + statName, value);
		}

		public static float GetStatFloat(string statName)
		{
			return PlayerPrefs.GetFloat("Stats." + statName);
		}

		public static void SetStatFloat(string statName, float value)
		{
			PlayerPrefs.SetFloat("Stats." + statName, value);
		}

		public static bool GetAchievementState(string achievementName)
		{
			// An achievement with no stored state reads as locked.
			return PlayerPrefs.GetInt("Achievements.State." + achievementName) == 1;
		}

		public static void SetAchievementState(string achievementName, bool unlocked)
		{
			PlayerPrefs.SetInt("Achievements.State." + achievementName, unlocked ? 1 : 0);
		}

		public static bool GetAnalyticsConsent()
		{
			// The consent flag is 1 unless the player has stored 0.
			return PlayerPrefs.GetInt("DataPrivacy.AnalyticsConsent", 1) == 1;
		}

		public static void SetAnalyticsConsent(bool value)
		{
			PlayerPrefs.SetInt("DataPrivacy.AnalyticsConsent", value ? 1 : 0);
		}

		public static void SetModIoEnabled(bool value)
		{
			PlayerPrefs.SetInt("Options.ModIoEnabled", value ? 1 : 0);
		}

		public static bool GetModIoEnabled()
		{
			// Mod support reads as disabled until explicitly set.
			return PlayerPrefs.GetInt("Options.ModIoEnabled", 0) == 1;
		}

		public static void SetShowSpeedColorsConstruction(bool value)
		{
			PlayerPrefs.SetInt("Options.ShowSpeedColorsConstruction", value ? 1 : 0);
		}

		public static bool GetShowSpeedColorsConstruction()
		{
			// No fallback is given, so speed colours during construction start off.
			return PlayerPrefs.GetInt("Options.ShowSpeedColorsConstruction") == 1;
		}

		public static void SetPlatformOrdering(PlatformOrdering value)
		{
			PlayerPrefs.SetInt(PlatformOrdering, (int)value);
		}

		/// <summary>
		/// The key comes from the PlatformOrdering constant; with nothing stored, ordering value 0
		/// is returned.
		/// </summary>
		public static PlatformOrdering GetPlatformOrdering()
		{
			// An out-of-range stored int casts to an undefined PlatformOrdering value without
			// throwing.
			return (PlatformOrdering)(PlayerPrefs.GetInt(PlatformOrdering, 0));
		}

		public static void SetLod2ZoomTreshold(float value)
		{
			PlayerPrefs.SetFloat(Lod2ZoomTreshold, value);
		}

		public static float GetLod2ZoomTreshold()
		{
			// Returns 2300 when no threshold has been stored; the setter stores any float
			// unchanged.
			return PlayerPrefs.GetFloat(Lod2ZoomTreshold, 2300f);
		}

		public static void SetTrainRewardVisibility(bool value)
		{
			PlayerPrefs.SetInt(TrainRewardVisibility, value ? 1 : 0);
		}

		public static bool GetTrainRewardVisibility()
		{
			// Train rewards and controller vibration both read as enabled until set to false.
			return PlayerPrefs.GetInt(TrainRewardVisibility, 1) == 1; // Default to being displayed
		}

		public static void SetControllerVibration(bool value)
		{
			PlayerPrefs.SetInt(ControllerVibration, value ? 1 : 0);
		}

		public static bool GetControllerVibration()
		{
			return PlayerPrefs.GetInt(ControllerVibration, 1) == 1; // Default to being enabled
		}

		public static void SetTimeSpeed2Multiplier(float value)
		{
			PlayerPrefs.SetFloat(TimeSpeed2Multiplier, value);
		}

		public static float GetTimeSpeed2Multiplier()
		{
			// The three time speed multipliers default to 3, 10 and 25 for speeds 2, 3 and 4.
			return PlayerPrefs.GetFloat(TimeSpeed2Multiplier, 3f);
		}

		public static void SetTimeSpeed3Multiplier(float value)
		{
			PlayerPrefs.SetFloat(TimeSpeed3Multiplier, value);
		}

		public static float GetTimeSpeed3Multiplier()
		{
			return PlayerPrefs.GetFloat(TimeSpeed3Multiplier, 10f);
		}

		public static void SetTimeSpeed4Multiplier(float value)
		{
			PlayerPrefs.SetFloat(TimeSpeed4Multiplier, value);
		}

		public static float GetTimeSpeed4Multiplier()
		{
			return PlayerPrefs.GetFloat(TimeSpeed4Multiplier, 25f);
		}

		public static void SetDontShowHints(bool value)
		{
			PlayerPrefs.SetInt(DontShowHints, value ? 1 : 0);
		}

		public static bool GetDontShowHints()
		{
			return PlayerPrefs.GetInt(DontShowHints, 0) == 1; // Default to being shown
		}

		/// <summary>
		/// Resets gameplay options to their getter defaults by deleting the keys. DontShowHints,
		/// TrainRewardVisibility and ControllerVibration are not touched here.
		/// </summary>
		public static void ClearGameplay()
		{
			// After these deletes the getters return leaderboard submission on, search limit 50,
			// speed colours off, platform ordering 0, zoom threshold 2300 and multipliers 3, 10
			// and 25.
			PlayerPrefs.DeleteKey("Options.LeaderboardSubmissions");
			PlayerPrefs.DeleteKey("Options.ConnectorSearchLimit");
			PlayerPrefs.DeleteKey("Options.ShowSpeedColorsConstruction");
			PlayerPrefs.DeleteKey(PlatformOrdering);
			PlayerPrefs.DeleteKey(Lod2ZoomTreshold);
			PlayerPrefs.DeleteKey(TimeSpeed2Multiplier);
			PlayerPrefs.DeleteKey(TimeSpeed3Multiplier);
			PlayerPrefs.DeleteKey(TimeSpeed4Multiplier);
		}

		/// <summary>
		/// UiScaleRecalculated is deleted together with UiScale, so the next scale read falls back
		/// to the safe default.
		/// </summary>
		public static void ClearVideo()
		{
			// Afterwards FPS limit reads 0, vsync and black background read off, and chromatic
			// aberration, particles, 2D lights, vignette and mouse light read on.
			PlayerPrefs.DeleteKey("Options.FpsLimit");
			PlayerPrefs.DeleteKey("Options.Vsync");
			PlayerPrefs.DeleteKey("UiScale");
			PlayerPrefs.DeleteKey("UiScaleRecalculated");
			PlayerPrefs.DeleteKey("Options.BlackBackground");
			PlayerPrefs.DeleteKey("Options.ChromaticAberration");
			PlayerPrefs.DeleteKey("Options.TrainParticles");
			PlayerPrefs.DeleteKey("Options.2dlights");
			PlayerPrefs.DeleteKey("Options.Vignette");
			PlayerPrefs.DeleteKey("Options.MouseLight");
		}

		public static void ClearAudio()
		{
			// Afterwards every volume reads -10 and mute-on-background reads on.
			PlayerPrefs.DeleteKey("MasterVolume5");
			PlayerPrefs.DeleteKey("AlertsVolume5");
			PlayerPrefs.DeleteKey("SoundVolume5");
			PlayerPrefs.DeleteKey("MusicVolume6");
			PlayerPrefs.DeleteKey("AmbientVolume5");
			PlayerPrefs.DeleteKey("VoiceVolume5");
			PlayerPrefs.DeleteKey("Music.MuteOnBackground");
		}

		/// <summary>
		/// Afterwards the secondary action reads Nothing, the empty-space action CloseConstruction
		/// and bulldozing Bulldoze. Key binds and build button shortcuts are not deleted here.
		/// </summary>
		public static void ClearControls()
		{
			PlayerPrefs.DeleteKey("Options.DefaultSecondaryAction");
			PlayerPrefs.DeleteKey("Options.EmptySpaceSecondaryAction");
			PlayerPrefs.DeleteKey("Options.PreferredBulldozingAction");
		}

		/// <summary>
		/// Deletes only the keys recorded in accessibilityKeys. The list is not emptied, so a later
		/// call deletes the same keys again along with any added since; subtitle, station name and
		/// cursor hint options are not touched.
		/// </summary>
		public static void ClearAccessibility()
		{
			foreach(var key in accessibilityKeys)
			{
				PlayerPrefs.DeleteKey(key);
			}
		}

		public static void ClearAchievements()
		{
			// Keys must match those built by the Stat and Achievement accessors: the prefix plus
			// the id or name. A null achievement value yields the bare prefix.
			Ctx.Deps.AchievementController.Stats.ForEach(stat => PlayerPrefs.DeleteKey("Stats." + stat.Value.Id));
			// Each entry's Value supplies the name that follows the achievement prefix in the key.
			Ctx.Deps.AchievementController.Achievements.ForEach(achievement => PlayerPrefs.DeleteKey("Achievements.State." + achievement.Value?.ToString()));
		}

		public static void ClearPrivacy()
		{
			// With the key removed, consent reads back as its default of 1.
			PlayerPrefs.DeleteKey("DataPrivacy.AnalyticsConsent");
		}
		
		/// <summary>
		/// The key text is written inline here; only a stored value of 1 turns this check on, and
		/// an absent key reads as off.
		/// </summary>
		public static bool HasValidateGameState()
		{
			return PlayerPrefs.GetInt("Debug.ValidateGameState", 0) == 1;
		}

		/// <summary>
		/// Reads as off unless SetSnapshotPlayerLog stored true.
		/// </summary>
		public static bool HasSnapshotPlayerLog()
		{
			return PlayerPrefs.GetInt(SnapshotPlayerLog, 0) == 1;
		}

		public static void SetSnapshotPlayerLog(bool value)
		{
			PlayerPrefs.SetInt(SnapshotPlayerLog, value ? 1 : 0);
		}
	}
}
