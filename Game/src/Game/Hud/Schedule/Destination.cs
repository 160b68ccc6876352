/*
 * Renders one pooled row of a schedule list from a Viewable: destination name, stop time, reward,
 * reuse icon, highlight and the connecting lines on either side. SetDestination stores the
 * viewable, and every later update and pointer callback reads or forwards to that stored object,
 * so it must be called before any of them. Three Viewable adapters are nested here: one for a
 * train's StationVisit, one for a contracted station visit, and one static placeholder for a block
 * of unnamed stations on a contract that shows only a reward. The owning list calls
 * FirstDestination and LastDestination on the end rows, and Reset undoes that when a pooled row is
 * reused.
 */
using System;
using System.Linq;
using DG.Tweening;
using Game.Contract;
using Game.Context;
using Game.Railroad;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Pool;

namespace Game.Hud.Schedule
{
    [Obsolete("Not currently active in game, maybe replace or remove")]
    public class Destination : Pool.PooledObject
    {
        public TextMeshProUGUI Dest;
        public TextMeshProUGUI Time;
        public TextMeshProUGUI Reward;
        public Image LeftLine;
        public Image RightLine;
        public GameObject ReuseIcon;
        public GameObject MultiDestination;
        public GameObject StandardDestination;
        public MultiTargetButton ClickButton;
        public EventTrigger EventTrigger;

        public bool Highlighted;

        private Viewable viewable;

        public CachedLocalizedString LsAnyPlatform;
        public CachedLocalizedString LsPassing;
        public CachedLocalizedString LsStopsFor;

        private ColorBlock buttonColors;
        private ColorBlock buttonColorsEdit;

        private void Awake()
        {
            // Fetching the localized strings once here fills their cache before any row text is
            // built.
            LsPassing.GetLocalizedString();
            LsStopsFor.GetLocalizedString();
            LsStopsFor.GetLocalizedString();
            
            buttonColors = ClickButton.colors;
            // Both colour blocks start from the button's inspector colours; the edit variant then
            // gets orange for its normal and highlighted states.
            buttonColorsEdit = ClickButton.colors;
            buttonColorsEdit.highlightedColor = Ctx.Deps.Colors.UiOrange;
            buttonColorsEdit.normalColor = Ctx.Deps.Colors.UiOrange;
        }

        /// <summary>
        /// Clears the stored viewable and re-enables both connecting lines, since FirstDestination
        /// or LastDestination may have hidden one while the row was last in use.
        /// </summary>
        public void Reset()
        {
            viewable = null;

            RightLine.enabled = true;
            LeftLine.enabled = true;
        }

        public void SetDestination(Viewable viewable)
        {
            this.viewable = viewable;

            // Exactly one of the two layouts is active: the multi-station layout for placeholder
            // viewables, the standard layout otherwise.
            MultiDestination.SetActiveWithCheck(!viewable.IsSingleStation);
            StandardDestination.SetActiveWithCheck(viewable.IsSingleStation);
            
            // The reward text is only written when the viewable asks for it; otherwise any earlier
            // text is left unchanged.
            if (viewable.DisplayReward)
            {
                Reward.text = viewable.Reward;
            }
            
            // Static viewables stop here, so their lines, destination text, time, highlight,
            // Highlighted flag and reuse icon are not updated.
            if (viewable.Static)
            {
                return;
            }

            RightLine.enabled = true;
            LeftLine.enabled = true;

            UpdateDisplayedDestination();
            UpdateDisplayedTime();
            HighlightDestination();

            Highlighted = viewable.Highlighted;

            ReuseIcon.gameObject.SetActive(viewable.DisplayReuseIndication);
        }

        public void HighlightDestination()
        {
            if (viewable.Highlighted)
            {
                ClickButton.Highlight();
            }
            else
            {
                ClickButton.ClearHighlight();
            }
        }

        /// <summary>
        /// Called with force=false from the per-frame list update, which returns early unless the
        /// viewable wants refreshing; every Viewable in this file returns false for
        /// RefreshTimeOnUpdate, so only forced calls change the text.
        /// </summary>
        public void UpdateDisplayedTime(bool force = true)
        {
            if (!force && !viewable.RefreshTimeOnUpdate)
            {
                return;
            }


            // When DisplayTime is false the time text is left untouched.
            if (viewable.DisplayTime)
            {
                // Exact times show either "passing HH:MM" for a non-stop visit or a "from - to"
                // range; without exact times only the passing label or the stop duration can be
                // shown.
                if (viewable.ExactTimesKnown)
                {
                    Time.text = viewable.NonStop
                        ? $"<i>{LsPassing.GetLocalizedString()}</i> {viewable.From.TimeHHMM()}"
                        : $"{viewable.From.TimeHHMM()} - {viewable.To.TimeHHMM()}";
                }
                else
                {
                    if (viewable.NonStop)
                    {
                        Time.text = $"<i>{LsPassing.GetLocalizedString()}</i>";
                    }
                    else
                    {
                        // Durations under two hours are shown in minutes, for example 45 minutes
                        // gives "... 45 min"; from two hours on they are split, so 2 h 30 min
                        // gives "... 2 h 30 min" from (int)TotalHours and Minutes.
                        Time.text = viewable.Duration < TimeSpan.FromHours(2)
                            ? $"{LsStopsFor.GetLocalizedString()} {viewable.Duration.TotalMinutes} min"
                            : $"{LsStopsFor.GetLocalizedString()} {(int)viewable.Duration.TotalHours} h {viewable.Duration.Minutes} min";
                    }
                }
            }
        }

        public void UpdateDisplayedDestination()
        {
            if (viewable.DisplayDestination)
            {
                Dest.text = viewable.Destination;
            }
        }

        /// <summary>
        /// Overrides the row with free text and hides the reuse icon and time, which SetDestination
        /// does not turn back on for the time object.
        /// </summary>
        public void SetCustomDestination(string text)
        {
            Dest.text = text;
            ReuseIcon.SetActiveWithCheck(false);
            Time.gameObject.SetActiveWithCheck(false);
        }

        [UsedImplicitly]
        public void OnClick()
        {
            // Rows without a station, such as the multi-station placeholder, ignore clicks.
            if (viewable.Station == null)
            {
                return;
            }

            viewable.OnClick();
        }

        [UsedImplicitly]
        public void OnPointerEnter()
        {
            viewable.OnPointerEnter();
        }

        [UsedImplicitly]
        public void OnPointerExit()
        {
            viewable.OnPointerExit();
        }

        /// <summary>
        /// Hides the line leading right from the last row of the list.
        /// </summary>
        public void LastDestination()
        {
            RightLine.enabled = false;
        }

        /// <summary>
        /// Hides the line leading left from the first row of the list.
        /// </summary>
        public void FirstDestination()
        {
            LeftLine.enabled = false;
        }

        /// <summary>
        /// Adapts a train's StationVisit; a null train is allowed and then no reuse indication is
        /// shown.
        /// </summary>
        public class StationVisitViewable : Viewable
        {
            public readonly StationVisit StationVisit;

            public StationVisitViewable(StationVisit stationVisit, Train.Train train, bool isStatic)
            {
                StationVisit = stationVisit;
                Static = isStatic;

                // For reuse-type legs the icon marks the train's first scheduled or first visited
                // stop, compared by reference, not by equality.
                if (train?.ContractLeg?.IsReuseType == true)
                {
                    if (ReferenceEquals(stationVisit, train.FirstScheduled) || ReferenceEquals(stationVisit, train.FirstVisited))
                    {
                        DisplayReuseIndication = true;
                    }
                }

                // For keep-type legs the icon marks the train's last scheduled stop instead.
                if (train?.ContractLeg?.IsKeepType == true)
                {
                    if (ReferenceEquals(stationVisit, train.LastScheduled))
                    {
                        DisplayReuseIndication = true;
                    }
                }
            }

            public bool DisplayDestination => true;
            public Station Station => StationVisit.Station;
            /// <summary>
            /// A null destination text falls back to an empty string.
            /// </summary>
            public string Destination => StationVisit.DestinationText() ?? "";

            public bool DisplayTime => true;
            public bool RefreshTimeOnUpdate => false;
            public bool NonStop => StationVisit.NonStop;
            /// <summary>
            /// Relative-time visits have no clock times, so the row shows a duration built from To
            /// minus From.
            /// </summary>
            public bool ExactTimesKnown => !StationVisit.RelativeTimes;
            public TimeSpan From => StationVisit.From;
            public TimeSpan To => StationVisit.To;
            public TimeSpan Duration => StationVisit.To - StationVisit.From;
            public bool DisplayReward => false;
            public string Reward => null;
            public bool Highlighted { get; set; }
            public bool DisplayReuseIndication { get; }
            public bool Static { get; private set; }
            public bool IsSingleStation => true;

            public void OnClick()
            {
                Static = false;
                throw new NotImplementedException("Old station detail obsolete, is now configuration panel");
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }
        }

        /// <summary>
        /// Adapts a visit planned by a contract leg; contractLeg is dereferenced in the constructor
        /// and must not be null.
        /// </summary>
        public class ContractedStationVisitViewable : Viewable
        {
            private readonly ContractedStationVisit visit;
            private readonly TimeSpan? originTime;

            public ContractedStationVisitViewable(ContractedStationVisit visit, ContractLeg contractLeg, TimeSpan? originTime = null)
            {
                this.visit = visit;
                this.originTime = originTime;

                // Reuse-type legs mark their origin visit and keep-type legs mark their
                // destination visit, both matched by reference.
                if (contractLeg.IsReuseType && ReferenceEquals(visit, contractLeg.Origin))
                {
                    DisplayReuseIndication = true;
                }

                if (contractLeg.IsKeepType && ReferenceEquals(visit, contractLeg.Destination))
                {
                    DisplayReuseIndication = true;
                }
            }

            public bool DisplayDestination => true;
            public string Destination => Station.LocalizedName;
            public Station Station => visit.Station;

            public bool DisplayTime => true;
            public bool RefreshTimeOnUpdate => false;
            public bool NonStop => visit.NonStop;
            /// <summary>
            /// Contracted visits never have clock times, so the row always shows the passing label
            /// or "stops for" with visit.Duration.
            /// </summary>
            public bool ExactTimesKnown => false;
            public TimeSpan From => TimeSpan.Zero;
            public TimeSpan To => TimeSpan.Zero;
            public TimeSpan Duration => visit.Duration;
            public bool DisplayReward => false;
            public string Reward => null;
            public bool Highlighted { get; set; }
            public bool HighlightedForEdit => false;
            public bool DisplayReuseIndication { get; }
            public bool Static => false;
            public bool IsSingleStation => true;

            public void OnClick()
            {
                throw new NotImplementedException("Old station detail obsolete, is now configuration panel");
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }
        }

        /// <summary>
        /// Placeholder for the run of intermediate stops on a contract; it is static, so
        /// SetDestination only picks the multi-station layout and writes the reward.
        /// </summary>
        public class ContractedMultipleStationVisitsViewable : Viewable
        {
            public bool DisplayDestination => false;
            public string Destination => null;
            public Station Station => null;

            public bool DisplayTime => false;
            public bool RefreshTimeOnUpdate => false;
            public bool NonStop => false;
            public bool ExactTimesKnown => false;
            public TimeSpan From => TimeSpan.Zero;
            public TimeSpan To => TimeSpan.Zero;
            /// <summary>
            /// Not shown, since DisplayTime is false, but reports the default stop duration.
            /// </summary>
            public TimeSpan Duration => TrainController.DefaultStopDuration;
            public bool DisplayReward => true;
            public string Reward { get; }
            public bool Highlighted { get; set; }
            public bool HighlightedForEdit => false;
            public bool DisplayReuseIndication => false;
            public bool Static => true;
            public bool IsSingleStation => false;

            public ContractedMultipleStationVisitsViewable(Contract.Contract contract)
            {
                // Single throws unless the contract has exactly one leg; the "n0" format gives a
                // whole number with group separators, for example 12345.6 becomes "12,346" under
                // an English culture.
                Reward = $"{contract.Legs.Single().PaymentPerStationMaximum:n0}";
            }

            public void OnClick()
            {
            }

            public void OnPointerEnter()
            {
            }

            public void OnPointerExit()
            {
            }
        }

        /// <summary>
        /// The data a row reads and the pointer actions it forwards; Highlighted is the only
        /// settable member, written by the owning list to move the highlight.
        /// </summary>
        public interface Viewable
        {
            bool DisplayDestination { get; }
            string Destination { get; }
            Station Station { get; }
            bool DisplayTime { get; }
            bool RefreshTimeOnUpdate { get; }
            bool NonStop { get; }
            bool ExactTimesKnown { get; }
            TimeSpan From { get; }
            TimeSpan To { get; }
            TimeSpan Duration { get; }
            bool DisplayReward { get; }
            string Reward { get; }
            bool Highlighted { get; set; }
            bool DisplayReuseIndication { get; }
            bool Static { get; }
            bool IsSingleStation { get; }

            void OnClick();
            void OnPointerEnter();
            void OnPointerExit();
        }
    }
}
