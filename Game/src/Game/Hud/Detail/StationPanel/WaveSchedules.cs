/*
 * Lists, for one selected station, the distinct routes of the trains that start there in the
 * current wave. Setting Station marks the cached list stale and refreshes, and each UI update
 * refreshes again while the cached wave ordinal lags behind the running wave. GetItems rebuilds
 * through RoutesToDisplay when stale and otherwise returns the cached list. RoutesToDisplay
 * filters the repository's trains and keeps one train per station sequence. SetItem then gives
 * each row every train that shares its route.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Context;
using Game.Level.Waves;
using Game.Railroad;
using Game.Train;
using Utils;

namespace Game.Hud.Detail.StationPanel
{
    [System.Obsolete("Old UI, might need refactoring for contract based wave info instead of trains")]
    public class WaveSchedules : AbstractListPanel<Train.Train, WaveSchedule>
    {
        /// <summary>
        /// Row prefab handed out by GetItemPrefab, instantiated once per distinct route.
        /// </summary>
        public WaveSchedule WaveSchedule;
        
        private Station station;
        public Station Station { 
            get
            {
                return station;
            }
            set
            {
                // Null or the same station is ignored, so reselecting the current station forces
                // no rebuild.
                if (value == null || value.Equals(station))
                {
                    return;
                }
                station = value;

                // Resetting the marker to -1 makes GetItems rebuild through RoutesToDisplay on the
                // refresh requested next.
                upToDateTrainsForWave = -1;
                RefreshInMultipleFrames(true);
            }
        }

        /// <summary>
        /// Deferred LINQ query, not a snapshot: every enumeration, including the one in SetItem,
        /// re-runs the filter against the repository's current trains.
        /// </summary>
        private IEnumerable<Train.Train> trainsForStationThisWave = new List<Train.Train>();
        private List<Train.Train> uniqueTrainSchedulesForThisStation = new List<Train.Train>();
        /// <summary>
        /// Wave ordinal for which uniqueTrainSchedulesForThisStation was last built, or -1 when
        /// stale or empty.
        /// </summary>
        int upToDateTrainsForWave = -1;
        
        protected override void OnUiUpdate()
        {
            // Lifted comparison with a nullable ordinal: with no current script it is false and
            // nothing refreshes. Example: the marker is -1 and the wave is 0, so a refresh runs;
            // once the build sets the marker to 0, refreshes stop until wave 1.
            if (upToDateTrainsForWave < WavesLevel.CurrentScript?.WaveOrdinal)
            {
                RefreshInMultipleFrames(true);
            }
        }

        protected override IList<Train.Train> GetItems()
        {
            if (WavesLevel.CurrentScript == null)
            {
                return new List<Train.Train>();
            }

            if (upToDateTrainsForWave != WavesLevel.CurrentScript.WaveOrdinal)
            {
                return RoutesToDisplay();
            }

            return uniqueTrainSchedulesForThisStation;
        }

        private IList<Train.Train> RoutesToDisplay()
        {
            if (WavesLevel.CurrentScript == null || station == null)
            {
                return new List<Train.Train>();
            }

            trainsForStationThisWave =
                Ctx.Deps.TrainRepository.Trains.Where(train =>
                {
                    // Keeps non-prototype trains whose contract ordinal equals the running wave
                    // and whose first scheduled stop is this station.
                    return !train.IsPrototype && train.OrdinalInContract == WavesLevel.CurrentScript.WaveOrdinal &&
                           train.FirstScheduled.Station == station;
                });

 
            // With no matching trains the marker drops back to -1, so OnUiUpdate keeps requesting
            // refreshes until trains appear.
            if (trainsForStationThisWave == null || trainsForStationThisWave.Count() == 0)
            {
                upToDateTrainsForWave = -1;
                return new List<Train.Train>();
            }

            // The same list instance is cleared and refilled, so a caller holding the previous
            // result sees the new contents.
            uniqueTrainSchedulesForThisStation.Clear();

            trainsForStationThisWave.ForEach(potentialDuplicateTrain => 
            {
                if (uniqueTrainSchedulesForThisStation == null || uniqueTrainSchedulesForThisStation.Count() == 0)
                {
                    uniqueTrainSchedulesForThisStation.Add(potentialDuplicateTrain);
                }
                else
                {
                    // Two trains count as duplicates when their ScheduledVisits have the same
                    // count and the same Station at every index; visit times are not compared.
                    // Example: two A→B→C trains collapse into the first one seen, while A→B and
                    // A→C both stay.
                    bool isDuplicate = false;
                    foreach (Train.Train uniqueTrain in uniqueTrainSchedulesForThisStation)
                    {
                        if (uniqueTrain.ScheduledVisits.Count == potentialDuplicateTrain.ScheduledVisits.Count)
                        {
                            bool isEqual = true;
                            for(int i = 0; i < potentialDuplicateTrain.ScheduledVisits.Count; i++)
                            {
                                if(potentialDuplicateTrain.ScheduledVisits[i].Station != uniqueTrain.ScheduledVisits[i].Station)
                                {
                                    isEqual = false;
                                    break;
                                }
                            }
                            if (isEqual)
                            {
                                isDuplicate = true;
                                break;
                            }
                        }
                    }
                    if (!isDuplicate)
                    {
                        uniqueTrainSchedulesForThisStation.Add(potentialDuplicateTrain);
                    }
                }
            });

            // The marker advances only after a non-empty build, which stops further rebuilds for
            // this wave.
            upToDateTrainsForWave = WavesLevel.CurrentScript.WaveOrdinal;
            return uniqueTrainSchedulesForThisStation;
        }

        protected override WaveSchedule GetItemPrefab()
        {
            return WaveSchedule;
        }

        protected override void SetItem(WaveSchedule panelItem, Train.Train item, bool evenItem)
        {
            // Collects every train of this wave whose station sequence matches the row's,
            // including the row's own train, using the same comparison as RoutesToDisplay. Because
            // the query is deferred, the result reflects the repository at render time.
            List<Train.Train> nonUniqueTrainSchedulesForThisStation = new List<Train.Train>();

            foreach (Train.Train nonUniqueTrain in trainsForStationThisWave)
            {
                if (nonUniqueTrain.ScheduledVisits.Count == item.ScheduledVisits.Count)
                {
                    bool isEqual = true;
                    for (int i = 0; i < nonUniqueTrain.ScheduledVisits.Count; i++)
                    {
                        if (nonUniqueTrain.ScheduledVisits[i].Station != item.ScheduledVisits[i].Station)
                        {
                            isEqual = false;
                            break;
                        }
                    }
                    if (isEqual)
                    {
                        nonUniqueTrainSchedulesForThisStation.Add(nonUniqueTrain);
                    }
                }
            }

            panelItem.trainsWithSchedule = nonUniqueTrainSchedulesForThisStation;
            base.SetItem(panelItem, item, evenItem);
        }
    }
}
