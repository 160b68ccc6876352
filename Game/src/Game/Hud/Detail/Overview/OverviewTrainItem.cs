/*
 * Drives one row of the train overview list for the Train bound through SetItem. On each UI update
 * it builds the state line from whether the train is on the board and from its stop reasons. It
 * then sets the alert and highlight colours and fills the departure, current-destination and
 * next-destination fields from LastVisited and NextStationVisits. Time labels go through
 * dateCache, keyed by label name, so a label is rewritten only when its time changes; SetItem
 * clears the cache so a reused row redraws for its new train. The click handlers select stations,
 * open the train's bottom bar or toggle the enter group, and pointer enter and exit set the
 * train's highlight flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using FMODUnity;
using Game.Context;
using Game.Contract;
using Game.Hud.InGame.BottomBar.Variants;
using Game.Hud.LeftPanel;
using Game.Schedule;
using Game.Train;
using JetBrains.Annotations;
using TMPro;
using UIElements;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;
using Button = UnityEngine.UI.Button;
using Image = UnityEngine.UI.Image;

namespace Game.Hud.Detail.Overview
{
    public class OverviewTrainItem : AbstractListPanelItem<Train.Train>, IPointerEnterHandler, IPointerExitHandler
    {
        public Button ItemButton;
        [Space]
        public Button TrainFocusButton;
        public GameObject TrainIcon;
        public TextMeshProUGUI Number;
        public TrainSpeed TrainSpeed;
        public TextMeshProUGUI State;
        [Space]
        public GameObject DestinationsV2;
        public TextMeshProUGUI CurrentDeparture;
        public TextMeshProUGUI CurrentDestination;
        public TextMeshProUGUI CurrentDestinationArrival;
        public TextMeshProUGUI CurrentDestinationDeparture;
        public TextMeshProUGUI NextDestination1;
        public Tooltip NextDestination1Tooltip;
        public TextMeshProUGUI NextDestination2;
        public Tooltip NextDestination2Tooltip;
        public TrainOverviewEnterGroup TrainOverviewEnterGroup;
        [Space]
        public EventReference StationSelectedClick;
        public EventReference TrainSelectedClick;

        /// <summary>
        /// Maps each time label's key string, as passed by OnUiUpdate, to the last time written to
        /// that label.
        /// </summary>
        private Dictionary<string, TimeSpan> dateCache = new Dictionary<string, TimeSpan>();

        [Header("Localizations")]
        [SerializeField] private CachedLocalizedString lsTrainStateContract;
        [SerializeField] private CachedLocalizedString lsTrainStateStopping;
        [SerializeField] private CachedLocalizedString lsTrainStateStopped;
        [SerializeField] private CachedLocalizedString lsTrainStateAtSemaphore;
        [SerializeField] private CachedLocalizedString lsTrainStateAtStation;
        [SerializeField] private CachedLocalizedString lsTrainStateJoinTrains;
        [SerializeField] private CachedLocalizedString lsTrainStateIncompleteSchedule;
        [SerializeField] private CachedLocalizedString lsTrainStateUnfinishedTrial;
        [SerializeField] private CachedLocalizedString lsTrainStateDestinationCoachYard;
        [SerializeField] private CachedLocalizedString lsTrainStateReversing;
        [SerializeField] private CachedLocalizedString lsTrainControlUnitNotInFront;
        [SerializeField] private CachedLocalizedString lsTrainWaitingToEnter;

        [SerializeField] private CachedLocalizedString lsAnyPlatform;

        /// <summary>
        /// Visits cached by OnUiUpdate so the station click handlers know which station to select;
        /// each handler returns early while its field is null.
        /// </summary>
        private StationVisit currentStation;
        private StationVisit nextStation1;
        private StationVisit nextStation2;
        private TimeSpan lastCurrentDestinationArrival;

        /// <summary>
        /// Both are set to true in OnShow. While alertsEnabled is false, Alert does nothing; while
        /// trainFocusEnabled is false, FocusClicked does nothing and the static icon shows in place
        /// of the focus button.
        /// </summary>
        private bool alertsEnabled;
        private bool trainFocusEnabled;


        protected override void Awake()
        {
            base.Awake();
            // The enter group starts collapsed.
            TrainOverviewEnterGroup.Collapse();
        }

        protected override void OnShow()
        {
            alertsEnabled = true;
            trainFocusEnabled = true;
        }

        protected override void OnUiUpdate()
        {
            if (Item == null)
                return;

            // The icon and the focus button replace each other; the button can be clicked only
            // while the train is on the board.
            TrainIcon.gameObject.SetActiveWithCheck(!trainFocusEnabled);
            TrainFocusButton.gameObject.SetActiveWithCheck(trainFocusEnabled);
            if (trainFocusEnabled)
                TrainFocusButton.interactable = Item.OnBoard;
            
            Number.text = Item.ReportingNumber;

            string stateText;

            if (Item.OnBoard)
            {
                // Once the train is on the board, its enter panel is closed.
                TrainOverviewEnterGroup.Collapse();

                if (Item.StopReasons.Count > 0)
                {
                    // For a train going to a coach yard, any set of stop reasons shows only the
                    // contract text.
                    if (Item.GoingToCoachYard)
                    {
                        stateText = lsTrainStateContract.GetLocalizedString();
                    }
                    else
                    {
                        // A train with speed above zero reads as stopping, and one at zero reads
                        // as stopped.
                        stateText = Item.CurrentSpeed > 0 ? lsTrainStateStopping.GetLocalizedString() : lsTrainStateStopped.GetLocalizedString();

                        string reasonName = null;
                        // Station wins over every other reason; otherwise the first reason in the
                        // collection's order is used. For example, {Semaphore, Station} gives
                        // Station.
                        StopReason reason = Item.StopReasons.Contains(StopReason.Station)
                            ? StopReason.Station
                            : Item.StopReasons.First();

                        // A reason with no case here, such as TrackEnd, leaves reasonName null, so
                        // only the stopping or stopped text is shown.
                        switch (reason)
                        {
                            case StopReason.Semaphore:
                                reasonName = lsTrainStateAtSemaphore.GetLocalizedString();
                                break;
                            case StopReason.AutoBlock:
                                reasonName = lsTrainStateAtSemaphore.GetLocalizedString();
                                break;
                            case StopReason.Station:
                                reasonName = lsTrainStateAtStation.GetLocalizedString();
                                StationVisit lastVisited = Item.LastVisited;
                                // Only when the train stands still and has a last visit does the
                                // station name become the suffix, with the at-station text
                                // replacing the stopped text.
                                if (lastVisited != null && Item.CurrentSpeed == 0)
                                {
                                    stateText = reasonName;

                                    TimeSpan timeSpan = lastVisited.To - Ctx.Deps.GameControllers.TimeController.CurrentTime;
                                    // The time left before the scheduled departure from the visit.
                                    // For example, a departure due in 2.5 minutes gives the
                                    // TimeMMSS text of that time, then " · ", then the at-station
                                    // text. Once the time has passed, the prefix is dropped.
                                    if (timeSpan.TotalMinutes > 0)
                                    {
                                        stateText = StringUtils.TimeMMSS(timeSpan) + " · " + stateText;
                                        reasonName = lastVisited.Station.LocalizedName ?? "";
                                    }
                                    else
                                    {
                                        reasonName = lastVisited.Station.LocalizedName ?? "";
                                    }
                                }

                                break;
                            case StopReason.Train:
                                reasonName = lsTrainStateJoinTrains.GetLocalizedString();
                                break;
                            case StopReason.IncompleteSchedule:
                                reasonName = lsTrainStateIncompleteSchedule.GetLocalizedString();
                                break;
                            case StopReason.UnfinishedTrial:
                                reasonName = lsTrainStateUnfinishedTrial.GetLocalizedString();
                                break;
                            case StopReason.DestinationCoachYard:
                                reasonName = lsTrainStateDestinationCoachYard.GetLocalizedString();
                                break;
                            case StopReason.Reversing:
                                reasonName = lsTrainStateReversing.GetLocalizedString();
                                break;
                        }


                        // The reason or station name is appended after a space, for example the
                        // stopped text followed by the semaphore text.
                        if (reasonName != null)
                            stateText += " " + reasonName;
                    }
                }
                else if (Item.LocoPushing)
                {
                    // Shown only when there is no stop reason and LocoPushing is set.
                    stateText = lsTrainControlUnitNotInFront.GetLocalizedString();
                }
                else
                {
                    stateText = "";
                }
            }
            else
            {
                stateText = lsTrainWaitingToEnter.GetLocalizedString();
            }

            // Alert highlights only while alertsEnabled is true; ClearAlert always removes the
            // highlight.
            if (Item.IsAttentionNeeded())
                Alert();
            else
                ClearAlert();

            // A hovered or selected train uses the button's highlighted colour; otherwise the
            // normal background is restored.
            if (Item.IsHighlighted || Item.IsSelected)
                SetColor(ItemButton.colors.highlightedColor);
            else
                RefreshBackgroundColor();

            State.text = stateText;


            // Cache next stations and timetable to increase performance
            IReadOnlyList<StationVisit> nextStations = Item.NextStationVisits;
            StationVisit lastVisited_2 = Item.LastVisited;

            // With no upcoming visits, the destinations block is hidden and the cached visits are
            // cleared, so the station click handlers do nothing.
            if (nextStations != null && nextStations.Count > 0)
            {
                currentStation = nextStations[0];
            }
            else
            {
                currentStation = null;
                nextStation1 = null;
                DestinationsV2.gameObject.SetActiveWithCheck(false);
            }

            // The departure time shows only while the train has not yet left the station it last
            // visited.
            if (lastVisited_2 != null && !lastVisited_2.Departed)
            {
                SetDateWhenDifferentFromTheLastUpdate("CurrentDeparture", CurrentDeparture, lastVisited_2.To);
            }
            else
            {
                CurrentDeparture.text = "";
            }

            if (currentStation != null)
            {
                DestinationsV2.gameObject.SetActiveWithCheck(true);
                CurrentDestination.text = DestinationText(currentStation);

                if (!currentStation.From.Equals(lastCurrentDestinationArrival))
                {
                    SetDateWhenDifferentFromTheLastUpdate("CurrentDestinationArrival", CurrentDestinationArrival, currentStation.From);
                    // The arrival time is italic for a non-stop pass and bold for a real stop.
                    CurrentDestinationArrival.fontStyle = currentStation.NonStop ? FontStyles.Italic : FontStyles.Bold;
                }
                    
                // With exactly one upcoming visit, the departure column is blanked, since no later
                // leg follows.
                if (nextStations != null && nextStations.Count == 1)
                    CurrentDestinationDeparture.text = "";
                else
                    SetDateWhenDifferentFromTheLastUpdate("CurrentDestinationDeparture", CurrentDestinationDeparture, currentStation.To);
            }

            // The second upcoming visit becomes the next destination, and its text is copied into
            // the tooltip as well.
            if (nextStations != null && nextStations.Count > 1)
            {
                nextStation1 = nextStations[1];
                NextDestination1.gameObject.SetActiveWithCheck(true);
                NextDestination1Tooltip.Text = NextDestination1.text = DestinationText(nextStation1);
            }
            else
            {
                NextDestination1.gameObject.SetActiveWithCheck(false);
            }
        }

        /// <summary>
        /// Writes StringUtils.TimeHHMM of the time only the first time a key is seen or when the
        /// time differs from the cached one, which avoids reformatting text on every update.
        /// </summary>
        private void SetDateWhenDifferentFromTheLastUpdate(string key, TextMeshProUGUI textComponent, TimeSpan date)
        {
            if (!dateCache.ContainsKey(key) || !date.Equals(dateCache[key]))
            {
                textComponent.text = StringUtils.TimeHHMM(date);
                dateCache[key] = date;
            }
        }

        private string DestinationText(StationVisit stationVisit)
        {
            return stationVisit.DestinationText();
        }

        public void FocusClicked()
        {
            if (!trainFocusEnabled)
            {
                return;
            }
            
            Ctx.Deps.CameraController.FocusCameraToTrain(Item, false, false, false);
        }

        public void Alert()
        {
            if (!alertsEnabled)
                return;

            Highlight();
        }

        public void ClearAlert()
        {
            ClearHighlight();
        }

        /// <summary>
        /// The cache is cleared before the refresh so every time label is redrawn for the new
        /// train. OnPointerExit(null) then clears the new train's highlight flag when it has a
        /// BoardTrain.
        /// </summary>
        public override void SetItem(Train.Train item, bool even)
        {
            base.SetItem(item, even);
            dateCache.Clear();
            TrainOverviewEnterGroup.SetItem(item);
            TrainSpeed.AssignTrain(item);
            Update();
            OnPointerExit(null);
        }

        /// <summary>
        /// Does nothing when no current destination is cached; otherwise it selects that station
        /// and plays the station click sound.
        /// </summary>
        public void CurrentStationClicked()
        {
            if (currentStation == null)
            {
                return;
            }
            
            Ctx.Deps.SelectionController.StationClicked(currentStation.Station);
            RuntimeManager.PlayOneShot(StationSelectedClick, Vector3.zero);
        }

        public void NextStation1Clicked()
        {
            if (nextStation1 == null)
            {
                return;
            }

            Ctx.Deps.SelectionController.StationClicked(nextStation1.Station);
            RuntimeManager.PlayOneShot(StationSelectedClick, Vector3.zero);
        }

        public void NextStation2Clicked()
        {
            if (nextStation2 == null)
            {
                return;
            }

            Ctx.Deps.SelectionController.StationClicked(nextStation2.Station);
            RuntimeManager.PlayOneShot(StationSelectedClick, Vector3.zero);
        }

        /// <summary>
        /// Opens the bottom bar for this train and plays the train click sound.
        /// </summary>
        public void ItemClicked()
        {
            Deps.UI.BottomBarController.ShowBottomBar(new TrainBottomBarPlaceable(Item));
            RuntimeManager.PlayOneShot(TrainSelectedClick, Vector3.zero);
        }

        [UsedImplicitly]
        public void AllowEnterClicked()
        {
            TrainOverviewEnterGroup.Toggle();
        }

        /// <summary>
        /// Only trains with a BoardTrain get hover highlighting. The event argument is not read,
        /// which lets SetItem call this with null.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (Item.BoardTrain != null)
                Item.IsHighlighted = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (Item.BoardTrain != null)
                Item.IsHighlighted = true;
        }
    }
}
