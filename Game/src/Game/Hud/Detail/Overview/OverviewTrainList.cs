/*
 * Supplies the rows of the overview train list: trains still waiting to enter come first, followed
 * by trains on the board. When sorting is on, each group is sorted by its own rules before the two
 * are joined; when it is off, both keep the order the spawn controller gives. Setting SortEnabled
 * to a new value starts a refresh through RefreshInMultipleFrames. OnShow shows or hides the
 * contracts hint according to the current level's definition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Hud.LeftPanel;
using Game.Train;
using TMPro;
using UnityEngine;

namespace Game.Hud.Detail.Overview
{
    public class OverviewTrainList : AbstractListPanel<Train.Train, OverviewTrainItem>
    {
        public TrainSpawnController TrainSpawnController;
        public LevelController LevelController;
        public OverviewTrainItem TrainItem;
        public TextMeshProUGUI ContractsHint;
        private bool sortEnabled;

        public bool SortEnabled
        {
            get
            {
                return sortEnabled;
            }
            set
            {
                if (value != sortEnabled)
                {
                    sortEnabled = value;
                    // The refresh runs only when the value really changes, so setting the same
                    // value each update costs nothing.
                    RefreshInMultipleFrames(false);
                }
            }
        }

        protected override void OnShow()
        {
            base.OnShow();

            // The hint keeps its state when no level is loaded.
            if (LevelController.CurrentLevel != null)
                ContractsHint.gameObject.SetActive(LevelController.CurrentLevel.LevelDefinition.ContractsEnabled);
        }

        protected override IList<Train.Train> GetItems()
        {
            List<Train.Train> result = new List<Train.Train>();
            // Waiting trains are added first, so they always sit above on-board trains whatever
            // the sort.
            result.AddRange(TrainSpawnController.WaitingTrains);
            List<Train.Train> onBoard = TrainSpawnController.TrainsOnBoard.ToList();
            if (SortEnabled)
            {
                // Sort keys in order: unfinished schedules before finished ones, then trains
                // needing attention, then stop reasons by this precedence: Semaphore, AutoBlock,
                // TrackEnd, IncompleteSchedule, UnfinishedTrial, DestinationCoachYard, Station. A
                // train with an earlier reason goes first, so a train at a semaphore sorts above
                // one at a station.
                onBoard.Sort(
                    (trainA, trainB) =>
                    {
                        if (trainA.FinishedSchedule && !trainB.FinishedSchedule)
                            return 1;
                        if (trainB.FinishedSchedule && !trainA.FinishedSchedule)
                            return -1;

                        if (trainA.IsAttentionNeeded() && !trainB.IsAttentionNeeded())
                            return -1;
                        if (!trainA.IsAttentionNeeded() && trainB.IsAttentionNeeded())
                            return 1;

                        var compare = CompareStopReasons(trainA, trainB, StopReason.Semaphore, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        compare = CompareStopReasons(trainA, trainB, StopReason.AutoBlock, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        compare = CompareStopReasons(trainA, trainB, StopReason.TrackEnd, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        compare = CompareStopReasons(trainA, trainB, StopReason.IncompleteSchedule, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        compare = CompareStopReasons(trainA, trainB, StopReason.UnfinishedTrial, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        compare = CompareStopReasons(trainA, trainB, StopReason.DestinationCoachYard, CompareByReportingNumber);
                        if (compare != 0)
                            return compare;
                        
                        // Among trains stopped at a station, the one whose last visit departs
                        // earlier goes first, and a train with no LastVisited goes after one that
                        // has it.
                        compare = CompareStopReasons(trainA, trainB, StopReason.Station,
                            (train1, train2) =>
                            {
                                if (train1.LastVisited == null)
                                    return train2.LastVisited == null ? 0 : 1;
                                else if (train2.LastVisited == null)
                                    return -1;

                                return TimeSpan.Compare(train1.LastVisited.To, train2.LastVisited.To);
                            });
                        if (compare != 0)
                            return compare;

                        // The comparison is negated so trains with more stop reasons come first: 3
                        // reasons against 1 puts trainA ahead. A remaining tie falls back to the
                        // ordinal reporting number.
                        compare = -trainA.StopReasons.Count.CompareTo(trainB.StopReasons.Count);
                        if (compare != 0)
                            return compare;

                        return string.Compare(trainA.ReportingNumber, trainB.ReportingNumber, StringComparison.Ordinal);
                } );
                // Waiting trains are ordered by the From time of their first scheduled visit,
                // earliest first.
                result.Sort( 
                    (trainA, trainB) =>
                    {
                        return TimeSpan.Compare(trainA.FirstScheduled.From, trainB.FirstScheduled.From);
                } );
            }
            result.AddRange(onBoard);
            return result;
        }

        protected override OverviewTrainItem GetItemPrefab()
        {
            return TrainItem;
        }

        private int CompareByReportingNumber(Train.Train trainA, Train.Train trainB)
        {
            return string.Compare(trainA.ReportingNumber, trainB.ReportingNumber, StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns -1 when only trainA has the reason and 1 when only trainB has it. When both have
        /// it, otherCompare breaks the tie. When neither has it, it returns 0 so the caller moves
        /// on to its next key.
        /// </summary>
        private int CompareStopReasons(Train.Train trainA, Train.Train trainB, StopReason stopReason, Func<Train.Train, Train.Train, int> otherCompare)
        {
            bool hasA = trainA.StopReasons.Contains(stopReason);
            bool hasB = trainB.StopReasons.Contains(stopReason);
            
            if (hasA && hasB)
                return otherCompare(trainA, trainB);
            
            if (hasA)
                return -1;
            
            if (hasB)
                return 1;

            return 0;
        }
    }
}
