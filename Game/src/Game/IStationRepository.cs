/*
 * Stores stations by name and by single-char reference. GetNextChar and NextStationIndex supply
 * the next reference, SetStations takes a char-keyed dictionary, and GetStationMap gives a
 * read-only name-keyed view.
 */
using System.Collections;
using System.Collections.Generic;
using Game.Board;
using Game.Railroad;

namespace Game
{
  public interface IStationRepository
  {
    bool InitializedByLoad { get; }

    Station GetStationByName(string name);
    Station GetStationByRef(char name);
    IEnumerable<Station> GetStations();
    int GetStationsCount();
    IReadOnlyDictionary<string, Station> GetStationMap();
    void RemoveStation(Station item);
    bool ContainStation(string name);
    void RenameStation(Station item, string name);
    char GetNextChar();
    int NextStationIndex { get; }
    /// <summary>
    /// Keyed by char, unlike the string keys of GetStationMap.
    /// </summary>
    void SetStations(Dictionary<char, Station> stationsByRef);
    void AddStation(Station station);
    void Clear();
    bool StationNamesLocalized { get; set; }

  }
}
