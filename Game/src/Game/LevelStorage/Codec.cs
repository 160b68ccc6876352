/*
 * Converts levels between in-memory objects and a line-based text format, in both directions. The
 * first line is a header, either JSON or pipe-separated fields. ParseLevel reads the lines after
 * it as rail-grid rows until a "+++" separator. After that, each separator line chooses how the
 * following lines are read: stations, timetable, tunnel-length overrides, speed overrides or level
 * content. ParseLevel gathers all sections into local state and builds a DefaultLevel once the
 * whole text is read. WriteLevel and WriteTimetable produce text in this layout, and
 * ParseTimetable reads back the timetable part of WriteTimetable's output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Game.Contract;
using Game.Context;
using Game.Level;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using UnityEngine;
using Utils;

namespace Game.LevelStorage
{
	/**
	 * Represents levels as editable and shareable text
	 */
	public class Codec
	{
		/// <summary>
		/// Every separator begins with this prefix, so the specific separators must be tested
		/// before it. A bare prefix line only moves the grid section on to stations.
		/// </summary>
		private const string SectionSeparator = "+++";
		private const string StationsSeparator = "+++stations";
		private const string TimetableSeparator = "+++timetable";
		private const string LengthOverridesSeparator = "+++length overrides";
		private const string SpeedOverridesSeparator = "+++speed overrides";
		private const string LevelContentSeparator = "+++level content";

		/// <summary>
		/// Sections in reading order; Level is the rail grid that follows the header line.
		/// </summary>
		private enum TextSection
		{
			Level,
			Stations,
			LengthOverrides,
			SpeedOverrides,
			TimeTable,
			LevelContent,
		}

		/// <summary>
		/// Reads only the first line, or the whole string when there is no newline, so a header can
		/// be inspected without parsing the rest of the level.
		/// </summary>
		public static LevelDefinition ExtractLevelDefinition(string levelString)
		{
			int headerEnd = levelString.IndexOf('\n');
			var header = (headerEnd == -1) ? levelString : levelString.Substring(0, headerEnd);
			return ParseLevelDefinition(header);
		}

		/// <summary>
		/// Older timetables store a platform as one character: its position here plus one, so '1'
		/// is 1, ':' is 10 and ';' is 11. '^' is handled separately as -1.
		/// </summary>
		private const string PlatformNumberEncoding = "123456789:;";

		/// <summary>
		/// A header starting with '{' is JSON. Otherwise it is pipe-separated fields read by
		/// position, and each absent trailing field keeps the default set below. Boolean fields are
		/// true only for exactly "1". For example "My map|abc|3|1|S" gives name "My map", uuid abc,
		/// edited 3, loading allowed and Score scoring, with every other field at its default.
		/// </summary>
		private static LevelDefinition ParseLevelDefinition(string definitionLine)
		{
			if (definitionLine.StartsWith("{"))
			{
				SavedLevelDefinition savedLevelDefinition = JsonUtility.FromJson<SavedLevelDefinition>(definitionLine);
				return savedLevelDefinition.LevelDefinition();
			}

			string levelUuid = null;
			bool loadingAllowed = true;
			bool movingAllowed = true;
			bool increasingDifficultyAllowed = true;
			bool unmovableJunctions = false;
			bool loadingWarning = true;
			bool storedAsMap = false;
			int edited = 0;
			int difficulty = 0;
			int groupId = 0;
			ScoringModel scoringModel = ScoringModel.Economy;

			string[] definition = definitionLine.Split('|');
			string scenarioName = definition[0].Trim();
			var definitionLength = definition.Length;
			if (definitionLength > 1)
			{
				levelUuid = definition[1].Trim();
				if (levelUuid == "campaign")
				{
					// nobody should have written this as the LevelUuid, what were they thinking!?
					levelUuid = "prague";
				}
			}

			if (definitionLength > 2)
			{
				// A non-numeric value leaves edited at 0, because TryParse writes 0 on failure;
				// the same holds for difficulty and groupId below.
				int.TryParse(definition[2].Trim(), out edited);
			}

			if (definitionLength > 3)
			{
				loadingAllowed = definition[3].Trim() == "1";
			}

			if (definitionLength > 4)
			{
				// Any code other than N or S, including an empty field, selects Economy.
				scoringModel = definition[4].Trim() switch
				{
					"N" => ScoringModel.None,
					"S" => ScoringModel.Score,
					_ => ScoringModel.Economy
				};
			}

			if (definitionLength > 5)
			{
				movingAllowed = definition[5].Trim() == "1";
			}

			if (definitionLength > 6)
			{
				increasingDifficultyAllowed = definition[6].Trim() == "1";
			}

			if (definitionLength > 7)
			{
				unmovableJunctions = definition[7].Trim() == "1";
			}

			if (definitionLength > 8)
			{
				loadingWarning = definition[8].Trim() == "1";
			}

			if (definitionLength > 9)
			{
				int.TryParse(definition[9].Trim(), out difficulty);
			}

			if (definitionLength > 10)
			{
				int.TryParse(definition[10].Trim(), out groupId);
			}

			if (levelUuid == null)
			{
				Debug.LogWarning("LevelDefinition without levelUuid: " + definitionLine);
			}

			// The pipe format has no field for the game version or storedAsMap, so both get fixed
			// values here. The station count comes from the shared station repository, not from
			// the text.
			return new LevelDefinition(
				scenarioName,
				levelUuid,
				"1.0.13",
				edited,
				increasingDifficultyAllowed,
				unmovableJunctions,
				loadingWarning,
				loadingAllowed,
				movingAllowed,
				storedAsMap,
				scoringModel,
				difficulty,
				0,
				groupId,
				0,
				0,
				Context.Ctx.Deps.StationRepository.GetStationsCount(),
				false,
				null
			);
		}

		/// <summary>
		/// Headers are always written as JSON, so ParseLevelDefinition reads them back through its
		/// '{' branch.
		/// </summary>
		private static void WriteLevelDefinition(StringBuilder output, LevelDefinition levelDefinition)
		{
			SavedLevelDefinition savedLevelDefinition = SavedLevelDefinition.From(levelDefinition);
			output.AppendLine(JsonUtility.ToJson(savedLevelDefinition));
		}

		public static string WriteLevelDefinition(LevelDefinition levelDefinition)
		{
			StringBuilder levelAsText = new StringBuilder();
			WriteLevelDefinition(levelAsText, levelDefinition);
			return levelAsText.ToString();
		}

		/// <summary>
		/// Builds a rows-by-columns grid of '\0' cells with no stations, tunnel lengths, speed
		/// overrides or semaphores.
		/// </summary>
		public static RailNetwork EmptyRailNetwork(int rows, int columns)
		{
			var data = new char[rows][];
			for (var i = 0; i < rows; i++)
			{
				data[i] = new char[columns];
				for (var j = 0; j < columns; ++j)
				{
					data[i][j] = '\0';
				}
			}

			return new RailNetwork(
				data,
				new LevelContent.Stations(new List<Station>()).stations,
				new Dictionary<int, int>(),
				0,
				new Dictionary<string, int>(),
				new LevelContent.Semaphores(null)
			);
		}

		/// <summary>
		/// The hash covers the whole input text before any parsing. Each line is handled according
		/// to the current section, which changes only on separator lines. Grid rows go into an
		/// array sized for every line, which is trimmed after the loop.
		/// </summary>
		public static Level.Level ParseLevel(string levelString)
		{
			byte[] hash = StringUtils.SHA256Hash(levelString);
			string[] lines = levelString.Split('\n');
			var levelDefinition = ParseLevelDefinition(lines[0]);
			var linesLength = lines.Length;
			var railNetworkLines = new char[linesLength][];
			var railNetworkLength = 0;
			var stations = new LevelContent.Stations(new List<Station>()).stations;
			var railNetworkEnd = 0;
			var currentSection = TextSection.Level;
			List<TrainBuilder.TextRefTrain> trains = new List<TrainBuilder.TextRefTrain>();
			var tunnelLengths = new Dictionary<int, int>();
			int? mostAbundantSpeedIdx = null;
			var connSpeedOverrides = new Dictionary<string, int>();
			var inventory = new LevelContent.InventoryState();
			var availableResearch = new LevelContent.AvailableResearchState(null);
			var rushHourConfiguration = new LevelContent.RushHourConfiguration();
			var semaphores = new LevelContent.Semaphores(null);

			for (var lineNo = 1; lineNo < linesLength; lineNo++)
			{
				string currentLine = lines[lineNo];
				// Specific separators are checked before the bare "+++" prefix that they all
				// share.
				if (currentLine.StartsWith(StationsSeparator))
				{
					currentSection = TextSection.Stations;
				}
				else if (currentLine.StartsWith(TimetableSeparator))
				{
					currentSection = TextSection.TimeTable;
				}
				else if (currentLine.StartsWith(LengthOverridesSeparator))
				{
					currentSection = TextSection.LengthOverrides;
				}
				else if (currentLine.StartsWith(SpeedOverridesSeparator))
				{
					currentSection = TextSection.SpeedOverrides;
				}
				else if (currentLine.StartsWith(LevelContentSeparator))
				{
					currentSection = TextSection.LevelContent;
				}
				else if (currentLine.StartsWith(SectionSeparator) && currentSection == TextSection.Level)
				{
					currentSection = TextSection.Stations;
				}
				else if (currentSection == TextSection.Level)
				{
					railNetworkEnd = lineNo;
					railNetworkLines[lineNo - 1] = currentLine.ToCharArray();
					if (railNetworkLines[lineNo - 1].Length > railNetworkLength)
					{
						railNetworkLength = railNetworkLines[lineNo - 1].Length;
					}
				}
				else if (currentSection == TextSection.Stations)
				{
					if (!string.IsNullOrWhiteSpace(currentLine))
					{
						// Station lines look like "A = Central | 1 0 | 5 3 0 2": either just
						// reference and name, or those plus attributes and weights. Any other
						// chunk count is logged and the line skipped.
						var chunks = currentLine.Split('=', '|');
						if (chunks.Length != 2 && chunks.Length != 4)
						{
							Debug.LogWarning("Bad length for the station line: " + currentLine);
							continue;
						}

						// Convert.ToChar throws unless the trimmed reference is exactly one
						// character.
						char levelChar = Convert.ToChar(chunks[0].TrimFull());
						StationBuilder stationBuilder = StationBuilder.Create(chunks[1].TrimFull(), levelChar);
						if (chunks.Length == 4)
						{
							// Attributes must be exactly two space-separated values, but only the
							// first is read: any value other than "0" marks a possible level
							// start. A malformed attribute or weight chunk drops the whole station
							// without a warning.
							var attributes = Regex.Split(chunks[2].TrimFull(), " +");

							if (attributes.Length != 2)
							{
								continue;
							}

							bool possibleLevelStart = attributes[0].TrimFull() != "0";
							stationBuilder.PossibleLevelStart = possibleLevelStart;

							var weights = Regex.Split(chunks[3].TrimFull(), " +");
							if (weights.Length != 4) continue;

							// Weights are freight, IC, regional, commuter in that order. The
							// regional one is stored only when its text is not "0", so "5 3 0 2"
							// stores freight 5, IC 3 and commuter 2. int.Parse throws on a
							// non-numeric weight.
							stationBuilder.AddWeight(TrainType.FREIGHT, weights[0])
									 .AddWeight(TrainType.IC, weights[1])
									 .AddWeight(TrainType.COMMUTER, weights[3]);

							if (weights[2] != "0")
							{
								stationBuilder.AddWeight(TrainType.REG, weights[2]);
							}
						}

						var station = stationBuilder.Build();
						stations.Add(new LevelContent.Stations.StationData(station));
					}
				}
				else if (currentSection == TextSection.TimeTable)
				{
					// Levels whose game version compares at or below 1.8.0 use the
					// single-character platform encoding.
					TrainBuilder.TextRefTrain trainSchedule = ParseTimetableLine(currentLine, StringUtils.CompareVersions(levelDefinition.GameVersion, "1.8.0") <= 0);
					if (trainSchedule != null)
					{
						trains.Add(trainSchedule);
					}
				}
				else if (currentSection == TextSection.LengthOverrides)
				{
					// Expects "Tunnel <contentId> <length>": "Tunnel 12 40" sets tunnel 12 to
					// length 40. Extra tokens are ignored, and Dictionary.Add throws on a repeated
					// id.
					var currentLineArray = currentLine.TrimFull().Split(' ');
					if (currentLineArray.Length < 3)
					{
						Debug.LogWarning("Cannot parse lengths line: " + currentLine);
						continue;
					}

					const string tunnelConnectionTypeString = "Tunnel";
					if (currentLineArray[0] != tunnelConnectionTypeString)
					{
						Debug.LogWarning("Cannot parse lengths line (unsupported connection type): " + currentLine);
						continue;
					}

					if (!int.TryParse(currentLineArray[1], out int contentId))
					{
						Debug.LogWarning("Cannot parse lengths line (contentId): " + currentLine);
						continue;
					}

					if (!int.TryParse(currentLineArray[2], out int length))
					{
						Debug.LogWarning("Cannot parse lengths line (length): " + currentLine);
						continue;
					}

					tunnelLengths.Add(contentId, length);
				}
				else if (currentSection == TextSection.SpeedOverrides)
				{
					// Two tokens set mostAbundantSpeedIdx ("MostAbundantSpeedIdx 3"). Three tokens
					// override one connection ("Connection key 2"), and a repeated key makes
					// Dictionary.Add throw. A continue inside the switch moves to the next line.
					var currentLineArray = currentLine.TrimFull().Split(' ');
					switch (currentLineArray.Length)
					{
						case 2:
							if (currentLineArray[0] != "MostAbundantSpeedIdx")
							{
								Debug.LogWarning("Cannot parse speed override line (unsupported common value): " + currentLine);
								continue;
							}

							if (!int.TryParse(currentLineArray[1], out int contentId))
							{
								Debug.LogWarning("Cannot parse speed override line (contentId): " + currentLine);
								continue;
							}

							mostAbundantSpeedIdx = contentId;
							break;
						case 3:
							if (currentLineArray[0] != "Connection")
							{
								Debug.LogWarning("Cannot parse speed override line (unsupported line header): " + currentLine);
								continue;
							}

							if (!int.TryParse(currentLineArray[2], out int idx))
							{
								Debug.LogWarning("Cannot parse speed override line (idx): " + currentLine);
								continue;
							}

							connSpeedOverrides.Add(currentLineArray[1], idx);
							break;
						default:
							Debug.LogWarning("Cannot parse speed override line: " + currentLine);
							continue;
					}
				}
				else if (currentSection == TextSection.LevelContent)
				{
					// Each parsed content line replaces inventory, research, rush-hour and
					// semaphore state wholesale, so the last valid line wins. Stations are
					// replaced only when that content carries a list.
					LevelContent levelContent = LevelContent.ParseLevelContent(currentLine);
					if (levelContent != null)
					{
						inventory = levelContent.inventoryState;
						availableResearch = levelContent.availableResearchState;
						rushHourConfiguration = levelContent.rushHourConfiguration;
						semaphores = levelContent.semaphores;
						if (levelContent.stations.stations != null)
						{
							stations = levelContent.stations.stations;
						}
					}
				}
			}

			// With no grid rows the network stays null. Otherwise the first railNetworkEnd rows
			// are copied into an array of exactly that length. Rows keep their own lengths, so the
			// grid can be ragged.
			if (railNetworkEnd == 0)
			{
				railNetworkLines = null;
			}
			else
			{
				var trimmedRailNetworkLines = new char[railNetworkEnd][];
				for (var i = 0; i < railNetworkEnd; i++)
				{
					trimmedRailNetworkLines[i] = new char[railNetworkLines[i].Length];
					Array.Copy(railNetworkLines[i], trimmedRailNetworkLines[i], railNetworkLines[i].Length);
				}

				railNetworkLines = trimmedRailNetworkLines;
			}

			var level = new DefaultLevel(levelDefinition);
			// Saved maps, and texts without a grid, keep only the bare grid network (or null) and
			// leave trains, inventory and research unset. Other levels get the full network plus
			// the parsed timetable as text references, with Trains starting empty. Rush-hour
			// configuration and the hash are set in both cases.
			if (levelDefinition.StoredAsSavedMap || railNetworkLines == null)
			{
				level.RailNetwork = railNetworkLines == null ? null : new RailNetwork(railNetworkLines);
			}
			else
			{
				level.RailNetwork = new RailNetwork(railNetworkLines, stations, tunnelLengths, mostAbundantSpeedIdx, connSpeedOverrides, semaphores);
				level.TextRefsTrains = trains;
				level.Trains = new List<Train.Train>();
				level.Inventory = inventory;
				level.ResearchState = availableResearch;
			}
			level.RushHourConfiguration = rushHourConfiguration;
			level.Hash = hash;

			return level;
		}

		/// <summary>
		/// Tokens are ReportingNumber, TrainType, MaxSpeed, Composition, Flags, ":" and then stop
		/// visits from index 6. Fewer than eight tokens, meaning fewer than two visits, is logged
		/// and returns null.
		/// </summary>
		private static TrainBuilder.TextRefTrain ParseTimetableLine(string currentLine, bool platformNumberBackwardCompatibility)
		{
			var vals = currentLine.TrimFull().Split(' ');
			if (vals.Length < 8)
			{
				Debug.LogWarning("Cannot parse timetable line: " + currentLine);
				return null;
			}

			// COMM is accepted as a short form of COMMUTER.
			if (vals[1] == "COMM")
			{
				vals[1] = "COMMUTER";
			}

			// lenient parsing
			Enum.TryParse<TrainType>(vals[1], out TrainType contractType);

			// An unknown train type leaves contractType at the enum's default value. int.Parse
			// throws if the speed token is not a number.
			var trainTextRef = new TrainBuilder.TextRefTrain(vals[0], int.Parse(vals[2]), contractType);
			for (var i = 6; i < vals.Length; i++)
			{
				// A visit like "A#2#08:15:00#3.5#1" gives station 'A', platform 2, departure
				// 08:15, a 3.5-minute stop and the fifth-field flag set. An unparsable departure
				// or duration falls back to zero, while char.Parse throws unless the station code
				// is a single character.
				var stopData = vals[i].Split('#');
				char environmentCode = char.Parse(stopData[0]);
				if (!TimeSpan.TryParse(stopData[2], out var departure))
				{
					departure = TimeSpan.Zero;
				}
				if (!double.TryParse(stopData[3], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var duration))
				{
					duration = 0;
				}
				int? platformNumber;
				if (!platformNumberBackwardCompatibility)
				{
					if (int.TryParse(stopData[1], out var chosenPlatformNumber))
					{
						// Platform 0, which WriteTimetable writes for a visit without a platform,
						// maps back to no platform.
						platformNumber = chosenPlatformNumber == 0 ? (int?)null : chosenPlatformNumber;
					}
					else
					{
						platformNumber = null;
					}
				}
				else
				{
					// In the old encoding '3' means platform 3 and '^' means -1; any other
					// character gives no platform.
					if (char.TryParse(stopData[1], out var levelChar) && IsPlatformNumber(levelChar))
					{
						platformNumber = PlatformNumberFromChar(levelChar);
					}
					else
					{
						platformNumber = null;
					}
				}
				trainTextRef.WithStop(environmentCode, platformNumber, departure, TimeSpan.FromMinutes(duration), stopData.Length >= 5 && stopData[4] == "1");
			}

			// Only the second flag character is read, so "X1" sets NoBrakingPenalization and a
			// one-character flag field leaves it false.
			bool brakingPenalization = false;
			if (vals[4].Length > 1)
			{
				brakingPenalization = vals[4][1] == '1';
			}
			trainTextRef.Train.NoBrakingPenalization = brakingPenalization;

			// A composition with any unknown letter is rejected as a whole and Vehicles is left
			// unassigned, but the train is still returned.
			if (TryParseVehicles(vals[3], out var vehicles))
			{
				trainTextRef.Train.Vehicles = vehicles;
			}
			else
			{
				Debug.LogWarning("Cannot parse vehicles: " + currentLine);
			}
			return trainTextRef;
		}

		/// <summary>
		/// Collects a station's fields while its line is parsed, then passes the weight dictionary
		/// to the Station constructor.
		/// </summary>
		private class StationBuilder
		{
			private char LevelChar { get; }
			private string Name { get; }
			private Dictionary<TrainType, int> Weights { get; }
			public bool PossibleLevelStart { get; set; }

			private StationBuilder(string name, char levelChar)
			{
				LevelChar = levelChar;
				Name = name;
				Weights = new Dictionary<TrainType, int>();
			}

			public static StationBuilder Create(string name, char levelChar)
			{
				return new StationBuilder(name, levelChar);
			}

			public StationBuilder AddWeight(TrainType trainType, string weight)
			{
				// A repeated train type overwrites the earlier weight.
				Weights[trainType] = int.Parse(weight);
				return this;
			}

			public Station Build()
			{
				return new Station(Name, LevelChar, PossibleLevelStart, Weights, false, false);
			}
		}

		/// <summary>
		/// Writes only the JSON header, the level-content separator and the rush-hour
		/// configuration; the grid, stations and timetable are not part of this text.
		/// </summary>
		public static string WriteLevel(Level.Level level)
		{
			StringBuilder levelAsText = new StringBuilder();
			WriteLevelDefinition(levelAsText, level.LevelDefinition);
			levelAsText.AppendLine(LevelContentSeparator);
			LevelContent.WriteLevelContent(levelAsText, level.RushHourConfiguration);
			return levelAsText.ToString();
		}

		#region VEHICLES

		public static string VehiclesAsString(Train.Train train)
		{
			return VehiclesAsString(train.Vehicles);
		}

		/// <summary>
		/// Each vehicle contributes its GetChar character, so an empty sequence gives an empty
		/// string.
		/// </summary>
		public static string VehiclesAsString(IEnumerable<Vehicle> vehicles)
		{
			return string.Join("", vehicles.Select(vehicle => vehicle.GetChar()));
		}

		/// <summary>
		/// Reverse of VehiclesAsString for L, C and P: "LCCP" gives a locomotive, two cargo cars
		/// and a passenger car. Any other character fails the whole string, while an empty string
		/// succeeds with an empty list.
		/// </summary>
		public static bool TryParseVehicles(string vehicles, out List<Vehicle> result)
		{
			List<Vehicle> outcome = new List<Vehicle>();
			foreach (char key in vehicles)
			{
				switch (key)
				{
					case 'L':
						outcome.Add(new Locomotive());
						break;
					case 'C':
						outcome.Add(new CargoCar());
						break;
					case 'P':
						outcome.Add(new PassengerCar());
						break;
					default:
						result = null;
						return false;
				}
			}
			result = outcome;
			return true;
		}

		#endregion

		public static bool IsPlatformNumber(char c)
		{
			return PlatformNumberEncoding.Contains(c) || c == '^';
		}

		/// <summary>
		/// Callers check IsPlatformNumber first; for a character outside the encoding, IndexOf
		/// returns -1 and this returns 0.
		/// </summary>
		public static int PlatformNumberFromChar(char c)
		{
			if (c == '^') return -1;
			return PlatformNumberEncoding.IndexOf(c) + 1;
		}

		/// <summary>
		/// The stations block is written only as '#' lines, which ParseTimetable skips, and
		/// stations without a localized name are left out. Each contract leg with a schedule
		/// becomes one line whose first token joins contract number and service code with '|'.
		/// Visits without a station are dropped and a missing platform is written as 0. Duration is
		/// To minus From in invariant-culture minutes. The flags field is X followed by 1 when
		/// braking is not penalized.
		/// </summary>
		public static string WriteTimetable(List<Contract.Contract> contracts, IEnumerable<Station> stations)
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(StationsSeparator);
			sb.AppendLine("# For reference, ignored during import");
			sb.AppendLine("# Format: ");
			sb.AppendLine("# StationReference = Name | MayBeInitial | Platforms");
			sb.AppendLine("#");
			foreach (var station in stations)
			{
				if (string.IsNullOrEmpty(station.LocalizedName)) continue;
				sb.AppendLine($"# {station.LevelChar} = {station.LocalizedName} | {station.MayBeInitial.BoolToNumeric()} | {string.Join(", ", station.Tracks.Keys.Select((int platformNumber) => platformNumber.ToString()))} ");
			}
			sb.AppendLine();
			sb.AppendLine(TimetableSeparator);
			sb.AppendLine("# Format: ");
			sb.AppendLine("# ReportingNumber TrainType MaxSpeedKmph TrainComposition Flags : StationVisit1 StationVisit2 ...");
			sb.AppendLine("#");
			sb.AppendLine("# StationVisit format:");
			sb.AppendLine("# StationReference#PlatformNumber#From#DurationMinutes");
			sb.AppendLine("#");
			sb.AppendLine("# TrainType format:");
			sb.AppendLine("# COMMUTER | FREIGHT | IC | URBAN");
			sb.AppendLine("#");
			sb.AppendLine("# TrainComposition format:");
			sb.AppendLine("# vvv...");
			sb.AppendLine("# Each v represents one vehicle. L = locomotive (or control post), C = cargo car, P = passenger car");
			sb.AppendLine("#");
			sb.AppendLine("# Flags format:");
			sb.AppendLine("# ff");
			sb.AppendLine("# Each f is one flag. 0 = flag not set, 1 = flag set, X = position not used");
			sb.AppendLine("# Flag positions:");
			sb.AppendLine("# #1 unused (X)");
			sb.AppendLine("# #2 NoBrakingPenalization - if set (1), train does NOT receive penalization when braking at signals");
			sb.AppendLine("#");

			foreach (var contract in contracts)
			{
				foreach (var leg in contract.Legs)
				{
					if (leg.Schedule != null && leg.Schedule.Any())
					{
						var scheduleString = string.Join(" ", leg.Schedule
							.Where(visit => visit.Station != null)
							.Select(visit => $"{visit.Station.LevelChar}#{visit.PlatformNumber.GetValueOrDefault()}#{visit.From}#{(visit.To.Subtract(visit.From)).TotalMinutes.ToString(CultureInfo.InvariantCulture)}"));
						if (!string.IsNullOrEmpty(scheduleString))
						{
							sb.AppendLine($"{contract.ContractNumber}|{leg.ServiceCode} {contract.TrainType} {contract.MaxSpeed:D} {VehiclesAsString(contract.TrainComposition)} X{(!contract.BrakingPenalization).BoolToNumeric()} : {scheduleString}");
						}
					}
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Skips '#' lines and everything before the timetable separator, then parses each
		/// remaining line with numeric platforms. Lines that fail, such as blank ones, are logged
		/// and dropped.
		/// </summary>
		public static List<TrainBuilder.TextRefTrain> ParseTimetable(IEnumerable<string> trainsTxtLines)
		{
			TextSection? currentSection = null;
			var trains = new List<TrainBuilder.TextRefTrain>();
			foreach (var currentLine in trainsTxtLines)
			{
				if (currentLine.StartsWith("#"))
				{
					continue;
				}
				if (currentLine.StartsWith(TimetableSeparator))
				{
					currentSection = TextSection.TimeTable;
				}
				else if (currentSection == TextSection.TimeTable)
				{
					TrainBuilder.TextRefTrain trainSchedule = ParseTimetableLine(currentLine, false);
					if (trainSchedule != null)
					{
						trains.Add(trainSchedule);
					}
				}
			}
			return trains;
		}
	}
}
